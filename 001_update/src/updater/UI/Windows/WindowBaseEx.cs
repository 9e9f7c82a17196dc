/*
 * Base window that can be dragged from anywhere while the left button is held, and that passes
 * itself to WindowManagementHelper.RemoveWin when closing.
 */
using System.Windows;
using System.Windows.Input;

namespace updater.UI.Windows
{
    public class WindowBaseEx : Window
    {
        public WindowBaseEx()
        {
            this.MouseMove += (s, e) =>
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                    this.DragMove();
            };
            this.Closing += (s, e) => accelerlib.WindowManagementHelper.RemoveWin(this);
        }
    }
}
