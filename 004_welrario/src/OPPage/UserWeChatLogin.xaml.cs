/*
 * Page implementing IUserInfoPage whose constructor only builds the XAML-defined UI; it also
 * declares Initialized and Loaded handlers for the webbrows element.
 */
using accelerlib;
using welrario.RouteEvent;
using System.Windows;
using System.Windows.Controls;

namespace welrario.OPPage
{
    /// <summary>
    /// UserWeChatLogin.xaml 的交互逻辑
    /// </summary>
    public partial class UserWeChatLogin : Page, IUserInfoPage
    {
        public UserWeChatLogin()
        {
            InitializeComponent();
        }

        

        private void webbrows_Initialized(object sender, System.EventArgs e)
        {
            
        }

        private void webbrows_Loaded(object sender, RoutedEventArgs e)
        {
            

        }
    }
}
