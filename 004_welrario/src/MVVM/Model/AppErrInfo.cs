/*
 * Pairs an error category with an optional message text.
 */
using welrario.MVVM.Model.Enum;

namespace welrario.MVVM.Model
{
    public class AppErrInfo
    {
        public AppErrType ErrType { get; set; }
        public string? ErrMsg { get; set; }
    }
}
