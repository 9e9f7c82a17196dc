namespace welrario.Model.Enum
{
    /// <summary>
    /// State of the game acceleration. 0 is STOPPED, so a fresh view model does not read as running.
    /// </summary>
    public enum AccStatus
    {
        STOPPED = 0,
        STARTING,
        RUNNING,
        STOPPING,
    }
}
