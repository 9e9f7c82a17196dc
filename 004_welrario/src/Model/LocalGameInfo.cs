/*
 * Per-game local settings keyed by ID: the install path, whether to prefer the history node, and
 * whether site acceleration is closed.
 */
namespace welrario.Model
{
    public class LocalGameInfo
    {
        public string ID { get; set; }

        public string Path { get; set; }

        /// <summary>
        /// 选择历史节点
        /// </summary>
        public bool PriorityHistoryNode { get; set; }

        /// <summary>
        /// 关闭大站加速
        /// </summary>
        public bool CloseSiteAcc { get; set; }

    }
}
