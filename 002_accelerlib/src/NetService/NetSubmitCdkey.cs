
/*
 * Redeems a cdkey: the constructor stores the key and sets a POST to the cdkey submit path with
 * CheckToken set, and GetPostBody sends the key.
 */
namespace accelerlib.NetService
{
    public class NetSubmitCdkey : OPNetBase
    {
        protected string CdKey { get; private set; }
        public override object GetPostBody()
        {
            return new OPSubmitCdkeyBody(CdKey);
        }
        public NetSubmitCdkey(string cdkey) : base()
        {
            CdKey = cdkey;
            Method = RestSharp.Method.Post;
            Path = "/pcapi/cdkey/set/submit";
            CheckToken = true;
        }
    }
}
