/*
 * Event data holding a Message string and the ClientId it came from.
 */
using System;

namespace accservice.AcceleService
{
    public class MessageReceivedEventArgs : EventArgs
    {
        public string ClientId { get; set; }
        public string Message { get; set; }
    }
}
