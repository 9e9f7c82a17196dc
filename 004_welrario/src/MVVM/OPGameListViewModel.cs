/*
 * Drives the online game hall page: a row of tag tabs, a platform drop-down and an infinitely
 * scrolling game list fed from ViewModelLocator.OPGameStoreVM. Selecting a tab or platform calls
 * LoadGames, which fetches on a background task. When the fetch ends, the displayed collection is
 * replaced with the store's list for that tab, de-duplicated by ID. Scrolling to the bottom
 * requests the next page. Scrolling also collects exposure records, which are posted as logs and
 * cleared when the page unloads. A page-view log is posted on each load.
 */
using accelerlib;
using accelerlib.NetService;
using accelerlib.NetService.Enum;
using accelerlib.NetService.Model;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using accelerlib.Extension;
using accelerlib.OpLog;
using accelerlib.OpLog.Model;
using welrario.Model;
using welrario.UI.Converter;
using welrario.UI.ListBox;
using welrario.UI.Menu;
using welrario.UI.RadioButton;
using welrario.UI.UIExtsion;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Runtime.Versioning;
using welrario.Model.Enum;
using static accelerlib.WPFUIHelper;

namespace welrario.MVVM
{
    [SupportedOSPlatform("windows")]
    public class OPGameListViewModel: ObservableObject
    {
        #region 属性
        /// <summary>
        /// 当前游戏标签
        /// </summary>
        public int SelectTagIndex
        {
            get { return _SelectTagIndex; }
            set { SetProperty(ref _SelectTagIndex, value); }
        }
        /// <summary>
        /// 游戏平台
        /// </summary>
        public string GamePlatformTag
        {
            get { return _GamePlatformTag; }
            set { SetProperty(ref _GamePlatformTag, value); }
        }
        /// <summary>
        /// 游戏资源
        /// </summary>
        public ConcurrentObservableCollection<OPGameInfo> OPGameInfoSource
        {
            get { return _OPGameInfoSource; }
            set { SetProperty(ref _OPGameInfoSource, value); }
        }
        /// <summary>
        /// 加载状态
        /// </summary>
        public bool LoadGameStatus
        {
            get { return _LoadGameStatus; }
            set { SetProperty(ref _LoadGameStatus, value); }
        }
        /// <summary>
        /// 当前标签
        /// </summary>
        public string CurrentTag { get; private set; }

        #endregion

        #region 字段
        /// <summary>
        /// -1 means no tab has been chosen yet. OPPageLoaded turns it into 0 so the first tab is
        /// used.
        /// </summary>
        int _SelectTagIndex = -1;
        /// <summary>
        /// This label doubles as the "no platform chosen" marker. TagSelectChange compares against
        /// it, and it is reset whenever a non-platform tab is picked.
        /// </summary>
        string _GamePlatformTag = "平台";
        ConcurrentObservableCollection<OPGameInfo> _OPGameInfoSource = new();
        private bool _LoadGameStatus = false;
        private CustomListBox currentGameListBox { get; set; }
        private ListBox currentTagsListBox { get; set; }
        #endregion

