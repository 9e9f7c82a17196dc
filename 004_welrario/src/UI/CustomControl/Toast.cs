/*
 * Each call builds a new toast in code: a dark rounded Border holding wrapped white text, inside
 * an open Popup centred on the owner window. A DispatcherTimer on the same dispatcher waits out
 * the interval, then starts a 300 ms fade of the border's opacity, and the fade's completion
 * closes the popup. The owner's Closed handler is removed only at that completion, so it is held
 * no longer than the toast.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace welrario.UI.CustomControl
{
    /// <summary>
    /// A short message over a window: a popup centred on parentWin (the main window when null),
    /// which takes no focus and fades out after time milliseconds. Callable from any thread.
    /// </summary>
    public static class Toast
    {
        public static void Show(string msg, Window parentWin = null, int time = 1500)
        {
            Dispatcher dispatcher = parentWin?.Dispatcher ?? Application.Current?.Dispatcher;
            if (dispatcher == null)
            {
                return;
            }
            if (!dispatcher.CheckAccess())
            {
                // Off the UI thread the call is re-posted asynchronously with the same arguments,
                // so the caller never waits for the toast.
                dispatcher.BeginInvoke(new Action(() => Show(msg, parentWin, time)));
                return;
            }
            Window owner = parentWin ?? Application.Current.MainWindow;
            // A null or empty message, or no window to show over, shows nothing.
            if (owner == null || string.IsNullOrEmpty(msg))
            {
                return;
            }
            // The text wraps at the owner's width less 40 but never below 100: an owner 300 wide
            // gives 260, and one not yet laid out (width 0) gives 100.
            Border border = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(0xCC, 0x00, 0x00, 0x00)),
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(16, 8, 16, 8),
                Child = new System.Windows.Controls.TextBlock
                {
                    Text = msg,
                    Foreground = Brushes.White,
                    TextWrapping = TextWrapping.Wrap,
                    MaxWidth = Math.Max(owner.ActualWidth - 40, 100),
                },
            };
            Popup popup = new Popup
            {
                Child = border,
                PlacementTarget = owner,
                Placement = PlacementMode.Center,
                AllowsTransparency = true,
                Focusable = false,
                StaysOpen = true,
                IsOpen = true,
            };
            // Closing the window takes the toast with it.
            EventHandler ownerClosed = null;
            ownerClosed = (s, e) => popup.IsOpen = false;
            owner.Closed += ownerClosed;
            // A time of zero or below falls back to 1500 ms.
            DispatcherTimer timer = new DispatcherTimer(DispatcherPriority.Normal, dispatcher)
            {
                Interval = TimeSpan.FromMilliseconds(time > 0 ? time : 1500),
            };
            timer.Tick += (s, e) =>
            {
                // Stopped first so the tick, and with it the fade, runs only once.
                timer.Stop();
                DoubleAnimation fade = new DoubleAnimation(1, 0, TimeSpan.FromMilliseconds(300));
                fade.Completed += (s2, e2) =>
                {
                    popup.IsOpen = false;
                    owner.Closed -= ownerClosed;
                };
                border.BeginAnimation(UIElement.OpacityProperty, fade);
            };
            timer.Start();
        }
    }
}
