/*
 * Keeps the main window alive in the system tray: when the app setting Totray is 1 and the main
 * view model has not flagged an exit, a close request is cancelled and the window is hidden. A
 * tray icon is built once the window has loaded, and a tray left click brings the window back.
 * Tray clicks first post click and page-view events through OPLogHelper, tagged with the current
 * user info. A separate zero-size native window receives custom app messages that either activate
 * the main window or exit the app. notifyIcon exists only after Loaded has fired, so CloseHideWin
 * depends on that order.
 */
using Hardcodet.Wpf.TaskbarNotification;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using accelerlib;
using accelerlib.Model;
using accelerlib.OpLog;
using welrario.LangRes;
using welrario.MVVM;
using welrario.UI;
using welrario.UI.Converter;
using welrario.UI.Windows;

namespace welrario
{
	/// <summary>
	/// MainWindow.xaml 的交互逻辑
	/// </summary>
	[System.Runtime.Versioning.SupportedOSPlatform("windows")]
	public partial class MainWindow : OPWindowBase
	{
		/// <summary>
		/// Null until MainWindow_Loaded creates it; CloseHideWin dereferences it, so it must not
		/// run before the window has loaded.
		/// </summary>
		public TaskbarIcon notifyIcon;
		public MainWindow()
		{
			this.InitializeComponent();

			this.Loaded += MainWindow_Loaded;
			// PreviewMouseDown tunnels down from the window, so a press anywhere in it first moves
			// focus to NullTex, which takes focus away from whichever control held it.
			this.PreviewMouseDown += this.MainWindow_PreviewMouseDown;
		}

		private void MainWindow_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			NullTex.Focus(); //移出所有焦点
		}

		/// <summary>
		/// With the default true the collapsed window keeps its taskbar button; passing false also
		/// removes it from the taskbar.
		/// </summary>
		public void TotrayHide(bool showtaskbar = true)
		{
			try
			{
				Visibility = Visibility.Collapsed;
				this.ShowInTaskbar = showtaskbar;
			}
			catch (System.Exception ex)
			{
				Serilog.Log.Logger.Error(ex, System.Reflection.MethodBase.GetCurrentMethod().Name);
			}
		}

		public void WinShow()
		{
			try
			{
				this.Visibility = Visibility.Visible;
				// Restoring from Minimized before Activate lets the tray click bring the window to
				// the front at its normal size.
				this.WindowState = WindowState.Normal;

				this.Activate();
				ShowInTaskbar = true;
				if (this is not null)
				{
					this.Show();
				}
			}
			catch (System.Exception ex)
			{
				Serilog.Log.Logger.Error(ex, System.Reflection.MethodBase.GetCurrentMethod().Name);
			}
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			try
			{
				// The close is cancelled only when Totray is 1 and TotrayExit is false; in every
				// other case the window closes normally.
				if (ViewModelLocator.AppSettingVM.Totray == 1)
				{
					if (!ViewModelLocator.MainVM.TotrayExit)
					{
						e.Cancel = true;
						TotrayHide();
					}
				}
			}
			catch (System.Exception ex)
			{
				Serilog.Log.Logger.Error(ex, System.Reflection.MethodBase.GetCurrentMethod().Name);
			}
		}

		private void MainWindow_Loaded(object sender, RoutedEventArgs e)
		{

			notifyIcon = new TaskbarIcon();
			notifyIcon.DataContext = ViewModelLocator.MainVM;

			notifyIcon.ToolTipText = AppHelper.GetProductName();
			notifyIcon.Icon = LocalResources.dradevo;
			// The menu opens on double-click, so a single left click only reaches
			// NotifyIcon_TrayLeftMouseDown, which shows the window.
			notifyIcon.MenuActivation = PopupActivationMode.DoubleClick;

			notifyIcon.ContextMenu = (ContextMenu)Application.Current.Resources["IconMenu"];
			// Cast requires every item in the IconMenu resource to be a MenuItem, and
			// FirstOrDefault yields null when no item is named accstatus, so that name must exist
			// in the resource.
			MenuItem accstatus = notifyIcon.ContextMenu.Items.Cast<MenuItem>().FirstOrDefault(x => x.Name == "accstatus");

			// Gives this one item its own data context, AccServiceVM, rather than the icon's
			// MainVM.
			accstatus.DataContext = ViewModelLocator.AccServiceVM;


			notifyIcon.Visibility = Visibility.Visible;

			notifyIcon.TrayLeftMouseDown += NotifyIcon_TrayLeftMouseDown;
			notifyIcon.TrayRightMouseDown += NotifyIcon_TrayRightMouseDown;
		}