        #region 命令
        public ICommand OPPageLoadedCommand { get; set; }
        public ICommand OPPageUnLoadedCommand { get; set; }
        public ICommand TagSelectCommand { get; set; }
        public ICommand PlatformClickCommand { get; set; }
        public ICommand TagSelectChangeCommand { get;set; }
        public ICommand TagListBoxLoadedCommand { get;set; }
        public ICommand GameListScrollChangedCommand { get; set; }
        #endregion
        #region 日志暴露
        /// <summary>
        /// Fills while the list scrolls and empties on unload and on load, so each visit reports
        /// its own exposures.
        /// </summary>
        List<BIContentExpose> GameExposeSource = new List<BIContentExpose>();
        #endregion
        #region 构造函数
        public OPGameListViewModel()
        {
            TagSelectCommand = new RelayCommand<object>(TagSelect);
            OPPageLoadedCommand = new RelayCommand<object>(OPPageLoaded);
            OPPageUnLoadedCommand = new RelayCommand(OPPageUnLoaded);
            PlatformClickCommand =new RelayCommand<RoutedEventArgs>(PlatformClick);
            // This command slot is static, so platform menu items call PlatformSelect on whichever
            // instance was constructed last.
            UI.Command.CustomCommands.ConsolePlatformMenuItemCommand = new RelayCommand<object>(PlatformSelect);
            TagSelectChangeCommand= new RelayCommand<SelectionChangedEventArgs>(TagSelectChange);
            TagListBoxLoadedCommand = new RelayCommand<RoutedEventArgs>(TagListBoxLoaded);
            GameListScrollChangedCommand = new RelayCommand<ScrollChangedEventArgs>(GameListScrollChanged);
        }
        #endregion
        #region 方法
        private void TagListBoxLoaded(RoutedEventArgs list)
        {
            currentTagsListBox = list.OriginalSource as ListBox;
        }
        private void GameListScrollChanged(ScrollChangedEventArgs e)
        {
            // While a fetch is running, scroll events neither start another load nor record
            // exposures.
            if (LoadGameStatus) return;
            var scrollViewer = e.Source as ScrollViewer;
            // Reaching the very bottom asks for the next page of the current tab and platform.
            if (scrollViewer?.VerticalOffset == scrollViewer?.ScrollableHeight)
            {
                LoadGames(CurrentTag,true,GamePlatformTag);
            }
            var listBox = scrollViewer.GetParentObject<CustomListBox>();
            // The exposure category is derived from the current tag and platform label.
            listBox.CheckItemsVisibility(GameExposeSource, BusinessObjectConverters.PlatformExposureConvereter(CurrentTag,GamePlatformTag).GetDescription(),BIAppPage._6_3_网游大厅_精选_分享);
        }
        private void OPPageUnLoaded()
        {
            var logs = new List<VoEvent>();
            GameExposeSource.ForEach(item =>
            {
                logs.Add(new ContentExpose(item));
            });
            OPLogHelper.PostOpLogs(logs, ViewModelLocator.UserInfoVM?.UserInfo);
            GameExposeSource.Clear();
        }
        /// <summary>
        /// Logs a page view with the last history entry as the previous page, then reselects the
        /// remembered tab, or "hot" if the tag list has not loaded yet.
        /// </summary>
        private void OPPageLoaded(object o)
        {
            var frontPage = ViewModelLocator.UserMainPageVM.HistoryPage.Last();
            var pageLog = new PageViewEvent(new BIExposeInfo()
            {
                current_page = BIAppPage._6_3_网游大厅_精选_分享,
                front_page = BusinessObjectConverters.GetBIPage(frontPage)
            });
            OPLogHelper.PostOpLog(pageLog, ViewModelLocator.UserInfoVM?.UserInfo);
            currentGameListBox = o as CustomListBox;
            if (this.SelectTagIndex == -1)
                this.SelectTagIndex = 0;
            if (currentTagsListBox?.Items.Count >0)
            {
                // TagSelect ignores a tag equal to CurrentTag, so returning to the page on the
                // same tab does not reload its games.
                TagSelect(currentTagsListBox.Items[this.SelectTagIndex] as RadioBottonListItem);
            }
            else
            {
                TagSelect(new RadioBottonListItem()
                {
                    GameType = "hot"
                });
            }
            GameExposeSource.Clear();
        }
        /// <summary>
        /// Picking the platform tab before any platform has been chosen is undone. The previous tab
        /// is reselected, so the platform tab only becomes active through PlatformSelect.
        /// </summary>
        private void TagSelectChange(SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                var item=  e.AddedItems[0] as RadioBottonListItem;
                if (item.GameType == "platform")
                {
                    if (GamePlatformTag == "平台")
                    {
                        // On this path the code expects a previously selected item in
                        // RemovedItems.
                        var previousItem = e.RemovedItems[0] as RadioBottonListItem;
                        item.IsSelected = false;
                        previousItem.IsSelected = true;
                        return;
                    }
                }
                else
                {
                    GamePlatformTag = "平台";
                }

                TagSelect(e.AddedItems[0] as RadioBottonListItem);
            }
        }
        /// <summary>
        /// Starts a fresh load for the item's GameType unless it is already the current tag.
        /// </summary>
        private void TagSelect(object item)
        {
            if (item != null)
            {
                var menu = item as RadioBottonListItem;
                if (CurrentTag == menu.GameType)
                    return;
                CurrentTag = menu.GameType;
                LoadGames(CurrentTag,false);
            }
        }

        /// <summary>
        /// The menu header is the platform's display name, later mapped by PlatformNameToKey. The
        /// platform tab is taken to be the last item in the tag list.
        /// </summary>
        private void PlatformSelect(object item)
        {
            var menu = item as IconMenuItem;
            this.GamePlatformTag = menu.Header.ToString();
            CurrentTag = "platform";
            if (this.SelectTagIndex != this.currentTagsListBox.Items.Count - 1)
                this.SelectTagIndex = this.currentTagsListBox.Items.Count - 1;
            LoadGames(CurrentTag, false, GamePlatformTag);
        }

