/*
 * Registers this machine with the device-init endpoint and reads back an OPDeviceInfo. GetPostBody
 * gathers OS, app version, channel, product and machine identifiers into compact JSON. It then
 * sends that JSON Base64-encoded, as a string body rather than an object. On reply code 1,
 * ProcessData stores the parsed info in the inherited DeviceInfo and logs any parse error.
 */
using accelerlib.NetService.Model;
using accelerlib.OPRespose.Model;
using Serilog;
using System;

namespace accelerlib.NetService
{
    public class JFNetGetDeviceID : GetDeviceIDBase
    {
        protected override void ProcessData(OPNetResposeBase res)
        {
            try
            {
                if (res.Data != null && res.Code == 1)
                {
                    DeviceInfo = SerializationHelper.ScriptDeserialize<OPDeviceInfo>(res.Data.ToString());
                }
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        public override object GetPostBody()
        {
            string sJson = SerializationHelper.GetSerialization(new
            {
                UserOsInfo = "Windows", //运行系统
                SystemInfo = OSHelper.GetOSVersionAndCaption(), //系统信息
                Version = AppHelper.GetVersionNumber(),
                VersionName = AppHelper.GetVersion(),
                Channel = AppHelper.GetChannelNumber(AppHelper.DefaultChannel),
                Subchid = AppHelper.GetSecondChannelNumber(),
                Prjid = OPNetGlobalSetting.ProductId,
                Deviceid = OSHelper.GetProtogeneticMac(),
                MachineCode = OSHelper.GetMachineGuid()//机器唯一标识
            }, Newtonsoft.Json.Formatting.None, null);
            // Base64 of the UTF-8 bytes; for example, the JSON {} becomes "e30=".
            string strBase64 = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(sJson));
            // Logs both the plain JSON and its encoded form at debug level.
            Log.Debug("get devcie id json->" + sJson + " base64Str->" + strBase64);
            return strBase64;
        }


        public JFNetGetDeviceID() : base()
        {
            Method = RestSharp.Method.Post;
            NeedDeviceID = false;
            Path = "/gw/user/device/init";
        }
    }
}
