namespace welrario.UI.Windows.win32
{
    /// <summary>
    /// PROCESS_DPI_AWARENESS of shcore.dll.
    /// </summary>
    public enum ProcessDpiAwareness
    {
        DpiUnaware = 0,
        SystemDpiAware = 1,
        PerMonitorDpiAware = 2,
    }
}
