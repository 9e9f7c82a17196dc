/*
 * Checks for an application update. It posts the version name, channel, branch and sub-channel
 * held in the NetUpdateBase properties. When the reply has code 1 and carries data, it stores the
 * parsed OPUpdateInfo in the inherited Info.
 */
using accelerlib.NetService.Model;
using accelerlib.OPRespose.Model;
using RestSharp;
using Serilog;

namespace accelerlib.NetService
{
    public class JFNetUpdate : NetUpdateBase
    {
        protected override void ProcessData(OPNetResposeBase res)
        {
            if (res.Data != null && res.Code == 1)
            {
                Info = SerializationHelper.ScriptDeserialize<OPUpdateInfo>(res.Data.ToString());
                // The full update details, including the URL and MD5, are logged only when
                // AppHelper.IsSuperMode is set.
                if (AppHelper.IsSuperMode)
                    Log.Information($"update ver->{Info.VerName} url->{Info.Url} content->{Info.Content} md5->{Info.MD5}");
            }
        }

        public override object GetPostBody()
        {
            return new
            {
                VerName = VerName,
                Channel = Channel,
                Branch = Branch,
                Subchid = Subchid
            };
        }

        /// <summary>
        /// The arguments are, in order, version name, channel, branch and sub-channel. Each goes
        /// into the inherited property of the same name.
        /// </summary>
        public JFNetUpdate(string vn, string chanel_name, string branch, string subchid) : base()
        {
            VerName = vn;
            Channel = chanel_name;
            Branch = branch;
            Subchid = subchid;
            Method = Method.Post;
            Path = "/jifengpc/self/update";
            CheckToken = true;
        }
    }
}
