using accelerlib.NetService.Model;

namespace welrario.Model
{
    /// <summary>
    /// AccMode takes 0 or 1 as noted. IsRecommend is only meaningful when AccMode is 1.
    /// </summary>
    public class LocalGameNode
    {
        public GameNodeInfo GameNodeInfo { get; set; }
        /// <summary>
        /// TCPping
        /// </summary>
        public int Delay { get; set; }
        /// <summary>
        /// 0.畅玩模式 1.智能模式
        /// </summary>
        public int AccMode { get; set; }
        /// <summary>
        /// 是不是最后一次连接的节点
        /// </summary>
        public bool IsLastNode { get; set; }
        /// <summary>
        /// (是智能模式)是不是推荐节点
        /// </summary>
        public bool IsRecommend { get; set; }
    }
}
