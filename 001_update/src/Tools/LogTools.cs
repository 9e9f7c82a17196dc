/*
 * Severity levels for logging, plus a plain struct that bundles the values describing one log
 * entry or target and has no behavior of its own.
 */
namespace update.Tools
{
    /// <summary>
    /// Values rise with severity from 1 to 5, so levels can be compared numerically, and each
    /// Description attribute holds an English name.
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// 调试
        /// </summary>
        [System.ComponentModel.Description("Debug")]
        Debug = 1,
        /// <summary>
        /// 信息
        /// </summary>
        [System.ComponentModel.Description("Info")]
        Info = 2,
        /// <summary>
        /// 警告
        /// </summary>
        [System.ComponentModel.Description("Warn")]
        Warn = 3,
        /// <summary>
        /// 错误
        /// </summary>
        [System.ComponentModel.Description("Error")]
        Error = 4,
        /// <summary>
        /// 严重错误
        /// </summary>
        [System.ComponentModel.Description("Fatal")]
        Fatal = 5
    }
    public struct LogStatus
    {
        public string meg;
        public string path;
        public LogLevel level;
        public long maxLength;
        public bool isExtension;
        public string extension;
        /// <summary>
        /// 是否创建时间戳文件
        /// </summary>
        public bool istimestamp;
    }
}
