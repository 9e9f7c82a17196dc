/*
 * Submits a real-name check by POST with CheckToken set. It sends the name and id given to the
 * constructor and has no ProcessData of its own.
 */
using Serilog;

using accelerlib.NetService.OPRespose;

namespace accelerlib.NetService
{
    public class NetRealname : OPNetBase
    {
        public string Name { get; private set; }
        public string ID { get; private set; }
        public override object GetPostBody()
        {
            return new OPRealnameBody(Name, ID);
        }
        public NetRealname(string name, string id) : base()
        {
            Name = name;
            ID = id;
            Path = "/pcapi/user/verify/realname";
            CheckToken = true;
            Method = RestSharp.Method.Post;
        }
    }
}
