/*
 * Builds the dependency-injection container for the app's view models and installs it as the
 * toolkit's global Ioc.Default. Each view model is then exposed as a static property that resolves
 * from that container on every read. Creating one instance of this class is what configures the
 * container, and IsInit turns true afterwards. Types registered as singletons give every reader
 * the same object. Types registered as transient hand back a fresh instance on each property
 * access.
 */
using System;
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;

namespace welrario.MVVM
{

    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    internal class ViewModelLocator
    {
        public ViewModelLocator()
        {
            ConfigureServices();
        }
        private IServiceProvider ConfigureServices()
        {
            var services = new ServiceCollection();

            // Singleton registrations keep their state for the whole app. Every read of, say,
            // MainVM returns the same object, so state set through one view is seen by all the
            // others.
            services.AddSingleton<MainViewModel>();
            services.AddSingleton<UserInfoViewModel>();
            services.AddSingleton<LocalGameViewModel>();
            services.AddSingleton<OPGameListViewModel>();
            services.AddSingleton<OPGameListStoreViewModel>();
            services.AddSingleton<UserLoginRegisterViewModel>();
            services.AddSingleton<UserPasswordLoginVM>();
            // Transient registrations build a new object per resolve. Two reads of UserRegisterVM
            // yield two different instances, so state written through one read is not visible
            // through the next.
            services.AddTransient<UserRegisterViewModel>();
            services.AddTransient<UserWeChatLoginViewModel>();
            services.AddTransient<WeChatBindViewModel>();
            services.AddSingleton<GameSearchViewModel>();
            services.AddTransient<GameSearchFeedBackViewModel>();
            services.AddTransient<UserRealNameAuthViewModel>();
            services.AddTransient<AppFeedBackViewModel>();
            services.AddTransient<GameNodeViewModel>();
            services.AddSingleton<OPAccServiceViewModel>();
            services.AddSingleton<UserMainPageViewModel>();
            services.AddSingleton<AppSettingConfigViewModel>();
            services.AddTransient<AboutusViewModel>();
            services.AddTransient<ExchangeViewModel>();
            services.AddSingleton<AppGlobalSettingViewModel>();
            services.AddTransient<UserInvitationCodeListViewModel>();
            services.AddTransient<NetworkFixViewModel>();
            services.AddSingleton<SuperModeSettingViewModel>();
            services.AddSingleton<NoticeViewModel>();
            services.AddSingleton<UserMessageBoxViewModel>();
            services.AddTransient<MsgBoxViewModel>();
            // Ioc.Default accepts only one configuration, so constructing a second
            // ViewModelLocator would throw at the ConfigureServices call below.
            var serviceProvider = services.BuildServiceProvider();
            //开启Ioc容器
            Ioc.Default.ConfigureServices(serviceProvider);
            // Set only after the provider is installed, so a true value means the static
            // properties below can resolve.
            IsInit = true;
            return serviceProvider;
        }

        /// <summary>
        /// Static so that callers can check readiness without holding a locator instance.
        /// </summary>
        public static bool IsInit { get; private set; }
        /// <summary>
        /// Each property is an expression body, not a cached field: the lookup runs on every access
        /// and the returned object's lifetime follows its registration above. For example, MainVM
        /// is always the same object, while MsgBoxVM is new each time.
        /// </summary>
        public static MainViewModel MainVM => Ioc.Default.GetService<MainViewModel>();
        public static UserInfoViewModel UserInfoVM => Ioc.Default.GetService<UserInfoViewModel>();
        public static LocalGameViewModel LocalGameVM => Ioc.Default.GetService<LocalGameViewModel>();
        public static OPGameListViewModel OPGameVM => Ioc.Default.GetService<OPGameListViewModel>();
        public static OPGameListStoreViewModel OPGameStoreVM => Ioc.Default.GetService<OPGameListStoreViewModel>();
        public static UserLoginRegisterViewModel LoginRegisterVM => Ioc.Default.GetService<UserLoginRegisterViewModel>();
        public static UserPasswordLoginVM PasswordLoginVM => Ioc.Default.GetService<UserPasswordLoginVM>();
        public static UserRegisterViewModel UserRegisterVM => Ioc.Default.GetService<UserRegisterViewModel>();
        public static UserWeChatLoginViewModel UserWeChatLoginVM => Ioc.Default.GetService<UserWeChatLoginViewModel>();
        public static WeChatBindViewModel UserWeChatBindVM => Ioc.Default.GetService<WeChatBindViewModel>();
        public static GameSearchViewModel GameSearchVM => Ioc.Default.GetService<GameSearchViewModel>();
        public static UserRealNameAuthViewModel UserRealAuthVM => Ioc.Default.GetService<UserRealNameAuthViewModel>();
        public static GameSearchFeedBackViewModel UserGameSearchFeedBackVM => Ioc.Default.GetService<GameSearchFeedBackViewModel>();
        public static AppFeedBackViewModel AppFeedBackVM => Ioc.Default.GetService<AppFeedBackViewModel>();
        public static GameNodeViewModel GameNodeVM => Ioc.Default.GetService<GameNodeViewModel>();
        public static OPAccServiceViewModel AccServiceVM => Ioc.Default.GetService<OPAccServiceViewModel>();
        public static UserMainPageViewModel UserMainPageVM => Ioc.Default.GetService<UserMainPageViewModel>();
        public static AppSettingConfigViewModel AppSettingVM => Ioc.Default.GetService<AppSettingConfigViewModel>();
        public static AboutusViewModel AboutVM => Ioc.Default.GetService<AboutusViewModel>();
        public static ExchangeViewModel ExchangeVM => Ioc.Default.GetService<ExchangeViewModel>();
        public static AppGlobalSettingViewModel AppGlobalSettingVM => Ioc.Default.GetService<AppGlobalSettingViewModel>();
        public static UserInvitationCodeListViewModel InvitationCodeListVM => Ioc.Default.GetService<UserInvitationCodeListViewModel>();
        public static NetworkFixViewModel NetworkFixVM => Ioc.Default.GetService<NetworkFixViewModel>();
        public static SuperModeSettingViewModel SuperModeSettingVM => Ioc.Default.GetService<SuperModeSettingViewModel>();
        public static NoticeViewModel NoticeVM => Ioc.Default.GetService<NoticeViewModel>();
        public static UserMessageBoxViewModel UserMsgBoxVM => Ioc.Default.GetService<UserMessageBoxViewModel>();
        public static MsgBoxViewModel MsgBoxVM => Ioc.Default.GetService<MsgBoxViewModel>();
    }
}
