/*
 * Event data naming the client that disconnected, by its ClientId.
 */
using System;

namespace accservice.AcceleService
{
    public class ClientDisconnectedEventArgs : EventArgs
    {
        public string ClientId { get; set; }
    }
}
