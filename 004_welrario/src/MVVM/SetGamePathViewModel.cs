/*
 * Backs the window where the user sets the local path of the game in CurrentAccGame. On load it
 * shows the path saved in the local game config. If there is none, it fills MarkGameLocalPath with
 * the game's own derived path. The user can browse with a file dialog. Saving strips Unicode
 * "other" characters from the path, writes it back through LocalGameVM and closes the window.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using accelerlib.Extension;
using welrario.Extension;
using welrario.Model;
using Serilog;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Versioning;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using static accelerlib.WindowManagementHelper;

namespace welrario.MVVM
{
    [SupportedOSPlatform("windows")]
    public class SetGamePathViewModel: ObservableObject
    {
        #region 属性
        /// <summary>
        /// Must be set before WinLoadedCommand and SaveGamePathCommand run, since both read its ID.
        /// </summary>
        public accelerlib.NetService.Model.OPGameInfo CurrentAccGame
        {
            get { return _CurrentAccGame; }
            set { SetProperty(ref _CurrentAccGame, value); }
        }
        #endregion
        #region 字段
        accelerlib.NetService.Model.OPGameInfo _CurrentAccGame;
        #endregion
        #region 命令
        /// <summary>
        /// 保存游戏路径
        /// </summary>
        public ICommand SaveGamePathCommand { get; set; }

        public ICommand OpenGamePathCommand { get; set; }
        /// <summary>
        /// 关闭这个Window
        /// </summary>
        public ICommand WinCloseCommand { get; set; }
        /// <summary>
        /// 窗口加载
        /// </summary>
        public ICommand WinLoadedCommand { get; set; }

        public string GameLocalPath
        {
            get { return _GameLocalPath; }
            set {SetProperty(ref _GameLocalPath, value); }
        }
        /// <summary>
        /// Filled only when no saved path exists, from OPGameInfo.GetGamePath. Saving never reads
        /// it, so only GameLocalPath is stored.
        /// </summary>
        public string MarkGameLocalPath
        {
            get { return _MarkGameLocalPath; }
            set { SetProperty(ref _MarkGameLocalPath, value); }
        }

        #endregion

        #region 构造函数
        public SetGamePathViewModel()
        {
            SaveGamePathCommand = new RelayCommand(SaveGamePath);

            OpenGamePathCommand = new RelayCommand(OpenGamePath);

            WinCloseCommand = new RelayCommand(CloseWin);

            WinLoadedCommand = new RelayCommand(CurrentGameInit);
        }

        private void CloseWin()
        {
            WinClose(WindowsResources.SetGamePathWin, true);
        }
        #endregion

        #region 方法
        private void CurrentGameInit()
        {
            var game = ViewModelLocator.LocalGameVM.GetLocalGameInfo(CurrentAccGame.ID);
            if (!game.Path.IsNullOrWhiteSpace())
            {
                GameLocalPath = game.Path;
                Log.Information("current local game path->" + GameLocalPath);
                return;
            }
            MarkGameLocalPath = CurrentAccGame.GetGamePath();
        }

        private void OpenGamePath()
        {
            try
            {
                // CheckFileExists false accepts a typed path that does not exist. DereferenceLinks
                // false keeps the .lnk or .url file itself instead of its target. Cancelling
                // leaves GameLocalPath as it was.
                OpenFileDialog d = new OpenFileDialog
                {
                    CheckFileExists = false,
                    DereferenceLinks =false,
                    Title = "设置路径",
                    InitialDirectory = (Environment.GetFolderPath(Environment.SpecialFolder.Desktop)) ?? "",
                    Filter = "exe文件(*.exe)、url文件、快捷方式文件|*.url;*.exe;*.lnk|所有文件|*.*",
                    RestoreDirectory = false
                };
                if (d.ShowDialog() == DialogResult.OK)
                {
                    GameLocalPath = d.FileName;
                }
            }
            catch (Exception ex)
            {
                // Any dialog failure is logged with the method name, and the path stays unchanged.
                Serilog.Log.Logger.Error(ex, MethodBase.GetCurrentMethod().Name);
            }
        }

        private void SaveGamePath()
        {
            // Null or whitespace paths skip filtering and are saved as they are, so clearing the
            // box clears the stored path.
            if (!GameLocalPath.IsNullOrWhiteSpace())
            {
                // \p{C} covers control, format, private-use, surrogate and unassigned code points.
                // For example, "D:\g\a.exe" followed by U+200E (a format character) is saved as
                // "D:\g\a.exe".
                Regex r = new Regex(@"[\p{C}]", RegexOptions.Compiled);
                GameLocalPath = r.Replace(GameLocalPath, string.Empty);//过滤掉其他不可见字符
            }
            var game = ViewModelLocator.LocalGameVM.GetLocalGameInfo(CurrentAccGame.ID);
            game.Path = GameLocalPath;
            ViewModelLocator.LocalGameVM.SetLocalGameConfig(game);
            CloseWin();
        }

        #endregion
        private string _MarkGameLocalPath;
        private string _GameLocalPath;
    }
}
