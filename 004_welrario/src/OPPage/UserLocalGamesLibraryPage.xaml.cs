/*
 * Code-behind for the local games library page, which marks every MouseMove event reaching it as
 * handled.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace welrario.OPPage
{
    /// <summary>
    /// UserLocalGamesLibraryPage.xaml 的交互逻辑
    /// </summary>
    public partial class UserLocalGamesLibraryPage : Page
    {
        public UserLocalGamesLibraryPage()
        {
            InitializeComponent();
            this.MouseMove += UserLocalGamesLibraryPage_MouseMove;
        }

        private void UserLocalGamesLibraryPage_MouseMove(object sender, MouseEventArgs e)
        {
            // Setting Handled stops the bubbling MouseMove route at this page, so ordinary
            // MouseMove handlers on its ancestors are not called for movement over it.
            e.Handled = true;
        }
    }
}
