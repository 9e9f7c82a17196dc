using System;
using System.Windows.Threading;

namespace accelerlib
{
    /// <summary>
    /// Keeps the UI thread's Dispatcher so code on other threads can hand work to it.
    /// </summary>
    public static class DispatcherHelper
    {
        public static Dispatcher UIDispatcher { get; private set; }

        /// <summary>
        /// Call once on the UI thread at start-up.
        /// </summary>
        public static void Initialize()
        {
            if (UIDispatcher != null && UIDispatcher.Thread.IsAlive)
                return;
            UIDispatcher = Dispatcher.CurrentDispatcher;
        }

        /// <summary>
        /// Runs the action at once when already on the UI thread (or before Initialize), else
        /// queues it there without waiting.
        /// </summary>
        public static void CheckBeginInvokeOnUI(Action action)
        {
            if (action == null)
                return;
            if (UIDispatcher == null || UIDispatcher.CheckAccess())
                action();
            else
                UIDispatcher.BeginInvoke(action);
        }
    }
}
