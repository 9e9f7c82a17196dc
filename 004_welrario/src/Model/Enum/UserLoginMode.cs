namespace welrario.Model.Enum
{
    /// <summary>
    /// Password or SMS-code login.
    /// </summary>
    public enum UserLoginMode
    {
        PWD = 0,
        SMS,
    }
}
