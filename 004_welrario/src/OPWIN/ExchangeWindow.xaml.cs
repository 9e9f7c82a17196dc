/*
 * Opens the cdkqr element's tooltip when the window gets a left-button press, and closes it during
 * the tunneling preview of a press.
 */
using welrario.UI.Windows;
using System.Net.Http;
using System.Windows;

namespace welrario.OPWIN
{
    public partial class ExchangeWindow : OPWindowBase
    {

        public ExchangeWindow()
        {


            InitializeComponent();


        }

        /// <summary>
        /// The preview event tunnels before the bubbling MouseLeftButtonDown. A press therefore
        /// closes the tooltip first and then reopens it, unless a child marks the event handled.
        /// </summary>
        private void OPWindowBase_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

            (cdkqr.ToolTip as System.Windows.Controls.ToolTip).IsOpen = false;
        }

        private void OPWindowBase_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            System.Windows.Controls.ToolTip tt = (cdkqr.ToolTip as System.Windows.Controls.ToolTip);
            tt.Placement = System.Windows.Controls.Primitives.PlacementMode.Center;
            tt.PlacementTarget = this.cdkqr;
            // The tooltip is centered on cdkqr, then moved 120 pixels up.
            tt.VerticalOffset = -120;
            tt.IsOpen = true;
        }
    }


}
