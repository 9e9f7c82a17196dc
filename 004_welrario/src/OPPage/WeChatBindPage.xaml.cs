/*
 * WeChat binding page implementing IUserInfoPage; like the register page, it focuses a button
 * named RegBtn once loaded.
 */
using welrario.RouteEvent;
using System.Windows;
using System.Windows.Controls;

namespace welrario.OPPage
{
    /// <summary>
    /// WeChatBindPage.xaml 的交互逻辑
    /// </summary>
    public partial class WeChatBindPage : Page, IUserInfoPage
    {
        public WeChatBindPage()
        {
            InitializeComponent();
            this.Loaded += WeChatBindPage_Loaded;
        }

        void WeChatBindPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Done in Loaded rather than the constructor, so the button is in the live tree when
            // it takes focus.
            RegBtn.Focus();
        }
    }
}
