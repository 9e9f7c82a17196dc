using accelerlib.OpLog.Model;
using Newtonsoft.Json;

namespace accelerlib.OpLog;

/// <summary>
/// Login or register attempt. The booleans become yes/no strings.
/// </summary>
public class LoginOurPlayEvent : VoEvent
{
    public LoginOurPlayEvent(bool is_register, string login_type, string failure_reason = "", bool is_succeed = false, bool is_auto = false, string login_status = "", string phone = "") : base()
    {
        opevent = "login";
        vo_params = SerializationHelper.GetSerialization(new
        {
            is_register = is_register ? "是" : "否",
            login_type,
            failure_reason,
            is_succeed = is_succeed ? "是" : "否",
            is_auto = is_auto ? "是" : "否",
            login_status,
            phone
        }, Formatting.None);

        local_time_ms = TimeHelper.GetLocalTimestamp().ToString();
    }
}

/// <summary>
/// The same login event under the name the account pages use.
/// </summary>
public class LoginDradeVoEvent : LoginOurPlayEvent
{
    public LoginDradeVoEvent(bool is_register, string login_type, string failure_reason = "", bool is_succeed = false, bool is_auto = false, string login_status = "", string phone = "") : base(is_register, login_type, failure_reason, is_succeed, is_auto, login_status, phone)
    {
    }
}

/// <summary>
/// The client exits.
/// </summary>
public class AppExitEvent : VoEvent
{
    public AppExitEvent() : base()
    {
        opevent = "app_exit";
        vo_params = "{}";
        local_time_ms = TimeHelper.GetLocalTimestamp().ToString();
    }
}
