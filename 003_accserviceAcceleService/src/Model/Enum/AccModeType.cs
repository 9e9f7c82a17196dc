using System;
using System.ComponentModel;

namespace accservice.Model.Enum
{
    /// <summary>
    /// Values start at 1, so 0 is not a defined mode.
    /// </summary>
    public enum AccModeType
    {
        /// <summary>
        /// 模式一
        /// </summary>
        [Description("模式一")]
        WFP = 1,
        /// <summary>
        /// 模式二
        /// </summary>
        [Description("模式二")]
        Tap = 2,
        /// <summary>
        /// 模式三
        /// </summary>
        [Description("模式三")]
        WEB = 3
    }
}
