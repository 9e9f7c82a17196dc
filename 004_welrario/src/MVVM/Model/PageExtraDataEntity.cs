using accelerlib.OpLog.Model;

namespace welrario.MVVM.Model
{
    /// <summary>
    /// 页面额外的数据
    /// </summary>
    public class PageExtraDataEntity
    {
        /// <summary>
        /// 页面当前状态
        /// </summary>
        public BIPageEnterWay CurrentPageStatus { get; set; }
    }
}
