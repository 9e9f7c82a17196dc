using System;
using System.Runtime.InteropServices;

namespace accelerlib
{
    /// <summary>
    /// The Win32 calls the library, the client and the updater make.
    /// </summary>
    public static class WinApiHelper
    {
        public enum MSG
        {
            WM_CLOSEAPP = Model.AppMsgEnum.WM_CloseAPP,
        }

        [DllImport("gdi32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool DeleteObject(IntPtr hObject);

        [DllImport("kernel32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetProcessWorkingSetSize(IntPtr process, int minimumWorkingSetSize, int maximumWorkingSetSize);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool IsWindow(IntPtr hWnd);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// The error code of the last call above that sets it (SendMessage).
        /// </summary>
        public static int GetLastError()
        {
            return Marshal.GetLastPInvokeError();
        }
    }
}
