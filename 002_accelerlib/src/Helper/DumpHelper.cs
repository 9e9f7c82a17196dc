/*
 * Writes a minidump of the running process through the native MiniDumpWriteDump call, opening the
 * target file itself and passing its handle. Failures are logged and reported as false rather than
 * thrown.
 */
using Serilog;
using System;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace accelerlib
{
    public static class DumpHelper
    {
        /// <summary>
        /// These dump-type flags are ORed together at the call: 0x1 adds data segments and 0x4 adds
        /// handle data to the default stack-only dump.
        /// </summary>
        const uint MiniDumpWithDataSegs = 0x1;
        const uint MiniDumpWithHandleData = 0x4;

        [DllImport("dbghelp.dll", SetLastError = true)]
        static extern bool MiniDumpWriteDump(IntPtr hProcess, uint processId, SafeFileHandle hFile, uint dumpType, IntPtr exceptionParam, IntPtr userStreamParam, IntPtr callbackParam);

        /// <summary>
        /// Writes a minidump of this process (stacks, data segments, handles) to file; false when
        /// it cannot (not Windows, or dbghelp fails).
        /// </summary>
        public static bool WriteDump(string file)
        {
            if (!OperatingSystem.IsWindows())
                return false;
            try
            {
                using FileStream stream = new(file, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
                using Process process = Process.GetCurrentProcess();
                // SetLastError on the import lets Marshal.GetLastPInvokeError read the native
                // error code logged below when this returns false.
                bool ok = MiniDumpWriteDump(process.Handle, (uint)process.Id, stream.SafeFileHandle, MiniDumpWithDataSegs | MiniDumpWithHandleData, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
                if (!ok)
                    Log.Error("write dump failed->" + Marshal.GetLastPInvokeError());
                return ok;
            }
            catch (Exception e)
            {
                Log.Error(e, "write dump failed");
                return false;
            }
        }
    }
}
