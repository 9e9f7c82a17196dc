/*
 * Runs an async action on each item in turn, awaiting one before starting the next, so the calls
 * never overlap.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace accelerlib.Extension
{
    public static class TaskExtension
    {
        public static async Task ForEachAsync<T>(this List<T> list, Func<T, Task> func)
        {
            foreach (var value in list)
            {
                await func(value);
            }
        }

        /// <summary>
        /// Items are read, not dequeued; the enumeration sees a snapshot of the queue.
        /// </summary>
        public static async Task ForEachAsync<T>(this ConcurrentQueue<T> list, Func<T, Task> func) 
        {
            foreach (var value in list)
            {
                await func(value);
            }
        }
    }
}
