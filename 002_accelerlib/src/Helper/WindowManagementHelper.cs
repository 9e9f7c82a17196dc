/*
 * Keeps a static registry of named windows, WinSource, and shows, hides, closes or sets the state
 * of windows by key. The generic methods create and register a new T the first time a key is used
 * and reuse the registered window afterwards. AddWin with an instance registers an existing
 * window, such as MainWindow. Lookups take the first entry whose Name equals the key. The list has
 * no locking and WPF windows belong to their dispatcher thread, so callers such as CloseUpdate
 * reach it through the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace accelerlib
{
    /// <summary>
    /// 窗口管理类
    /// </summary>
    public static class WindowManagementHelper
    {
        #region Winshow
        /// <summary>
        /// Winshow
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="winKey">winKey</param>
        /// <param name="ownerKey">窗口拥有者key</param>
        /// <param name="isDialog">是否模态</param>
        /// <param name="viewmodel">数据值</param>
        /// <param name="owner_options">accepted for callers that pass it; no option is read</param>
        /// <returns></returns>
        public static T WinShow<T>(string winKey, string ownerKey = "", bool isDialog = false, object viewmodel = null, object owner_options = null)
            where T : Window, new()
        {
            // Any exception, including a registered window that is not a T, makes WinShow return
            // null.
            try
            {
                if (!WinSource.Any(x => x.Name == winKey))
                {
                    AddWin<T>(winKey);
                }
                Window win = WinSource.Find(x => x.Name == winKey).Win;
                // A window that is already visible is returned as is, without changing its owner
                // or DataContext.
                if (win.Visibility == Visibility.Visible)
                {
                    return (T)win;
                }
                if (!string.IsNullOrWhiteSpace(ownerKey))
                {
                    // An unknown ownerKey leaves Owner unset, but the startup location is still
                    // set to CenterOwner.
                    Window owner = WinSource.Find(x => x.Name == ownerKey)?.Win;
                    if (owner != null)
                    {
                        win.Owner = owner;
                    }
                    win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
                if (viewmodel != null)
                {
                    win.DataContext = viewmodel;
                }
                // ShowDialog blocks until the window closes; Show returns at once.
                if (isDialog)
                {
                    win.ShowDialog();
                }
                else
                {
                    win.Show();
                }
                return (T)win;
            }
            catch (Exception er)
            {
                return null;
            }

        }
        #endregion

        #region MessageBox
        /// <summary>
        /// MessageBox
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="winKey">winKey</param>
        /// <param name="dataContext">数据值</param>
        /// <returns></returns>
        public static object MessageBox<T>(string winKey, object dataContext = null)
            where T : Window, new()
        {
            try
            {
                if (!WinSource.Any(x => x.Name == winKey))
                {
                    AddWin<T>(winKey);
                }
                Window win = WinSource.Find(x => x.Name == winKey).Win;

                // Owner is the first other registered window that is visible; windows whose
                // Visibility can't be read, e.g. owned by another thread, don't qualify.
                WindowBody obj = WinSource.Find(x =>
                {
                    try
                    {
                        return x.Win != win && x.Win != null && x.Win.Visibility == Visibility.Visible;
                    }
                    catch
                    {
                        return false;
                    }
                });
                if (obj != null)
                {
                    win.Owner = obj.Win;
                }
                win.DataContext = dataContext;
                win.ShowDialog();
                // The same dataContext object is returned on success and on failure, so the caller
                // reads whatever the dialog wrote into it.
                return dataContext;
            }
            catch
            {
                return dataContext;
            }
        }
        #endregion

        #region MessageBoxAsyn
        /// <summary>
        /// MessageBox without blocking the caller: the dialog runs from the dispatcher queue and the
        /// task ends, with dataContext, when it closes.
        /// </summary>
        public static async Task<object> MessageBoxAsyn<T>(string winKey, object dataContext = null)
            where T : Window, new()
        {
            await Application.Current.Dispatcher.InvokeAsync(() => MessageBox<T>(winKey, dataContext));
            return dataContext;
        }
        #endregion

        #region setWindowState
        /// <summary>
        /// Winstatus
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="winKey">winKey</param>
        /// <returns></returns>
        public static T SetWindowState<T>(string winKey, WindowState state)
            where T : Window, new()
        {

            // On a new key the window is created and given the state without being shown.
            if (!WinSource.Any(x => x.Name == winKey))
            {
                AddWin<T>(winKey);
            }
            Window win = WinSource.Find(x => x.Name == winKey).Win;

            win.WindowState = state;

            return (T)win;
        }
        #endregion

        #region winHide
        /// <summary>
        /// winhide
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="winKey"></param>
        /// <returns></returns>
        public static T WinHide<T>(string winKey)
            where T : Window, new()
        {
            // On a new key a fresh T is created, registered and hidden, never shown.
            if (!WinSource.Any(x => x.Name == winKey))
            {
                AddWin<T>(winKey);
            }
            Window win = WinSource.Find(x => x.Name == winKey).Win;

            win.Hide();

            return (T)win;
        }
        #endregion

        #region winClose
        /// <summary>
        /// winClose
        /// </summary>
        /// <param name="winKey"></param>
        /// <param name="remove">false keeps the window registered (the main window cancels its close and stays in the tray)</param>
        public static void WinClose(string winKey, bool remove = true)
        {
            // Unknown keys do nothing. With remove true, only the first entry with the key is
            // dropped, after Close is called.
            if (WinSource.Any(x => x.Name == winKey))
            {
                WindowBody body = WinSource.Find(x => x.Name == winKey);
                body.Win.Close();
                if (remove)
                {
                    WinSource.Remove(body);
                }
            }
        }
        #endregion

        #region AddWin
        /// <summary>
        /// Adds without a duplicate check; its callers check the key first.
        /// </summary>
        private static void AddWin<T>(string winKey)
            where T : Window, new()
        {
            WinSource.Add(new WindowBody()
            {
                Win = new T(),
                Name = winKey,
            });
        }
        /// <summary>
        /// If the key is taken, the registered window is returned and the passed instance is not
        /// registered.
        /// </summary>
        public static T AddWin<T>(T _win, string winKey)
            where T : Window
        {
            if (!WinSource.Any(x => x.Name == winKey))
            {
                WindowBody winBody = new WindowBody()
                {
                    Win = _win,
                    Name = winKey,
                };

                WinSource.Add(winBody);

                return (T)winBody.Win;
            }
            else
            {
                return (T)WinSource.First(x => x.Name == winKey).Win;
            }

        }
        #endregion

        #region GetWin
        /// <summary>
        /// Returns null for an unknown key; a registered window of another type throws
        /// InvalidCastException.
        /// </summary>
        public static T GetWin<T>(string winKey)
            where T : Window
        {
            return (T)WinSource.Find(x => x.Name == winKey)?.Win;
        }
        #endregion

        #region RemoveWin
        /// <summary>
        /// Removes every entry holding this window, whatever its key.
        /// </summary>
        public static void RemoveWin<T>(T win)
            where T : Window
        {
            WinSource.RemoveAll(x => x.Win == win);
        }
        #endregion

        #region HideAll
        /// <summary>
        /// Shared by every method here; it is public, so entries can also be added without the key
        /// checks above.
        /// </summary>
        public static List<WindowBody> WinSource = new List<WindowBody>();

        /// <summary>
        /// Hides the registered main window, then the owner, then the other registered windows in
        /// reverse order; an exception in that loop silently stops the rest.
        /// </summary>
        public static void HideAll(object owner = null)
        {
            if (WinSource.Any(x => x.Win == Application.Current.MainWindow))
            {
                Application.Current.MainWindow.Hide();
            }
            if (owner != null)
            {
                ((Window)owner).Hide();
            }
            try
            {
                List<WindowBody> others = WinSource.FindAll(x => x.Win != Application.Current.MainWindow && x.Win != owner);
                for (int i = others.Count - 1; i >= 0; i--)
                {
                    others[i].Win.Hide();
                }
            }
            catch (Exception e) { }
        }
        #endregion

        #region Dispose
        /// <summary>
        /// Closes the registered windows other than the main window and owner in reverse order,
        /// then the main window if registered; entries stay in WinSource.
        /// </summary>
        public static void Dispose(object owner = null)
        {
            try
            {
                List<WindowBody> others = WinSource.FindAll(x => x.Win != Application.Current.MainWindow && x.Win != owner);
                for (int i = others.Count - 1; i >= 0; i--)
                {
                    others[i].Win.Close();
                }
            }
            catch (Exception e) { }
            if (WinSource.Any(x => x.Win == Application.Current.MainWindow))
            {
                Application.Current.MainWindow.Close();
            }
        }
        #endregion
    }


    /// <summary>
    /// Name and window pair stored in WinSource; Name is the lookup key.
    /// </summary>
    public class WindowBody
    {
        public string Name { get; set; }

        public Window Win { get; set; }

    }
}
