using System.Windows;

namespace welrario.UI.Windows
{
    /// <summary>
    /// Base of the client's windows (through OPWindowBase). WPF rescales a window itself when it
    /// moves to a monitor of another DPI, so nothing is added to Window here.
    /// </summary>
    public class DpiAwareWindow : Window
    {
        public DpiAwareWindow()
        {
        }
    }
}
