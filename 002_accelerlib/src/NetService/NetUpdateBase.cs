using accelerlib.NetService.Model;

namespace accelerlib.NetService
{
    /// <summary>
    /// Base of the update checks: the version, channel, branch and sub-channel asked about, and the
    /// update found (null when there is none).
    /// </summary>
    public class NetUpdateBase : OPNetBase
    {
        protected string VerName { get; set; }
        protected string Channel { get; set; }
        protected string Branch { get; set; }
        protected string Subchid { get; set; }
        public OPUpdateInfo Info { get; protected set; }
    }
}
