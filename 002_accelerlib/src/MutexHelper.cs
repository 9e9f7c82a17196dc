/*
 * Uses named system mutexes as busy flags keyed by a string; the mutex is never waited on, so only
 * whether the name exists matters. SingletonPattern reports whether the name is already taken and
 * keeps a handle to it in a static pool, which keeps the name alive; UnloadSingletonPattern closes
 * that handle. SingletonPatternThread joins the two to run an action on a background thread only
 * while its key is free, releasing the key afterwards. The pool is shared static state, touched
 * only inside the two Synchronized methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace accelerlib
{
    /// <summary>
    /// 互斥锁
    /// </summary>
    internal class MutexSource : IDisposable
    {
        /// <summary>
        /// While this handle stays open the named mutex exists system-wide, which is what other
        /// callers detect.
        /// </summary>
        public Mutex NMutex { get; set; }
        public string MutexKey { get; }

        /// <summary>
        /// Opens or creates the named mutex; createdNew reports whether this call created it.
        /// </summary>
        public MutexSource(bool initiallyOwned, string name, out bool createdNew)
        {
            MutexKey = name;
            NMutex = new Mutex(initiallyOwned, name, out createdNew);
        }

        /// <summary>
        /// Closing the handle lets the system remove the name once no process holds a handle to it.
        /// </summary>
        public void Dispose()
        {
            NMutex?.Close();
        }
    }

    public class MutexHelper
    {
        /// <summary>
        /// Open handles, one per key claimed by this process; the Synchronized methods lock on the
        /// MutexHelper type while changing it.
        /// </summary>
        static readonly List<MutexSource> MutexPool = new();

        /// <summary>
        /// 单实例模式
        /// </summary>
        /// <returns></returns>
        public static bool SingletonPattern()
        {
            // The key is the entry assembly's full name, which includes its version, so builds
            // with different versions use different keys.
            return SingletonPattern(Assembly.GetEntryAssembly().FullName);
        }

        /// <summary>
        /// 单实例模式
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static bool SingletonPattern(string key)
        {
            try
            {
                // Returns true when a mutex with this name already exists, in this or another
                // process, and false when this call created it. The probe handle is closed at
                // once, so it does not keep the name alive after UnloadSingletonPattern.
                using Mutex mutex = Mutex.OpenExisting(key);
                // The first sighting from this process pools its own handle too, keeping the name
                // alive until UnloadSingletonPattern. Example: calling twice with "A" gives false,
                // then true; after UnloadSingletonPattern("A") the next call gives false again,
                // provided no other process holds "A".
                if (!MutexPool.Exists(x => x.MutexKey == key))
                {
                    MutexPool.Add(new MutexSource(false, key, out _));
                    return true;
                }
                return true;
            }
            catch
            {
                // OpenExisting throws when no mutex has this name, so the mutex is created and
                // pooled; createdNew is false only if another process created the name in the
                // meantime.
                MutexSource mutexsource = new(false, key, out bool createdNew);
                MutexPool.Add(mutexsource);
                return !createdNew;
            }
        }

        /// <summary>
        /// 卸载单实例
        /// </summary>
        /// <param name="key"></param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void UnloadSingletonPattern(string key)
        {
            Mutex mutex;
            try
            {
                mutex = Mutex.OpenExisting(key);
            }
            catch
            {
                return;
            }
            // Disposes and removes this process's pooled handle, then closes the probe handle; a
            // key with no existing mutex has already returned above.
            MutexSource mutexSource = MutexPool.FirstOrDefault(x => mutex != null && x.MutexKey == key);
            mutexSource?.Dispose();
            MutexPool.Remove(mutexSource);
            mutex.Close();
        }

        /// <summary>
        /// 通过单实例模式启动线程
        /// </summary>
        /// <param name="action"></param>
        /// <returns></returns>
        public static bool SingletonPatternThread(Action action, string key, int threadsleep = 0)
        {
            // Returns true without running action when key is already taken, or on any exception
            // while starting. Otherwise it claims key, runs action on a background thread, which
            // does not keep the process alive, releases key after action and threadsleep
            // milliseconds, and returns false.
            try
            {
                if (SingletonPattern(key))
                    return true;
                Thread thread = new(() =>
                {
                    action.Invoke();
                    Thread.Sleep(threadsleep);
                    UnloadSingletonPattern(key);
                })
                {
                    IsBackground = true
                };
                thread.Start();
                return false;
            }
            catch (Exception)
            {
                return true;
            }
        }

        /// <summary>
        /// 回调通过单实例模式启动线程，未启动回调
        /// </summary>
        /// <param name="action"></param>
        /// <param name="key"></param>
        /// <param name="callback"></param>
        /// <returns></returns>
        public static bool SingletonPatternThread(Action action, string key, int threadsleep, AsyncCallback callback)
        {
            // callback is invoked with null on the calling thread right after the thread starts,
            // not when action finishes.
            if (SingletonPatternThread(action, key, threadsleep))
                return true;
            else
            {
                callback.Invoke(null);
                return false;
            }
        }
    }
}
