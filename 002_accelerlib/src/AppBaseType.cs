/*
 * Shared enums for network kind, image file directory, port protocol and ping protocol;
 * PingProtocol's upper-case names alias its lower-case members, so tcp and TCP are one value.
 */
using System.Drawing;
using System.ServiceProcess;

namespace accelerlib
{
    public enum NetType
    {
        WLAN = 0,
        LAN = 1,
        NoNetwork = 2
    }

    //IFD是图像文件目录 (Image File Directory)
    public enum IFD
    {
        IFD0 = 0x00,        //IFD0 - 影像(TIFF/EP标准)
        EXIF = 0x01,        //SubIFD - Exif子IFD
        GPS = 0x02
    }

    public enum PortType
    {
        None = 0,

        Tcp,

        Udp
    }
    public enum PingProtocol
    {
        tcp,
        icmp,

        ICMP = icmp,

        TCP = tcp
    }
}
