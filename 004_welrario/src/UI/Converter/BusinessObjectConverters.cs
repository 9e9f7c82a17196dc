using accelerlib;
using accelerlib.NetService.Model;
using accelerlib.OpLog;
using accelerlib.OpLog.Model;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using welrario.Model.Enum;
using welrario.MVVM;
using welrario.UI.ListBox;

namespace welrario.UI.Converter
{
    /// <summary>
    /// Turns the client's pages, tabs and game cards into the analytics (BI) values.
    /// </summary>
    public static class BusinessObjectConverters
    {
        public static BIAppPage GetBIPage(this MainPageEnum page)
        {
            return page switch
            {
                MainPageEnum.LocalGame => BIAppPage.MyGamePage,
                MainPageEnum.UserMainPage => BIAppPage.AppMainPage,
                MainPageEnum.GameList => BIAppPage.GameListPage,
                MainPageEnum.GameSearch => BIAppPage.GameSearchPage,
                MainPageEnum.CurrentAcc => BIAppPage.GameAccPage,
                MainPageEnum.UserGamesLibrary => BIAppPage.MyGameLibraryPage,
                _ => BIAppPage.None,
            };
        }

        /// <summary>
        /// The page the user sees: the main window's page, or the inner page while the main window
        /// shows UserMainPage.
        /// </summary>
        public static MainPageEnum GetCurrentPage()
        {
            MainPageEnum page = ViewModelLocator.MainVM.CurrentPage;
            if (page == MainPageEnum.UserMainPage)
            {
                return ViewModelLocator.UserMainPageVM.CurrentPage;
            }
            return page;
        }

        /// <summary>
        /// Exposure site of a game list tab; a platform tab by its platform name. The down and
        /// inland tabs have no site of their own and count as the app tab.
        /// </summary>
        public static BIExposureSite PlatformExposureConvereter(string tag, string platform)
        {
            return tag switch
            {
                "hot" => BIExposureSite.GameList_Hot_Tab,
                "free" => BIExposureSite.GameList_Free_Tab,
                "new" => BIExposureSite.GameList_New_Tab,
                "platform" => platform switch
                {
                    "Steam" => BIExposureSite.GameList_Steam_Tab,
                    "Origin" => BIExposureSite.GameList_Origin_Tab,
                    "育碧" => BIExposureSite.GameList_UBI_Tab,
                    "暴雪" => BIExposureSite.GameList_BZ_Tab,
                    "Epic" => BIExposureSite.GameList_Epic_Tab,
                    "Nexon" => BIExposureSite.GameList_Nexon_Tab,
                    "微软" => BIExposureSite.GameList_MS_Tab,
                    "R星" => BIExposureSite.GameList_RStart_Tab,
                    _ => BIExposureSite.GameList_Other_Tab,
                },
                _ => BIExposureSite.GameList_App_Tab,
            };
        }

        /// <summary>
        /// Button name of the node window's analytics for the card button that opened it.
        /// </summary>
        public static string NodeChangeConverter(string btnId)
        {
            return btnId switch
            {
                "AccPageAreaSelect" => "加速页_区服选择",
                "AccPageNodeSelect" => "加速页_节点选择",
                _ => btnId,
            };
        }

        /// <summary>
        /// Start-acceleration info from the game list: the current page and the page before it;
        /// the caller sets action_type.
        /// </summary>
        public static BIGameAccImportInfo BIGameListAccImportInfoConverter()
        {
            return new BIGameAccImportInfo()
            {
                current_page = GetCurrentPage().GetBIPage(),
                front_page = ViewModelLocator.UserMainPageVM.HistoryPage.LastOrDefault().GetBIPage(),
            };
        }

        /// <summary>
        /// Click on a game card of the current page.
        /// </summary>
        public static VoEvent GetGameCardContentClickEvent(BIClickType clickType, OPGameInfo game)
        {
            int.TryParse(game?.ID, out int id);
            return new ContentClickEvent(new BIContentClickExposeInfo()
            {
                id = id,
                game_name = game?.Name,
                bIGame = new BIGame() { ID = game?.ID },
                current_page = GetCurrentPage().GetBIPage(),
                content_type = BIContentType.GAME.GetDescription(),
                click_type = clickType,
                is_accelerating = IsAccelerating(game),
            });
        }

        /// <summary>
        /// Adds to exposes each game card now inside the list's viewport that is not in it yet, with
        /// its row and column (from 1) in the list's layout.
        /// </summary>
        public static void CheckItemsVisibility(this CustomListBox listBox, List<BIContentExpose> exposes, string site, BIAppPage page)
        {
            ScrollViewer viewer = listBox?.Template?.FindName("s", listBox) as ScrollViewer;
            if (viewer == null || exposes == null)
            {
                return;
            }
            Rect viewport = new Rect(0, 0, viewer.ActualWidth, viewer.ActualHeight);
            // Cards of one row share their top; the first row's count gives the columns.
            int columns = 0;
            double firstTop = double.NaN;
            for (int i = 0; i < listBox.Items.Count; i++)
            {
                if (listBox.ItemContainerGenerator.ContainerFromIndex(i) is not FrameworkElement container || !container.IsVisible)
                {
                    continue;
                }
                Point topLeft = container.TranslatePoint(new Point(0, 0), viewer);
                if (double.IsNaN(firstTop))
                {
                    firstTop = topLeft.Y;
                }
                if (topLeft.Y == firstTop)
                {
                    columns++;
                }
            }
            columns = columns < 1 ? 1 : columns;
            for (int i = 0; i < listBox.Items.Count; i++)
            {
                if (listBox.Items[i] is not OPGameInfo game
                    || listBox.ItemContainerGenerator.ContainerFromIndex(i) is not FrameworkElement container
                    || !container.IsVisible)
                {
                    continue;
                }
                Rect bounds = new Rect(container.TranslatePoint(new Point(0, 0), viewer), container.RenderSize);
                if (!viewport.IntersectsWith(bounds))
                {
                    continue;
                }
                int.TryParse(game.ID, out int id);
                if (exposes.Any(x => x.id == id))
                {
                    continue;
                }
                exposes.Add(new BIContentExpose()
                {
                    id = id,
                    game_name = game.Name,
                    current_page = page,
                    content_type = BIContentType.GAME.GetDescription(),
                    expose_site = site,
                    expose_row = (i / columns + 1).ToString(),
                    expose_column = (i % columns + 1).ToString(),
                    is_accelerating = IsAccelerating(game),
                });
            }
        }

        private static bool IsAccelerating(OPGameInfo game)
        {
            return ViewModelLocator.AccServiceVM?.GameAccStatus == AccStatus.RUNNING
                && game != null && ViewModelLocator.AccServiceVM.CurrentAccGame?.ID == game.ID;
        }
    }
}
