/*
 * Server side of a channel: exposes its id and raises events for messages, client connections and
 * disconnections.
 */
using accservice.AcceleService.Model;
using System;

namespace accservice.AcceleService
{
    public interface ICommunicationServer : ICommunication
    {
        string ServerId { get; }
        event EventHandler<MessageReceivedEventArgs> MessageReceivedEvent;
        event EventHandler<ClientConnectedEventArgs> ClientConnectedEvent;
        event EventHandler<ClientDisconnectedEventArgs> ClientDisconnectedEvent;
    }
}
