using System;
using System.Runtime.InteropServices;

namespace welrario.UI.Windows.win32
{
    /// <summary>
    /// DPI awareness calls: shcore.dll from Windows 8.1 (HRESULT, 0 = S_OK), user32.dll from Vista.
    /// </summary>
    internal static class NativeMethods
    {
        [DllImport("shcore.dll")]
        internal static extern int GetProcessDpiAwareness(IntPtr hprocess, out ProcessDpiAwareness value);

        [DllImport("shcore.dll")]
        internal static extern int SetProcessDpiAwareness(ProcessDpiAwareness value);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool IsProcessDPIAware();

        /// <summary>
        /// Returns the BOOL result: non-zero on success.
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern int SetProcessDPIAware();
    }
}
