/*
 * Operation result codes with Description texts; values 1 to 5 run in sequence, while REGED stands
 * apart at 100001.
 */
using System;
using System.ComponentModel;

namespace accelerlib.NetService.Enum
{
    public enum OPCodeType
    {
        [Description("成功")]
        SC = 1,

        [Description("服务器错误")]
        ERR = 2,

        [Description("参数错误")]
        PERR = 3,

        [Description("未知错误")]
        UNERR = 4,

        [Description("微信未绑定")]
        WeChatBinding = 5,

        [Description("已经注册,请直接登录")]
        REGED=100001
    }
}
