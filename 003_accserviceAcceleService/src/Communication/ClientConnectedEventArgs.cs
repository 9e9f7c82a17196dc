/*
 * Event data naming the client that connected, by its ClientId.
 */
using System;

namespace accservice.AcceleService
{
    public class ClientConnectedEventArgs : EventArgs
    {
        public string ClientId { get; set; }
    }
}
