/*
 * Login page implementing IUserInfoPage; once the page has loaded it gives keyboard focus to
 * LoginBtn.
 */
using welrario.RouteEvent;
using System.Windows;
using System.Windows.Controls;

namespace welrario.OPPage
{
    /// <summary>
    /// UserLoginPage.xaml 的交互逻辑
    /// </summary>
    public partial class UserLoginPage : Page,IUserInfoPage
    {
        public UserLoginPage()
        {
            InitializeComponent();
            this.Loaded += UserLoginPage_Loaded;
        }

        void UserLoginPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Focus is set here rather than in the constructor so the button is already part of
            // the loaded tree.
            LoginBtn.Focus();
        }
    }
}
