using System.Windows;
using welrario.MVVM;

namespace welrario.OPWIN
{
    /// <summary>
    /// Start-up window shown while App.OnStartup runs the update check.
    /// </summary>
    public partial class SplashScreenWin
    {
        public SplashScreenWin()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Called from the update-check thread. true: the view models are set up and the main window
        /// shown before the splash closes; false (an update was started): only the splash closes, the
        /// app ends with its last window and App_Exit logs the update exit.
        /// </summary>
        public void CloseSplashScreenWin(bool continueStart)
        {
            Dispatcher.Invoke(() =>
            {
                if (continueStart)
                {
                    new ViewModelLocator();
                    MainWindow mainWindow = new MainWindow();
                    Application.Current.MainWindow = mainWindow;
                    mainWindow.Show();
                }
                Close();
            });
        }
    }
}
