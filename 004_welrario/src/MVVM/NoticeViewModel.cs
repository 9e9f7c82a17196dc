/*
 * Periodically fetches the home-page notice and home-page ad for the current user and exposes them
 * as bindable properties. The bundled banner image is the fallback ad image. The view's loaded
 * command starts a timer once, and each tick launches both fetches. Each fetch runs the blocking
 * network call on a worker task, keeps the first item returned on success, and otherwise clears
 * the property. A separate command opens the ad's URL in the browser.
 */
using accelerlib;
using accelerlib.NetService;
using accelerlib.NetService.Enum;
using accelerlib.NetService.Model;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using accelerlib.Extension;
using RestSharp;
using Serilog;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace welrario.MVVM
{
    [SupportedOSPlatform("windows")]
    public class NoticeViewModel : ObservableObject
    {
        private OPNoticeInfo _CurrentNotice;
        private OPNoticeInfo _CurrentHomePageAD;
        private ImageSource _CurrentHomePageADImage;
        private System.Timers.Timer NoticeTimer { get;set; }
        public OPNoticeInfo CurrentNotice 
        {
            get { return _CurrentNotice; }
            set { SetProperty(ref _CurrentNotice, value); }
        }

        public OPNoticeInfo CurrentHomePageAD
        {
            get { return _CurrentHomePageAD; }
            set { SetProperty(ref _CurrentHomePageAD, value); }
        }

        public ImageSource CurrentHomePageADImage
        {
            get { return _CurrentHomePageADImage; }
            set { SetProperty(ref _CurrentHomePageADImage, value); }
        }
        public ICommand LoadedCommand { get; set; }


        public ICommand JumpHomePageUrlCommand { get; set; }

        /// <summary>
        /// Shown before the first ad loads and again whenever an ad fetch fails or returns no
        /// items.
        /// </summary>
        BitmapImage DefHomePageAdImage = new BitmapImage(new Uri("pack://application:,,,/op;component/Resources/code_banner.png"));
        public NoticeViewModel()
        {
            LoadedCommand = new RelayCommand(Init);
            CurrentHomePageADImage = DefHomePageAdImage;
            JumpHomePageUrlCommand = new RelayCommand(JumpHomePageUrl);
        }

        private void Init()
        {
            // Keeps the XAML designer from starting the timer or making network calls.
            if (DesignerProperties.GetIsInDesignMode(new DependencyObject()))
            {
                return;
            }
            // Repeated Loaded events reuse the existing timer instead of starting a second polling
            // loop.
            if (NoticeTimer == null)
            {
                NoticeTimer = new System.Timers.Timer();
                // A 1 ms first interval makes the first fetch happen almost at once. The first
                // tick then switches to 30*60*1000 = 1,800,000 ms.
                NoticeTimer.Interval = 1;
                NoticeTimer.AutoReset = true;
                NoticeTimer.Elapsed+= delegate(object? o, ElapsedEventArgs s)
                {
                    if(NoticeTimer.Interval == 1)
                    {
                        NoticeTimer.Interval = 30 * 60 * 1000; //30 minutes
                    }
                    GetNotice();
                    GetHomePageAd();
                };
                NoticeTimer.Start();
            }
            
        }

        void JumpHomePageUrl()
        {
            if (!CurrentHomePageAD?.Url.IsNullOrWhiteSpace() ?? false)
            {
                // Only absolute http or https URLs are launched. Quotes are encoded as %22 so the
                // whole URL stays one quoted argument to explorer.exe.
                if (Uri.TryCreate(CurrentHomePageAD?.Url?.Trim(), UriKind.Absolute, out Uri? uri)
                    && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                {
                    System.Diagnostics.Process.Start("explorer.exe", "\"" + uri.AbsoluteUri.Replace("\"", "%22") + "\"");
                }
            }
        }

        async void GetHomePageAd()
        {
            // Sends 1 only when the user's VIP value is exactly 1. A missing user or any other
            // value sends 0.
            NetNoticeList ds = await Task.Factory.StartNew(() => { NetNoticeList ds = new NetNoticeList(ViewModelLocator.UserInfoVM.UserInfo?.VIP == 1 ? 1 : 0, NoticeType.CN_HOMEPAGE_AD_NOTICE);
                ds.Fire(); return ds;
                });
            if ((ds.CurrentRespose?.IsSuccessful ?? false) && (ds.Notices?.OPNoticeInfos.Any() ?? false))
            {
                CurrentHomePageAD = ds.Notices.OPNoticeInfos.FirstOrDefault();
                // Both the ad and its image are replaced together, so the image always matches the
                // ad in CurrentHomePageAD.
                CurrentHomePageADImage = await ImageHelper.GetImageFromURL(Path.Combine("avatar"), CurrentHomePageAD.Icon, "pack://application:,,,/op;component/Resources/code_banner.png");
            }
            else
            {
                CurrentHomePageAD = null;
                CurrentHomePageADImage = DefHomePageAdImage;
            }
        }

        async void GetNotice()
        {
            NetNoticeList ds = await Task.Factory.StartNew(() =>
            {
                NetNoticeList ds = new NetNoticeList(ViewModelLocator.UserInfoVM.UserInfo?.VIP == 1 ? 1 : 0, NoticeType.CN_HOME_NOTICE);
                ds.Fire(); return ds;
            });
            if ((ds.CurrentRespose?.IsSuccessful ?? false) && (ds.Notices?.OPNoticeInfos.Any() ?? false))
            {
                CurrentNotice = ds.Notices.OPNoticeInfos.FirstOrDefault();
            }
            else
            {
                // A failed or empty response clears the notice rather than keeping the previous
                // one.
                CurrentNotice = null;
            }
        }
    }
}
