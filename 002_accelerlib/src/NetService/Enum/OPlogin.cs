/*
 * Login-method and SMS-purpose codes. The extra names are aliases of existing values, and
 * OPSMSTYPE has no member with value 4.
 */
using System;

namespace accelerlib.NetService.Enum
{
    public enum OPLOGINTYPE
    {
        PWD = 0,
        SMS = 1,

        NORMAL = PWD,

        PASSSWORD = PWD,

        SINGLE = SMS
    }

    /// <summary>
    /// 短信消息类型 1登录/注册 2修改密码/忘记 3手机绑定/修改
    /// </summary>
    public enum OPSMSTYPE
    {
        SIGNIN = 1,

        PWR = 2,

        PHONEBIND = 3,

        PHONECBIND=5,

        SMSSIGNI=6,

        register = SIGNIN,

        Register = SIGNIN,

        LOGIN_USED = SIGNIN,

        REGISTER_USED = SMSSIGNI
    }
}
