using accelerlib;
using System;
using accservice.Model.Enum;

namespace welrario.Model
{
    /// <summary>
    /// ModeName is not stored. It is read from the Description of Type on each access, so it
    /// follows the enum.
    /// </summary>
    public class AccModeEntity
    {
        /// <summary>
        /// 模式类型
        /// </summary>
        public AccModeType Type { get; set; }
        /// <summary>
        /// 推荐等级
        /// </summary>
        public int PriorityLevel { get; set; }
        /// <summary>
        /// 加速模式名称
        /// </summary>
        public string ModeName { get { return EnumHelper.GetDescription(Type); } }
    }
}
