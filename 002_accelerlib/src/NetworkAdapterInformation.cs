/*
 * Plain data holder for one network adapter's identity, such as device, product, service name and
 * hardware addresses, plus its IPv4 address, subnet, gateway and TCP/IP state. The fields are
 * public and carry no behaviour of their own.
 */
using System;
using System.Net.NetworkInformation;

namespace accelerlib
{
    /// <summary>
    /// 网络接口信息
    /// https://learn.microsoft.com/zh-cn/windows/win32/cimwin32prov/win32-networkadapterconfiguration
    /// https://learn.microsoft.com/zh-cn/windows/win32/cimwin32prov/win32-networkadapter
    /// </summary>
    public class NetworkAdapterInformation
    {
        public string PNPDeviceID;                    // 插槽ID
        public UInt32 Index;
        public string ProductName;                    // 产品名称
        public string ServiceName;                    // 服务名称
        public string MACAddress;                     // 网卡物理地址
        public string PermanentAddress;               // 网卡物理ID

        public string IPv4Address;                 // 实际IPv4地址
        public string IPv4Subnet;                  // 实际IPv4地址子网掩码
        public string IPv4Gateway;                 // 实际IPv4网关
        public bool IPEnabled;                    // 网卡支持TCP/IP状态

        /// <summary>
        /// Leaves every field at its default: null strings, zero Index and IPEnabled false.
        /// </summary>
        public NetworkAdapterInformation()
        {

        }
    }
}
