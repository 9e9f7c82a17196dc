/*
 * Two custom message IDs for the app, with fixed explicit values.
 */
namespace accelerlib.Model
{
    public enum AppMsgEnum
    {
        WM_ActivateWIN = 33009,

        WM_CloseAPP = 33011,
    }
}
