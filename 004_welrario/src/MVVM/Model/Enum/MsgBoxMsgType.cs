using System.ComponentModel;

namespace welrario.MVVM.Model.Enum
{
    /// <summary>
    /// Kinds of "don't ask again" message box; the description is the settings key that stores the
    /// user's choice.
    /// </summary>
    public enum MsgBoxMsgType
    {
        [Description("none")]
        none = 0,
        [Description("system_proxy")]
        system_proxy,
    }
}
