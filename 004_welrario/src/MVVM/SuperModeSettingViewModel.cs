/*
 * Edits advanced network settings: one proxy entry for games (Type 0), one for websites (Type 1),
 * a TCP debug switch and a remote DNS value. They are stored as one serialized SuperGlobalSetting
 * under the key "super_mode_setting" through OPNetGlobalSetting.MK. Opening the window loads the
 * stored values, and closing it writes them back, or removes the key when both proxy entries are
 * null. GetSuperGlobalSetting returns the stored object, or a new default one when the key is
 * missing.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using welrario.Model;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using accelerlib;
using accelerlib.NetService;
using static accelerlib.WindowManagementHelper;

namespace welrario.MVVM
{
    public class SuperModeSettingViewModel : ObservableObject
    {
        #region 属性
        public LocalTestConfig GameProxySetting
        {
            get { return _GameProxySetting; }
            set { SetProperty(ref _GameProxySetting, value); }
        }
        public LocalTestConfig SiteProxySetting
        {
            get { return _SiteProxySetting; }
            set { SetProperty(ref _SiteProxySetting, value); }
        }

        public bool TcpDebug
        {
            get { return _TcpDebug; }
            set { SetProperty(ref _TcpDebug, value); }
        }
        public string RemoteDns
        {
            get { return _RemoteDns; }
            set { SetProperty(ref _RemoteDns, value); }
        }
        #endregion
        #region 字段
        private bool _TcpDebug;
        private string _RemoteDns;
        /// <summary>
        /// Type tells the two proxy entries apart. LoadLocalSetting looks them up by these values,
        /// and WinClose stores them in the same list.
        /// </summary>
        LocalTestConfig _GameProxySetting = new LocalTestConfig() { Type=0};
        LocalTestConfig _SiteProxySetting = new LocalTestConfig() { Type = 1 };
        #endregion
        #region 命令
        /// <summary>
        /// 清除游戏节点设置
        /// </summary>
        public ICommand ClearGameNodeSettingCommand { get; set; }
        /// <summary>
        /// 清除网站节点设置
        /// </summary>
        public ICommand ClearSiteNodeSettingCommand { get; set; }
        /// <summary>
        /// 关闭这个Window
        /// </summary>
        public ICommand WinCloseCommand { get; set; }
        /// <summary>
        /// 窗口加载
        /// </summary>
        public ICommand WinLoadedCommand { get; set; }
        #endregion

        #region 构造函数
        public SuperModeSettingViewModel()
        {
            WinCloseCommand = new RelayCommand(WinClose);

            WinLoadedCommand = new RelayCommand(InitSetting);

            ClearGameNodeSettingCommand = new RelayCommand(ClearGameNodeSetting);
            ClearSiteNodeSettingCommand = new RelayCommand(ClearSiteNodeSetting);
        }

        /// <summary>
        /// Clearing replaces the entry with an empty one of the same Type, not null. The key is
        /// therefore still written on close.
        /// </summary>
        private void ClearGameNodeSetting()
        {
            GameProxySetting = new LocalTestConfig() { Type = 0 };
        }

        private void ClearSiteNodeSetting()
        {
            SiteProxySetting = new LocalTestConfig() { Type = 1 };
        }
        public SuperGlobalSetting GetSuperGlobalSetting()
        {
            if (OPNetGlobalSetting.MK.TryGetString("super_mode_setting", out var ssetting))
            {
                // The same serializer writes this value in WinClose, so the two calls must stay in
                // step.
                return SerializationHelper.ScriptDeserialize<SuperGlobalSetting>(ssetting);
            }
            return new SuperGlobalSetting();
        }
        #endregion

        #region 方法
        private void InitSetting()
        {
            LoadLocalSetting();
        }
    
        /// <summary>
        /// With no stored key, the defaults from the field initialisers remain. With a stored key,
        /// a missing Type makes Find return null for that entry.
        /// </summary>
        private void LoadLocalSetting()
        {
            if (OPNetGlobalSetting.MK.TryGetString("super_mode_setting", out var ssetting))
            {
                var stored = SerializationHelper.ScriptDeserialize<SuperGlobalSetting>(ssetting);

                GameProxySetting = stored.ProxyList.Find(x => x.Type == 0);
                SiteProxySetting = stored.ProxyList.Find(x=>x.Type== 1);
                TcpDebug= stored.TcpDebug;
                RemoteDns= stored.RemoteDns;
            }
        }
        private void WinClose()
        {
            SuperGlobalSetting globalSetting = new SuperGlobalSetting();
            // Both entries can only be null when the stored list lacked both types. In that case
            // TcpDebug and RemoteDns are dropped along with the key.
            if (GameProxySetting == null && SiteProxySetting==null)
            {
                OPNetGlobalSetting.MK.Remove("super_mode_setting");
            }
            else
            {
                if (GameProxySetting != null)
                {
                    globalSetting.ProxyList.Add(GameProxySetting);
                }
                if (SiteProxySetting != null )
                {
                    globalSetting.ProxyList.Add(SiteProxySetting);
                }
                globalSetting.TcpDebug=TcpDebug;
                globalSetting.RemoteDns=RemoteDns;

                // Entries are added game first, then site. Readers find them by Type, not by
                // position.
                OPNetGlobalSetting.MK.TrySet("super_mode_setting", SerializationHelper.GetSerialization(globalSetting));
            }

            // The window closes after saving on every path, so closing always commits the edits.
            WindowManagementHelper.WinClose(WindowsResources.SuperSettingWin, true);
        }
        #endregion
    }
}
