/*
 * Registers this device with the back end to get a device id. GetPostBody serializes the OS name
 * and version, app version number and string, channel numbers, product id, MAC and machine GUID
 * into JSON. It then sends that JSON as Base64 text. GetFullPath builds the URL from FixedHost, so
 * the constructor sets no Path. ProcessData stores a reply with code 1 and data in the inherited
 * DeviceInfo.
 */
using System;
using System.Reflection;
using Serilog;

using accelerlib.NetService.Model;
using accelerlib.NetService.OPRespose;
using accelerlib.NetService.Enum;
using System.Text;
using System.Runtime.Versioning;

namespace accelerlib.NetService
{
    public class NetGetDeviceID : GetDeviceIDBase
    {
        protected override void ProcessData(accelerlib.OPRespose.Model.OPNetResposeBase res)
        {
            try
            {
                if (res.Data != null && res.Code == 1)
                {
                    DeviceInfo = SerializationHelper.ScriptDeserialize<Model.OPDeviceInfo>(res.Data.ToString());
                }
            }
            catch (Exception e)
            {
                Serilog.Log.Logger.Error(e, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }
        public override object GetPostBody()
        {
            var body = SerializationHelper.GetSerialization(new OPGetDeviceIDBaseBody("Windows", OSHelper.GetOSVersionAndCaption(), AppHelper.GetVersionNumber(), AppHelper.GetVersion(), AppHelper.GetChannelNumber(op_channel: AppHelper.DefaultChannel), AppHelper.GetSecondChannelNumber(), OPNetGlobalSetting.ProductId, OSHelper.GetProtogeneticMac(), OSHelper.GetMachineGuid()));
            // The body goes out as a Base64 string of the UTF-8 JSON, e.g. {"a":1} becomes
            // eyJhIjoxfQ==.
            var base64_body = Convert.ToBase64String(Encoding.UTF8.GetBytes(body));
            Log.Debug("get devcie id json->" + body +" base64Str->"+base64_body);
            return base64_body;
        }
        /// <summary>
        /// Uses the fixed back-end address FixedHost and ignores any host given to it.
        /// </summary>
        public override string GetFullPath(string host = "")
        {
            // TrimEnd stops a double slash when FixedHost ends with '/'.
            return FixedHost.TrimEnd('/') + "/gw/user/device/init";
        }
        public NetGetDeviceID() : base()
        {
            Method = RestSharp.Method.Post;
            NeedDeviceID = false;
        }

    }
}
