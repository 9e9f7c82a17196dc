/*
 * Register page implementing IUserInfoPage; each time the page raises Loaded, keyboard focus moves
 * to RegBtn.
 */
using welrario.RouteEvent;
using System.Windows;
using System.Windows.Controls;

namespace welrario.OPPage
{
    /// <summary>
    /// UserRegisterPage.xaml 的交互逻辑
    /// </summary>
    public partial class UserRegisterPage : Page,IUserInfoPage
    {
        public UserRegisterPage()
        {
            InitializeComponent();
            this.Loaded += UserRegisterPage_Loaded;
        }

        void UserRegisterPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the page is shown again, so focus is reapplied each time.
            RegBtn.Focus();
        }
    }
}
