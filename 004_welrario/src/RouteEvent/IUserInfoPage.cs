namespace welrario.RouteEvent
{
    /// <summary>
    /// Marks the pages shown in the user-info and login frames.
    /// </summary>
    public interface IUserInfoPage
    {
    }
}
