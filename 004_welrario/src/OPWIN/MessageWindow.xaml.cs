/*
 * Code-behind of an OPWindowBase window; the constructor only loads its XAML.
 */
using welrario.UI.Windows;

namespace welrario.OPWIN
{
    public partial class MessageWindow : OPWindowBase
    {
        public MessageWindow()
        {
            InitializeComponent();
        }
    }
}
