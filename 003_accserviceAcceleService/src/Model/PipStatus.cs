/*
 * Status codes Start, Stop and Modifier with fixed values 0, 1, 2.
 */
namespace accservice.AcceleService.Model
{
    public enum PipStatus
    {
        Start = 0,
        Stop = 1,
        Modifier = 2
    }
}
