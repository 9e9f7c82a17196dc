/*
 * Logged-in user panel whose Head_Portrait dependency property holds the avatar image. It starts
 * from a bundled default picture; on Loaded, if user info is present, it fetches the HeadIconUrl
 * image through ImageHelper with compression, using the same default resource as fallback.
 * Assigning null brings the default back.
 */
using accelerlib;
using welrario.MVVM;
using welrario.RouteEvent;
using System;
using System.IO;
using System.Runtime.Versioning;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace welrario.OPPage
{
    /// <summary>
    /// UserLoginStatePage.xaml 的交互逻辑
    /// </summary>
    [SupportedOSPlatform("windows")]
    public partial class UserLoginStatePage : Page, IUserInfoPage
    {
        #region DependencyProperty
        /// <summary>
        /// png/ico 图片
        /// </summary>
        public ImageSource Head_Portrait
        {
            get { return (ImageSource)GetValue(Head_PortraitProperty); }
            set { SetValue(Head_PortraitProperty, value); }
        }

        /// <summary>
        /// The default image is created once, when the property is registered, and is shared by
        /// every instance; the change callback reacts only when the new value is null.
        /// </summary>
        public static readonly DependencyProperty Head_PortraitProperty =
            DependencyProperty.Register("Head_Portrait", typeof(ImageSource), typeof(UserLoginStatePage),
                new PropertyMetadata(ImageHelper.GetImageFromResource("pack://application:,,,/op;component/Resources/def_userhead.png"), (d, e) =>
                {
                    if (e.NewValue == null)
                    {
                        // The default is restored through DispatcherHelper instead of calling
                        // SetValue directly inside the change callback.
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            d.SetValue(e.Property, ImageHelper.GetImageFromResource("pack://application:,,,/op;component/Resources/def_userhead.png"));
                        });
                    }
                })
           );
        #endregion
        public UserLoginStatePage()
        {
            InitializeComponent();
            this.Loaded += UserLoginStatePage_Loaded;
        }

        private async void UserLoginStatePage_Loaded(object sender, RoutedEventArgs e)
        {
            // With no user info the metadata default stays in place.
            if (ViewModelLocator.UserInfoVM.UserInfo != null)
            {
                // Path.Combine given the single argument "avatar" returns just "avatar"; the
                // default pack URI is passed as the fallback image and Compress as the operation.
                Head_Portrait = await ImageHelper.GetImageFromURL(
                                             System.IO.Path.Combine(
                                                 "avatar"), ViewModelLocator.UserInfoVM.UserInfo.HeadIconUrl,
                                                 "pack://application:,,,/op;component/Resources/def_userhead.png",
                                                 true, false, operate: ImageOperate.Compress); 
            }
        }

        private void Page_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
           
        }
    }
}
