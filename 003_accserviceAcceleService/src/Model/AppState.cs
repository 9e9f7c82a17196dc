namespace accservice.AcceleService.Model
{
    /// <summary>
    /// Lifecycle states. SSController sets Starting, Started and Stopped, and starts from Waiting.
    /// </summary>
    public enum AppState
    {
        /// <summary>
        /// 初始
        /// </summary>
        Waiting = 0x0000,
        /// <summary>
        /// 等待启动
        /// </summary>
        Starting = 0x0001,
        /// <summary>
        /// 启动成功
        /// </summary>
        Started = 0x0002,
        /// <summary>
        /// 等待关闭
        /// </summary>
        Stopping = 0x0003,
        /// <summary>
        /// 关闭成功
        /// </summary>
        Stopped = 0x0004,
        /// <summary>
        /// 退出APP
        /// </summary>
        Terminating = 0x0005
    }
}
