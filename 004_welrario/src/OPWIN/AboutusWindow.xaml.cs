/*
 * Code-behind for the about window; it only loads the window's markup.
 */
using welrario.UI.Windows;
using System.Windows;
using System.Windows.Controls;

namespace welrario.OPWIN
{
    public partial class AboutusWindow : OPWindowBase
    {
        public AboutusWindow() => InitializeComponent();
    }
}