		/// <summary>
		/// Also hides the tray icon, so nothing of the app is left visible.
		/// </summary>
		public void CloseHideWin()
		{
			this.notifyIcon.Visibility = Visibility.Collapsed;
			this.ShowInTaskbar = false;
			this.Hide();
		}

		/// <summary>
		/// A right click is only logged; it does not change the window.
		/// </summary>
		void NotifyIcon_TrayRightMouseDown(object sender, RoutedEventArgs e)
		{
			OPLogHelper.PostOpLog(new accelerlib.OpLog.ClickButtonEvent(new accelerlib.OpLog.Model.BIButtonExposeInfo(
					accelerlib.OpLog.Model.BIAppPage.tray,
					accelerlib.OpLog.Model.BIShowWindowType.window,
					accelerlib.OpLog.Model.BIControlType.menu,
					accelerlib.OpLog.Model.BIControlFunType.close)), ViewModelLocator.UserInfoVM?.UserInfo);
		}

		void NotifyIcon_TrayLeftMouseDown(object sender, RoutedEventArgs e)
		{
			OPLogHelper.PostOpLog(new accelerlib.OpLog.ClickButtonEvent(new accelerlib.OpLog.Model.BIButtonExposeInfo(
					accelerlib.OpLog.Model.BIAppPage.tray,
					accelerlib.OpLog.Model.BIShowWindowType.window,
					accelerlib.OpLog.Model.BIControlType.icon,
					accelerlib.OpLog.Model.BIControlFunType.active)), ViewModelLocator.UserInfoVM?.UserInfo);

			//埋点前一个页面
			var pageenum = ViewModelLocator.UserMainPageVM.HistoryPage.Last();
			// The front page is the last entry of HistoryPage, and Last throws on an empty
			// history, so that list must hold at least one page here.
			var pageView = new accelerlib.OpLog.PageViewEvent(
						new accelerlib.OpLog.Model.BIExposeInfo()
						{
							current_page = ViewModelLocator.MainVM.CurrentPage.GetBIPage(),
							enter_way = accelerlib.OpLog.Model.BIPageEnterWay.self,
							front_page = pageenum.GetBIPage(),
						});
			OPLogHelper.PostOpLog(pageView, ViewModelLocator.UserInfoVM?.UserInfo);

			// Called only after both events have been posted.
			WinShow();
		}

		/// <summary>
		/// 拦截焦点
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void search_game_MouseMove(object sender, MouseEventArgs e)
		{
			e.Handled = true;
		}
	}

	/// <summary>
	/// A zero-size window created at 0,0 with the company name as its caption; its handle is passed
	/// to AppHelper.SetCurrentAppNativeWindowHandle. If creation fails, the error is logged and the
	/// process exits with code 0.
	/// </summary>
	public class NativeWindow : System.Windows.Forms.NativeWindow
	{
		public NativeWindow()
		{
			try
			{
				this.CreateHandle(new System.Windows.Forms.CreateParams
				{
					X = 0,
					Y = 0,
					Width = 0,
					Height = 0,
					Style = 0x00800000,
					Caption = AppHelper.GetCompanyName()
				});
				AppHelper.SetCurrentAppNativeWindowHandle(this.Handle);
			}
			catch (Exception ex)
			{
				Serilog.Log.Error(ex.Message);
				Environment.Exit(0);
			}
		}

		protected override void WndProc(ref System.Windows.Forms.Message m)
		{
			switch (m.Msg)
			{
				case (int)AppMsgEnum.WM_ActivateWIN:
					// The message is ignored unless the view models are initialised and the main
					// window has loaded.
					if (ViewModelLocator.IsInit && ViewModelLocator.MainVM.WinIsLoaded)
					{
						ViewModelLocator.MainVM.ActivateMainWin();
					}
					break;
				case (int)AppMsgEnum.WM_CloseAPP:
					try
					{
						Serilog.Log.Information("get msg exit app");
						// Before initialisation there is no MainVM to shut down, so the process
						// exits at once; any exception on this path is swallowed.
						if (ViewModelLocator.IsInit)
						{
							ViewModelLocator.MainVM.ExitApp();
						}
						else
						{
							System.Environment.Exit(0);
						}
					}
					catch { }
					break;
			}
			;
			// Every message, including the two handled above, is still passed to the base handler.
			base.WndProc(ref m);
		}
	}
}
