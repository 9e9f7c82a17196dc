/*
 * Holds the OPDeviceInfo that a derived device-ID request sets and that callers can only read.
 */
using accelerlib.NetService.Model;
using accelerlib.OPRespose.Model;
using Serilog;
using System.Text.Json;

namespace accelerlib.NetService
{
    public class GetDeviceIDBase : OPNetBase
    {
        public OPDeviceInfo DeviceInfo { get; protected set; }
    }
}
