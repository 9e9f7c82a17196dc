// Stand-in for the Miniblink browser control (WpfMiniBlink.MiniblinkBrowser and its Miniblink event
// args): a ContentControl hosting WPF's WebBrowser, with only the members the client uses.
using System;
using System.Windows.Controls;
using System.Windows.Navigation;
using Miniblink;

namespace WpfMiniBlink
{
    /// <summary>
    /// Loads a page, runs script in it and reads its address, title and HTML. DocumentReady and then
    /// LoadingFinish are raised once each loaded page is done. Every member is used on the UI thread.
    /// </summary>
    public class MiniblinkBrowser : ContentControl
    {
        private readonly WebBrowser browser = new WebBrowser();

        public event EventHandler<DocumentReadyEventArgs> DocumentReady;
        public event EventHandler<LoadingFinishEventArg> LoadingFinish;

        public MiniblinkBrowser()
        {
            Content = browser;
            browser.LoadCompleted += Browser_LoadCompleted;
        }

        /// <summary>
        /// Address of the document shown (after any redirect), null before the first load.
        /// </summary>
        public string Url
        {
            get { return RunJs("document.location.href") as string ?? browser.Source?.AbsoluteUri; }
        }

        public string DocumentTitle
        {
            get { return RunJs("document.title") as string; }
        }

        /// <summary>
        /// The whole document's markup as the page has it now (scripts may have changed it since
        /// the load).
        /// </summary>
        public string HTML
        {
            get { return RunJs("document.documentElement.outerHTML") as string; }
        }

        public void LoadUri(string uri)
        {
            browser.Navigate(new Uri(uri));
        }

        /// <summary>
        /// Runs the script in the page and returns its value; null when no page is loaded or the
        /// script fails.
        /// </summary>
        public object RunJs(string script)
        {
            try
            {
                if (browser.Document == null)
                {
                    return null;
                }
                return browser.InvokeScript("eval", script);
            }
            catch
            {
                return null;
            }
        }

        private void Browser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            string url = e.Uri?.AbsoluteUri;
            DocumentReady?.Invoke(this, new DocumentReadyEventArgs(url));
            LoadingFinish?.Invoke(this, new LoadingFinishEventArg(url, true));
        }
    }
}

namespace Miniblink
{
    public class DocumentReadyEventArgs : EventArgs
    {
        public DocumentReadyEventArgs(string url)
        {
            Url = url;
        }

        public string Url { get; }
    }

    public class LoadingFinishEventArg : EventArgs
    {
        public LoadingFinishEventArg(string url, bool isSuccess)
        {
            Url = url;
            IsSuccess = isSuccess;
        }

        public string Url { get; }

        public bool IsSuccess { get; }
    }
}
