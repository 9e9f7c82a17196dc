// Stand-in for the Hardcodet.NotifyIcon.Wpf package (Hardcodet.Wpf.TaskbarNotification.TaskbarIcon):
// a WPF element over WinForms' NotifyIcon with only the members the client uses.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Hardcodet.Wpf.TaskbarNotification
{
    /// <summary>
    /// Which mouse action opens the ContextMenu.
    /// </summary>
    public enum PopupActivationMode
    {
        LeftClick,
        DoubleClick,
        RightClick,
        LeftOrRightClick,
        LeftOrDoubleClick,
        MiddleClick,
        All,
    }

    /// <summary>
    /// Tray icon. Visibility Visible shows it, anything else hides it; mouse downs on it raise
    /// TrayLeftMouseDown / TrayRightMouseDown on the UI thread, and the MenuActivation action opens
    /// ContextMenu at the mouse pointer.
    /// </summary>
    public class TaskbarIcon : FrameworkElement, IDisposable
    {
        public static readonly RoutedEvent TrayLeftMouseDownEvent = EventManager.RegisterRoutedEvent(
            nameof(TrayLeftMouseDown), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TaskbarIcon));
        public static readonly RoutedEvent TrayRightMouseDownEvent = EventManager.RegisterRoutedEvent(
            nameof(TrayRightMouseDown), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TaskbarIcon));

        private readonly System.Windows.Forms.NotifyIcon notifyIcon = new System.Windows.Forms.NotifyIcon();
        private string toolTipText;

        public event RoutedEventHandler TrayLeftMouseDown
        {
            add { AddHandler(TrayLeftMouseDownEvent, value); }
            remove { RemoveHandler(TrayLeftMouseDownEvent, value); }
        }

        public event RoutedEventHandler TrayRightMouseDown
        {
            add { AddHandler(TrayRightMouseDownEvent, value); }
            remove { RemoveHandler(TrayRightMouseDownEvent, value); }
        }

        /// <summary>
        /// A plain property here, not a dependency property as in Hardcodet's TaskbarIcon, so it
        /// cannot be the target of a binding or a style setter, though a literal value set in XAML
        /// still works.
        /// </summary>
        public PopupActivationMode MenuActivation { get; set; } = PopupActivationMode.RightClick;

        public System.Drawing.Icon Icon
        {
            get { return notifyIcon.Icon; }
            set { notifyIcon.Icon = value; }
        }

        /// <summary>
        /// NotifyIcon keeps at most 127 characters of tooltip text.
        /// </summary>
        public string ToolTipText
        {
            get { return toolTipText; }
            set
            {
                toolTipText = value;
                notifyIcon.Text = value == null || value.Length < 128 ? value : value.Substring(0, 127);
            }
        }

        static TaskbarIcon()
        {
            // Visibility defaults to Collapsed here, so the icon stays hidden until Visibility is
            // set to Visible, while Hardcodet's TaskbarIcon defaults to Visible.
            VisibilityProperty.OverrideMetadata(typeof(TaskbarIcon), new FrameworkPropertyMetadata(Visibility.Collapsed, (d, e) =>
            {
                ((TaskbarIcon)d).notifyIcon.Visible = (Visibility)e.NewValue == Visibility.Visible;
            }));
        }

        public TaskbarIcon()
        {
            notifyIcon.MouseDown += NotifyIcon_MouseDown;
            notifyIcon.MouseClick += NotifyIcon_MouseClick;
            notifyIcon.MouseDoubleClick += NotifyIcon_MouseDoubleClick;
            if (Application.Current != null)
            {
                Application.Current.Exit += (s, e) => Dispose();
            }
        }

        private void NotifyIcon_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                RaiseEvent(new RoutedEventArgs(TrayLeftMouseDownEvent, this));
            }
            else if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                RaiseEvent(new RoutedEventArgs(TrayRightMouseDownEvent, this));
            }
        }

        private void NotifyIcon_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            bool open = e.Button switch
            {
                System.Windows.Forms.MouseButtons.Left => MenuActivation is PopupActivationMode.LeftClick or PopupActivationMode.LeftOrRightClick or PopupActivationMode.LeftOrDoubleClick or PopupActivationMode.All,
                System.Windows.Forms.MouseButtons.Right => MenuActivation is PopupActivationMode.RightClick or PopupActivationMode.LeftOrRightClick or PopupActivationMode.All,
                System.Windows.Forms.MouseButtons.Middle => MenuActivation is PopupActivationMode.MiddleClick or PopupActivationMode.All,
                _ => false,
            };
            if (open)
            {
                ShowContextMenu();
            }
        }

        private void NotifyIcon_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left
                && MenuActivation is PopupActivationMode.DoubleClick or PopupActivationMode.LeftOrDoubleClick or PopupActivationMode.All)
            {
                ShowContextMenu();
            }
        }

        /// <summary>
        /// The menu takes the icon's DataContext unless it has its own, so its command bindings
        /// reach the icon's view model.
        /// </summary>
        private void ShowContextMenu()
        {
            ContextMenu menu = ContextMenu;
            if (menu == null)
            {
                return;
            }
            if (menu.ReadLocalValue(DataContextProperty) == DependencyProperty.UnsetValue)
            {
                menu.DataContext = DataContext;
            }
            menu.Placement = PlacementMode.MousePoint;
            menu.IsOpen = true;
        }

        public void Dispose()
        {
            notifyIcon.Visible = false;
            notifyIcon.Dispose();
        }
    }
}
