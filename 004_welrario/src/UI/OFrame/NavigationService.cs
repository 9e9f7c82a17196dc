using accelerlib;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace welrario.UI.OFrame
{
    /// <summary>
    /// Shows pages by route key in the Frame named frameName. Keys are the page enum's
    /// descriptions; the frame is looked up at each navigation in the visual trees of the open
    /// windows, so a frame inside a page is found once that page is shown.
    /// </summary>
    public class NavigationService<T> where T : struct, Enum
    {
        private readonly string frameName;
        private readonly Dictionary<string, Uri> pages = new Dictionary<string, Uri>();
        private readonly Dictionary<string, string> extras = new Dictionary<string, string>();
        /// <summary>
        /// Keys left by navigations made with addHistory, for GoBack.
        /// </summary>
        private readonly Stack<string> history = new Stack<string>();

        /// <summary>
        /// Key of the page last navigated to; null before the first navigation.
        /// </summary>
        public string CurrentPageKey { get; private set; }

        public NavigationService(string frameName)
        {
            this.frameName = frameName;
        }

        /// <summary>
        /// Registers a page: a relative pack URI such as "../OPPage/X.xaml" resolves from the
        /// application root. extra is handed to the page's navigation as its ExtraData.
        /// </summary>
        public void ConfigurePage(string key, Uri pageUri, string extra = "")
        {
            pages[key] = pageUri;
            extras[key] = extra;
        }

        /// <summary>
        /// Shows the page of key. With addHistory the page left is kept, so GoBack returns to it.
        /// </summary>
        public void NavigateTo(string key, bool addHistory = false)
        {
            if (!pages.TryGetValue(key, out Uri uri))
            {
                Serilog.Log.Logger.Warning($"navigation page {key} not configured");
                return;
            }
            Frame frame = FindFrame();
            if (frame == null)
            {
                Serilog.Log.Logger.Warning($"navigation frame {frameName} not found");
                return;
            }
            if (addHistory && CurrentPageKey != null && CurrentPageKey != key)
            {
                history.Push(CurrentPageKey);
            }
            frame.Navigate(uri, extras[key]);
            CurrentPageKey = key;
        }

        /// <summary>
        /// Returns to the page left by the last NavigateTo(key, true); stays put when there is none.
        /// </summary>
        public void GoBack()
        {
            if (history.Count == 0)
            {
                return;
            }
            NavigateTo(history.Pop());
        }

        private Frame FindFrame()
        {
            foreach (Window window in Application.Current.Windows)
            {
                Frame frame = WPFUIHelper.GetChildObject<Frame>(window, frameName);
                if (frame != null)
                {
                    return frame;
                }
            }
            return null;
        }
    }
}
