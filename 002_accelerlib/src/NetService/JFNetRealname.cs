/*
 * Submits a real-name check. The name, the ID and the optional Rid and Aid are serialized to
 * compact JSON and then encrypted with the inherited AesKey. The body is therefore an encrypted
 * string, not an object. Response parsing is not overridden.
 */
using Newtonsoft.Json;
using RestSharp;
using Serilog;

namespace accelerlib.NetService
{
    public class JFNetRealname : OPNetBase
    {
        public string Name { get; private set; }
        public string ID { get; private set; }
        public string Rid { get; private set; }
        public string Aid { get; private set; }

        public override object GetPostBody()
        {
            var req = new
            {
                Name = Name,
                ID = ID,
                Aid = Aid,
                Rid = Rid
            };
            // The JSON text built here is the input to the encryption.
            var serReq = SerializationHelper.GetSerialization(req, Formatting.None, null);
            return EncryptHelper.AesEncrypt(serReq, AesKey);
        }

        public JFNetRealname(string name, string id, string rid = "", string aid = "") : base()
        {
            Name = name;
            ID = id;
            Aid = aid;
            Rid = rid;
            Path = "/jifeng/user/verify";
            CheckToken = true;
            Method = Method.Post;
        }
    }
}
