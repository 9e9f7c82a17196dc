/*
 * Kills all processes with a given name in repeated rounds and reports whether any are still
 * running afterwards.
 */
using Serilog;
using System;
using System.Diagnostics;
using System.Threading;

namespace accelerlib.Utils
{
    public class ProcessUtil
    {
        public static ProcessUtil Current { get; } = new ProcessUtil();

        /// <summary>
        /// Kills every process with this name (no extension), up to rounds times one second apart;
        /// true once none is left.
        /// </summary>
        public bool KillProcess(string name, int rounds)
        {
            // Math.Max makes at least one round run when rounds is zero or negative.
            for (int i = 0; i < Math.Max(rounds, 1); i++)
            {
                Process[] processes = Process.GetProcessesByName(name);
                if (processes.Length == 0)
                    return true;
                foreach (Process process in processes)
                {
                    try
                    {
                        process.Kill();
                    }
                    catch (Exception e)
                    {
                        Log.Warning($"kill {name} ({process.Id}) failed->" + e.Message);
                    }
                    finally
                    {
                        // Every Process object is disposed, even when Kill throws.
                        process.Dispose();
                    }
                }
                // The pause gives killed processes time to exit before the next round checks
                // again.
                Thread.Sleep(1000);
            }
            // A final check after the last round, so a process that exits late still counts as
            // gone.
            return Process.GetProcessesByName(name).Length == 0;
        }
    }
}
