/*
 * Result codes for redeeming an exchange code, each with a Description text. Alias names reuse
 * earlier values and repeat their texts, so a code reads the same under either name. Declaration
 * order does not follow the values.
 */
using System;
using System.ComponentModel;

namespace accelerlib.NetService.Enum
{
    public enum ExchangeCodeType
    {
        [Description("兑换码有误")]
        CodeERR = 2,

        [Description("参数错误")]
        PERR = 3,

        [Description("重复使用")]
        REUSEERR = 4,

        [Description("自己使用自己兑换码")]
        USEYOURSELF = 5,

        [Description("服务器错误")]
        REGED = 7,

        [Description("成功")]
        SUCCESS = 1,

        [Description("兑换码有误")]
        INVAILD = CodeERR,

        [Description("参数错误")]
        PARAMNULL = PERR,

        [Description("重复使用")]
        HASGAIN = REUSEERR,

        [Description("自己使用自己兑换码")]
        ASSIGN = USEYOURSELF,

        [Description("兑换码长度不足")]
        TOSHORT = 6
    }
}
