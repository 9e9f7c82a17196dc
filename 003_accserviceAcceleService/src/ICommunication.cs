/*
 * Messaging channel contract: start, stop, and asynchronously send a text message.
 */
using System.Threading.Tasks;

namespace accservice.AcceleService
{
    public interface ICommunication
    {
        void Start();
        void Stop();
        Task<TaskResult> SendMessage(string message);
    }
}
