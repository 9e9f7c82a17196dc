/*
 * Drives page switching inside the user main page frame. Init is bound to MainPageLoadedCommand.
 * It builds a NavigationService for the frame named "UserMainPageFrame", registers three pages
 * under the description strings of their enum values and then shows CurrentPage. Init must run
 * before GoBackPage or MainPageJump, since both use that service. Each jump records the page being
 * left in HistoryPage, navigates, and only then updates CurrentPage.
 */
using accelerlib;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using welrario.Model.Enum;
using welrario.UI.OFrame;
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace welrario.MVVM
{
    public class UserMainPageViewModel : ObservableObject
    {
        /// <summary>
        /// Null until Init runs; every navigation call below dereferences it.
        /// </summary>
        NavigationService<MainPageEnum> NavigationService;

        /// <summary>
        /// 主页面加载完成加载数据
        /// </summary>
        public ICommand MainPageLoadedCommand { get; set; }

        /// <summary>
        /// 跳转到指定页面指令
        /// </summary>
        public ICommand GoBackCommand { get; set; }

        private MainPageEnum currentPage;

        /// <summary>
        /// 当前页面
        /// </summary>
        public MainPageEnum CurrentPage
        {
            get => currentPage;
            set
            {
                SetProperty(ref currentPage, value);
            }
        }

        /// <summary>
        /// 历史数据
        /// </summary>
        public List<MainPageEnum> HistoryPage = [MainPageEnum.LocalGame];

        public UserMainPageViewModel()
        {
            MainPageLoadedCommand = new RelayCommand(Init);
            GoBackCommand = new RelayCommand(GoBackPage);
        }

        /// <summary>
        /// 枚举转换
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        private string EnumConverter(MainPageEnum status)
        {
            // Page keys are the enum's description text, so ConfigurePage and NavigateTo find each
            // other only because both go through this conversion.
            return status.GetDescription();
        }

        /// <summary>
        /// 初始化加载页面
        /// </summary>
        public void Init()
        {
            // A new service is built on each Init call, so loading the page again rebuilds the
            // whole page map from scratch.
            NavigationService = new NavigationService<MainPageEnum>("UserMainPageFrame");

            // 跳转的页面
            NavigationService.ConfigurePage(EnumConverter(MainPageEnum.LocalGame), new Uri("../OPPage/UserLocalGameListPage.xaml", UriKind.Relative));

            NavigationService.ConfigurePage(EnumConverter(MainPageEnum.CurrentAcc), new Uri("../OPPage/GameAccPage.xaml", UriKind.Relative));

            NavigationService.ConfigurePage(EnumConverter(MainPageEnum.UserGamesLibrary), new Uri("../OPPage/UserLocalGamesLibraryPage.xaml", UriKind.Relative));

            // 配置默认页面
            NavigationService.NavigateTo(EnumConverter(CurrentPage));
        }

        /// <summary>
        /// 返回上一页面
        /// </summary>
        public void GoBackPage()
        {
            // Both branches jump to LocalGame; only the page recorded as history differs. When the
            // main window shows UserMainPage, the sub-page shown here is recorded; otherwise the
            // main window's own page is recorded.
            if (ViewModelLocator.MainVM.CurrentPage == MainPageEnum.UserMainPage)
            {
                MainPageJump(MainPageEnum.LocalGame, CurrentPage);
                return;
            }
            MainPageJump(MainPageEnum.LocalGame, ViewModelLocator.MainVM.CurrentPage);
        }

        /// <summary>
        /// 主窗口页面跳转
        /// </summary>
        /// <param name="page">要跳转的页面</param>
        /// <param name="historypage">被跳转的页面</param>
        public void MainPageJump(MainPageEnum page, MainPageEnum historypage)
        {
            // History is appended before navigating, and CurrentPage changes only after NavigateTo
            // returns, so a throwing navigation leaves CurrentPage unchanged but the history entry
            // added.
            HistoryPage.Add(historypage);
            NavigationService.NavigateTo(EnumConverter(page));
            CurrentPage = page;
        }
    }
}
