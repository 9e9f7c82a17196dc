/*
 * Login state of the user; UnLogin is 0, the default.
 */
namespace welrario.Model.Enum
{
    public enum LoginStatus
    {
        UnLogin = 0,
        Logging,
        Login,
    }
}
