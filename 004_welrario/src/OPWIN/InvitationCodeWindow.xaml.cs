/*
 * Window code-behind on OPWindowBase that only loads its XAML.
 */
using welrario.UI.Windows;

namespace welrario.OPWIN
{
    public partial class InvitationCodeWindow : OPWindowBase
    {
        public InvitationCodeWindow()
        {
            InitializeComponent();
        }
    }
}
