/*
 * Hosts a single-client named pipe and turns its byte stream into text messages and events. Start
 * creates the pipe and hands it to Listen on a background task. Listen waits for the client,
 * raises the connect event, then reads and splits incoming data into UTF-8 messages that go
 * through OnMessage, and raises the disconnect event when the client goes away. SendMessage writes
 * back on the same pipe under a lock. Stop cancels the shared token and disposes the pipe, which
 * ends Listen without raising events.
 */
using Serilog;
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace accservice.AcceleService
{
    /// <summary>
    /// Named pipe server for one client. Windows pipes carry whole messages; where the platform has
    /// no message-mode pipes, byte mode is used and each message is one line.
    /// </summary>
    public class PipeServer : ICommunicationServer
    {
        private readonly string _pipeName;
        /// <summary>
        /// Serialises writers so two concurrent SendMessage calls cannot interleave their bytes on
        /// the pipe.
        /// </summary>
        private readonly SemaphoreSlim _writeLock = new SemaphoreSlim(1, 1);
        private NamedPipeServerStream _pipe;
        private CancellationTokenSource _cts;
        /// <summary>
        /// Null until a client connects. It is set once per Listen run and is used both to tag
        /// events and to accept SendMessage targets.
        /// </summary>
        private string _clientId;

        public PipeServer(string pipeName)
        {
            _pipeName = pipeName;
        }

        public string ServerId => _pipeName;

        public event EventHandler<MessageReceivedEventArgs> MessageReceivedEvent;
        public event EventHandler<ClientConnectedEventArgs> ClientConnectedEvent;
        public event EventHandler<ClientDisconnectedEventArgs> ClientDisconnectedEvent;

        private static bool MessageMode => OperatingSystem.IsWindows();

        /// <summary>
        /// Opens the pipe and returns at once; the client is awaited and read on a task of its own.
        /// </summary>
        public void Start()
        {
            _cts = new CancellationTokenSource();
            // Only one instance of this pipe name may exist. Asynchronous options let the awaited
            // waits and reads run without blocking a thread and respond to the token.
            _pipe = new NamedPipeServerStream(_pipeName, PipeDirection.InOut, 1,
                MessageMode ? PipeTransmissionMode.Message : PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            // Locals are captured so Listen keeps its own pipe and token even after Stop nulls the
            // field.
            var pipe = _pipe;
            var token = _cts.Token;
            Task.Run(() => Listen(pipe, token));
        }

        private async Task Listen(NamedPipeServerStream pipe, CancellationToken token)
        {
            try
            {
                await pipe.WaitForConnectionAsync(token);
                _clientId = Guid.NewGuid().ToString();
                ClientConnectedEvent?.Invoke(this, new ClientConnectedEventArgs() { ClientId = _clientId });

                // Reads land in a 4096-byte buffer and build up in message until a full message is
                // known, so a larger message that arrives over several reads is joined.
                var buffer = new byte[4096];
                var message = new MemoryStream();
                int read;
                while ((read = await pipe.ReadAsync(buffer, 0, buffer.Length, token)) > 0)
                {
                    message.Write(buffer, 0, read);
                    if (MessageMode)
                    {
                        if (pipe.IsMessageComplete)
                        {
                            OnMessage(Encoding.UTF8.GetString(message.ToArray()));
                            message.SetLength(0);
                        }
                    }
                    else
                    {
                        // Byte mode splits only at the last newline. With "a\nb\nc" pending, end
                        // is 3, "a" and "b" are raised, and "c" stays buffered for the next read.
                        // A newline byte never occurs inside a multi-byte UTF-8 character, so the
                        // cut never splits a character.
                        var bytes = message.ToArray();
                        var end = Array.LastIndexOf(bytes, (byte)'\n');
                        if (end >= 0)
                        {
                            foreach (var line in Encoding.UTF8.GetString(bytes, 0, end).Split('\n'))
                            {
                                OnMessage(line.TrimEnd('\r'));
                            }
                            message.SetLength(0);
                            message.Write(bytes, end + 1, bytes.Length - end - 1);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Cancellation comes from Stop, so Listen ends quietly with no warning and no
                // disconnect event.
                if (token.IsCancellationRequested) return;
                Log.Logger.Warning(ex, nameof(Listen));
            }

            // Reached when the client closes (read returns 0) or a read fails. No event is raised
            // if no client ever connected.
            if (!token.IsCancellationRequested && _clientId != null)
            {
                ClientDisconnectedEvent?.Invoke(this, new ClientDisconnectedEventArgs() { ClientId = _clientId });
            }
        }

        private void OnMessage(string message)
        {
            // Blank pieces, such as a bare "\r" line after trimming, are dropped.
            if (!string.IsNullOrEmpty(message))
            {
                MessageReceivedEvent?.Invoke(this, new MessageReceivedEventArgs() { ClientId = _clientId, Message = message });
            }
        }

        public void Stop()
        {
            _cts?.Cancel();
            _pipe?.Dispose();
            _pipe = null;
        }

        public Task<TaskResult> SendMessage(string message)
        {
            return SendMessage(ServerId, message);
        }

        /// <summary>
        /// Sends to the client with the given id; the server's own id sends to every client.
        /// </summary>
        public async Task<TaskResult> SendMessage(string id, string message)
        {
            var pipe = _pipe;
            if (pipe == null || !pipe.IsConnected)
            {
                return new TaskResult() { IsSuccess = false, ErrorMessage = "pipe not connected" };
            }
            if (id != ServerId && id != _clientId)
            {
                return new TaskResult() { IsSuccess = false, ErrorMessage = "client not found " + id };
            }

            // Byte mode appends the newline that the reader splits on.
            var data = Encoding.UTF8.GetBytes(MessageMode ? message : message + "\n");
            await _writeLock.WaitAsync();
            try
            {
                await pipe.WriteAsync(data, 0, data.Length);
                await pipe.FlushAsync();
                return new TaskResult() { IsSuccess = true };
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, nameof(SendMessage));
                return new TaskResult() { IsSuccess = false, ErrorMessage = ex.Message };
            }
            finally
            {
                _writeLock.Release();
            }
        }
    }
}
