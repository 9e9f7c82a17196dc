/*
 * Adds a SafeInvoke extension that raises a generic EventHandler only when it has subscribers, so
 * a null event is skipped.
 */
using System;

namespace accelerlib.Extension
{
    public static class EventExtension
    {
        public static void SafeInvoke<T>(this EventHandler<T> @event, object sender, T eventArgs)
                   where T : EventArgs
        {
            if (@event != null)
            {
                @event(sender, eventArgs);
            }
        }
    }
}
