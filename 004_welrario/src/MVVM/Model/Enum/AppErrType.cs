/*
 * Error kinds for a stopped session; StopAcc reports any but None.
 */
namespace welrario.MVVM.Model.Enum
{
    public enum AppErrType
    {
        None = 0,
    }
}
