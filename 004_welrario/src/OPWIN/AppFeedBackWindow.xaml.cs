/*
 * Code-behind for the feedback window; it only loads the window's markup.
 */
using welrario.UI.Windows;
using System.Windows;
using System.Windows.Controls;

namespace welrario.OPWIN
{
    public partial class AppFeedBackWindow : OPWindowBase
    {
        public AppFeedBackWindow() => InitializeComponent();
    }
}