        /// <summary>
        /// The current flag chooses between a fresh load and an append. The platform label matters
        /// only when the tag maps to GameTabType.NONE.
        /// </summary>
        async void LoadGames( string tag, bool current = false,string platformTag="")
        {
            var tag_type= GetGameType(tag);
            // A tag with no tab type and no platform, such as "platform" with an empty label, has
            // nothing to fetch.
            if (tag_type == GameTabType.NONE && string.IsNullOrWhiteSpace(platformTag))
            {
                return;
            }
            // Scroll loads stop here once the store has seen the last page, which saves starting a
            // background task.
            if (!ViewModelLocator.OPGameStoreVM.GetGameListTypeEntity(tag_type, PlatformNameToKey(platformTag)).IsNext && current)
            {
                return;
            }
            LoadGameStatus = true;
            await Task.Run(() =>
            {
                // The network call runs off the UI thread. LoadGameStatus blocks overlapping
                // scroll loads meanwhile.
                ViewModelLocator.OPGameStoreVM.GetGames(tag_type,PlatformNameToKey(platformTag), current);
            });
            LoadGameStatus = false;
            // A tab or platform chosen while this load ran has started its own load, which fills
            // the list; this older one leaves it alone.
            if (tag != CurrentTag || (tag_type == GameTabType.NONE && platformTag != GamePlatformTag))
                return;
            var games = ViewModelLocator.OPGameStoreVM.GetGameListTypeEntity(tag_type, PlatformNameToKey(platformTag)).OPGameInfoSource;
            if (games.Any())
            {
                // A new collection is assigned instead of being mutated, and duplicates by ID are
                // dropped. An empty store list leaves the previous games on screen.
                OPGameInfoSource =new(games.Distinct(x=>x.ID));
            }
            if (!current)
            {
                // A fresh load scrolls back to the top. The ScrollViewer is looked up by the child
                // name "s".
                var scroll = currentGameListBox.GetChildObject<ScrollViewer>("s");
                scroll?.ScrollToVerticalOffset(0);
            }
        }
        /// <summary>
        /// "platform" and any other unknown tag map to NONE. The store then selects the list by
        /// platform key instead.
        /// </summary>
        GameTabType GetGameType(string tag_name)
        {
            return tag_name switch
            {
                "hot" => GameTabType.HOT,
                "free" => GameTabType.FREE,
                "new" => GameTabType.NEW,
                "down" => GameTabType.DOWN,
                "inland" => GameTabType.INLAND,
                _ => GameTabType.NONE
            };
        }
        /// <summary>
        /// Opens the shared "GamePlatform" context menu centred on the tab, 60 units wider than it.
        /// Its vertical offset is bound to the menu's own height through HeightToOffsetConverter,
        /// with the tab height as parameter, so the offset follows the menu's size.
        /// </summary>
        public void  PlatformClick(RoutedEventArgs e)
        {
            var rbtn = e.Source as RadioBottonListItem;
            rbtn.IsSelected = true;
            rbtn.ContextMenu = (Application.Current.Resources["GamePlatform"] as ContextMenu);
            rbtn.ContextMenu.Width = rbtn.ActualWidth + 60;
            rbtn.ContextMenu.PlacementTarget = rbtn;
            rbtn.ContextMenu.Placement = PlacementMode.Center;
            var heightBingding = new Binding("ActualHeight")
            {
                Source = rbtn.ContextMenu,
                Converter = new HeightToOffsetConverter(),
                ConverterParameter = rbtn.ActualHeight,
            };
            rbtn.ContextMenu.SetBinding(ContextMenu.VerticalOffsetProperty, heightBingding);
            rbtn.ContextMenu.IsOpen = true;
        }
        /// <summary>
        /// Maps menu display names to the store's platform keys. For example, "Steam" becomes
        /// "steam", which selects SteamGames. Any other name gives "", and the store then uses an
        /// unstored list.
        /// </summary>
        private string PlatformNameToKey(string name)
        {
            return name switch
            {
                "Steam" => "steam",
                "Origin" => "origin",
                "育碧" => "ubisoft",
                "暴雪" => "blizzard",
                "Epic" => "epic",
                "其它" => "other",
                "Nexon" => "nexon",
                "微软" => "microsoft",
                "R星" => "rockstar",
                _ => ""
            };
        }
        #endregion
    }
}
