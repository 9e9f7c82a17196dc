/*
 * Result of a start attempt: a success flag plus an untyped status object.
 */
namespace accservice.AcceleService.Model
{
    public class AccStartStatus
    {
        public bool IsStart { get; set; }
        public object Status { get; set; }
    }
}
