using System.Windows;

namespace welrario.UI.ListBox
{
    /// <summary>
    /// ListBox whose default template (Themes/Generic.xaml) names its ScrollViewer "s", where
    /// CustomListBoxScrollChangedCommand and the game lists find it.
    /// </summary>
    public class CustomListBox : System.Windows.Controls.ListBox
    {
        static CustomListBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomListBox), new FrameworkPropertyMetadata(typeof(CustomListBox)));
        }
    }
}
