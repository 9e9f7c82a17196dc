namespace welrario.MVVM.Model.Enum
{
    /// <summary>
    /// How the app is being closed. 0 is the close button (App_Exit reports it as a user close).
    /// </summary>
    public enum AppCloseType
    {
        close_button = 0,
        notify_close,
        msg_close,
    }
}
