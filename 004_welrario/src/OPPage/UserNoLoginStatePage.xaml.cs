/*
 * No-login state page implementing IUserInfoPage; its constructor does nothing beyond
 * InitializeComponent.
 */
using welrario.RouteEvent;
using System.Windows;
using System.Windows.Controls;

namespace welrario.OPPage
{
    /// <summary>
    /// UserNoLoginStatePage.xaml 的交互逻辑
    /// </summary>
    public partial class UserNoLoginStatePage : Page,IUserInfoPage
    {
        public UserNoLoginStatePage()
        {
            InitializeComponent();
        }
    }
}
