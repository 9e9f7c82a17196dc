/*
 * Main window code-behind: on Loaded it registers itself under the key "updater", which is the key
 * CloseUpdate passes to WinClose. It then starts MainViewModel.Updater on a background thread,
 * since that method blocks on waits. A label click opens a web page through the shell.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using updater.UI.Windows;
using accelerlib;
using update.ViewModel;
using System.Threading;

namespace update
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : WindowBaseEx
    {
        public MainWindow()
        {
            this.InitializeComponent();
            this.Loaded += MainWindow_Loaded;
        }
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            WindowManagementHelper.AddWin(this, "updater");

            new Thread(() =>
            {
                ViewModelLocator.Main.Updater();
            })
            { IsBackground = true }.Start();
        }

        private void Label_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://www.vendor.example") { UseShellExecute = true });
        }
    }
}
