/*
 * Carries the outcome of a send: a success flag and, on failure, an error message.
 */
namespace accservice.AcceleService
{
    public class TaskResult
    {
        public bool IsSuccess { get; set; }
        public string ErrorMessage { get; set; }
    }
}
