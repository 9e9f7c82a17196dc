/*
 * Code-behind for the settings window; it only loads the window's markup.
 */
using welrario.UI.Windows;
using System.Windows.Controls;

namespace welrario.OPWIN
{
    public partial class AppSettingWindow : OPWindowBase
    {
        public AppSettingWindow()
        {
            InitializeComponent();
        }
    }
}
