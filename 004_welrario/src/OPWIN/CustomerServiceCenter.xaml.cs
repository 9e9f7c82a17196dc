/*
 * Hosts a remote chat page in an embedded Miniblink browser control and restyles it by running
 * injected scripts. When the window loads, it requests the page and then subscribes to
 * DocumentReady, which resizes the chat container. The image button closes the window.
 */
namespace welrario.OPWIN
{
    using System.Net.Http;
    using System.Windows;
    using System.Windows.Controls;
    using Miniblink;
    using welrario.UI.Windows;
    using WpfMiniBlink;
    using Clipboard = System.Windows.Clipboard;
    using SaveFileDialog = Microsoft.Win32.SaveFileDialog;
    /// <summary>
    /// 客服中心窗口
    /// </summary>
    public partial class CustomerServiceCenter : OPWindowBase
    {
        public CustomerServiceCenter()
        {
            InitializeComponent();
            Loaded += CustomerServiceCenter_Loaded;
        }

        private void CustomerServiceCenter_Loaded(object sender, RoutedEventArgs e)
        {
            webbrows.LoadUri("https://chaten.soboten.com/chat/pc/v2/index.html?sysnum=YOUR_SYSNUM&channelid=4");
 
            // This is subscribed only after LoadUri is called, so the resize scripts run when the
            // requested page's document is ready.
            webbrows.DocumentReady += Webbrows_DocumentReady;
        }
        private void Webbrows_LoadingFinish(object sender, LoadingFinishEventArg e)
        {
            // This sets an inline background color on the first element that carries all three
            // header classes.
            webbrows.RunJs(@"document.querySelector("".header.h60.js-header"").style.background=""#012029""");
        }
        private void Webbrows_DocumentReady(object sender, Miniblink.DocumentReadyEventArgs e)
        {
            // These two separate script calls set the first main box element to 462 by 626 pixels.
            webbrows.RunJs(@"document.querySelector("".mainBox.js-mainBox"").style.width=""462px""");
            webbrows.RunJs(@"document.querySelector("".mainBox.js-mainBox"").style.height=""626px""");
        }

        private void ImageButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
