using accelerlib.Extension;
using accelerlib.NetService.Model;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace accservice.AcceleService.Model
{
    public class NetFilterConfig : IAccConfig
    {
        /// <summary>
        /// 打开udp53 tcp 853端口转发
        /// </summary>
        public bool BypassDns { get; set; } = true;

        public bool TcpDebug { get; set; }

        public LocalConfig GameNodeConfig { get; set; }
        public LocalConfig SiteNodeConfig { get; set; }
        /// <summary>
        /// Raw ACL text as given to the constructor. SetAclFile checks this text, not Acl, to
        /// decide whether to write any sections. Acl is null whenever this text is null or
        /// whitespace.
        /// </summary>
        private string AclStr { get; set; }
        /// <summary>
        /// Set only by the constructor, so it reflects the ACL text given at construction.
        /// </summary>
        public AclConfig Acl { get; private set; }
        public bool IsNodelay { get; set; }
        public string RemoteDns { get; set; }
        public bool OpenICMP { get; set; }
        public string ICMPAddress { get; set; }
        public string LocalRedirectorAddress { get; set; }
        public string LocalSiteRedirectorAddress { get; set; }
        public string ProxyProcess { get; set; }
        public string ProxySiteProcess { get; set; }
        public string LimitProcess { get; set; }
        public int LimitSpeed { get; set; }

        /// <summary>
        /// 打开icmp代理
        /// </summary>
        public bool ICMPProxy { get; set; }

        public int ICMPDelay { get; set; } = -1;
        public OPDnsProxyConfig DnsConfig { get; set; }
        /// <summary>
        /// Every argument is optional. The default empty acl leaves Acl null, and SetAclFile then
        /// writes only the proxy section.
        /// </summary>
        public NetFilterConfig(LocalConfig game = null, LocalConfig site = null, string acl = "")
        {
            AclStr = acl;
            GameNodeConfig = game;
            SiteNodeConfig = site;
            // AclStr must be assigned before this call, because GetAcl splits the AclStr property
            // rather than its own parameter.
            Acl = GetAcl(AclStr);
        }

        private AclConfig GetAcl(string aclstr)
        {
            if (string.IsNullOrWhiteSpace(aclstr))
            {
                return null;
            }
            else
            {
                // Splitting only on '\n' leaves a trailing '\r' on each line of CRLF text.
                // SetAclFile strips it when writing.
                var aclArr = AclStr.Split('\n').ToList();
                aclArr.RemoveAll(x => x.IsNullOrWhiteSpace());
                if (!aclArr.Any())
                {
                    return new AclConfig();
                }
                else
                {
                    var bypss = new List<string>();
                    var dl = new List<string>();
                    var si = new List<string>();
                    foreach (var item in aclArr)
                    {
                        // A line goes to dl or si only when it has exactly one ':' and that
                        // prefix, and only the text after the colon is kept. Examples: "dl:a.com"
                        // adds "a.com" to dl and "si:b.com" adds "b.com" to si. "c.com", "dl:a:b"
                        // and "xx:d.com" each go whole into the bypass list.
                        var parts = item.Split(':');
                        if (parts.Length == 2 && parts[0] == "dl")
                        {
                            dl.Add(parts[1]);
                        }
                        else if (parts.Length == 2 && parts[0] == "si")
                        {
                            si.Add(parts[1]);
                        }
                        else
                        {
                            bypss.Add(item);
                        }
                    }

                    // All three lists are created even when some stay empty, so a non-blank ACL
                    // never yields null lists.
                    return new AclConfig()
                    {
                        BypssDomain = bypss,
                        DLDomain = dl,
                        SIDomain = si
                    };
                }
            }

        }

        /// <summary>
        /// The file lines are built in memory and written once at the end. A failure while building
        /// therefore leaves any existing file untouched.
        /// </summary>
        public void SetAclFile(string acl_path)
        {
            try
            {
                // These two lines are written in every case, including when no ACL text was given.
                var aclLines = new System.Collections.Generic.List<string>() { "[proxy_list]", "0.0.0.0/0" };

                // Checking the raw text also covers Acl, which is null exactly when this text is
                // blank.
                if (!string.IsNullOrWhiteSpace(this.AclStr))
                {
                    if (Acl.BypssDomain?.Count > 0)
                    {
                        aclLines.Add("[bypass_list]");
                        foreach (var item in Acl.BypssDomain)
                        {
                            if (!item.IsNullOrWhiteSpace())
                                aclLines.Add(item.Replace("\r", ""));
                        }

                    }

                    if (Acl.DLDomain?.Count > 0)
                    {
                        aclLines.Add("[dl_list]");
                        foreach (var item in Acl.DLDomain)
                        {
                            if (!item.IsNullOrWhiteSpace())
                                aclLines.Add(item.Replace("\r", ""));
                        }
                    }

                    if (Acl.SIDomain?.Count > 0)
                    {
                        aclLines.Add("[si_list]");
                        foreach (var item in Acl.SIDomain)
                        {
                            if (!item.IsNullOrWhiteSpace())
                                aclLines.Add(item.Replace("\r", ""));
                        }
                    }
                }


                SaveAcl(acl_path, aclLines);
            }
            catch (Exception ex)
            {
                // Any exception, including one from the file write, is logged under this method's
                // name and swallowed, so the caller gets no failure signal.
                Log.Logger.Error(ex, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        private void SaveAcl(string path, System.Collections.Generic.List<string> acl)
        {

            // Resetting the attributes to Normal first lets File.Delete remove a read-only file,
            // which would otherwise throw.
            if (File.Exists(path))
            {
                File.SetAttributes(path, FileAttributes.Normal);
                File.Delete(path);
            }
            // WriteAllLines creates the file anew. If it throws after the delete above, no ACL
            // file remains at the path.
            File.WriteAllLines(path, acl);
        }
    }
    /// <summary>
    /// JSON keys come from the attributes, and several are spelled differently from their
    /// properties: filte_address for Filter_Address, bypss_processnames for Bypass_ProcessNames,
    /// icmp_relay for IcmpProxy and drive_name for DirveName. Changing a key changes the wire
    /// format; renaming a property does not.
    /// </summary>
    public class NetfilterPipParameter
    {
        [Newtonsoft.Json.JsonPropertyAttribute(PropertyName = "site_tcpport")]
        public int SiteTcpPort { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute(PropertyName = "site_processnames")]
        public string Site_ProcessNames { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute(PropertyName = "processnames")]
        public string ProcessNames { get; set; }//游戏进程

        [Newtonsoft.Json.JsonPropertyAttribute(PropertyName = "site_address")]
        public string Site_Address { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute(PropertyName = "dns")]
        public string Dns { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute(PropertyName = "address")]
        public string Address { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute(PropertyName = "tcpport")]
        public int TcpPort { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute(PropertyName = "status")]
        public PipStatus Status { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute(PropertyName = "dns_server")]
        public string DnsServer { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute(PropertyName = "limit_processnames")]
        public string Limit_ProcessNames { get; set; }//限速进程

        [Newtonsoft.Json.JsonPropertyAttribute(PropertyName = "limit_speed")]
        public int Limit_Speed { get; set; }//限速速度

        [Newtonsoft.Json.JsonPropertyAttribute(PropertyName = "default_gateway")]
        public string Default_Gateway { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute(PropertyName = "bypass_dns")]
        public bool ByPassDns { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute(PropertyName = "open_icmp")]
        public bool OpenICMP { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute(PropertyName = "ingress_address")]
        public string Ingress_Address { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute(PropertyName = "icmp_address")]
        public string ICMP_Address { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute(PropertyName = "filte_address")]
        public string Filter_Address { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute(PropertyName = "local_address")]
        public string Local_Address { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute(PropertyName = "enable_ipv6")]
        public bool Enable_Ipv6 { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute(PropertyName = "bypass_address")]
        public string Bypass_Address { get; set; }

        /// <summary>
        /// Typed as a string, unlike the int TcpPort and SiteTcpPort, so it is serialized as JSON
        /// text.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute(PropertyName = "bypass_port")]
        public string Bypass_Port { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute(PropertyName = "redirector_address")]
        public string Redirector_Address { get; set; }//游戏本地重定向地址

        [Newtonsoft.Json.JsonPropertyAttribute(PropertyName = "open_icmpdelay")]
        public bool OpenICMP_Delay { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute(PropertyName = "icmpdelay")]
        public int IcmpDelay { get; set; }

        /// <summary>
        /// 允许穿板icmp
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute(PropertyName = "icmp_relay")]
        public bool IcmpProxy { get; set; }

        /// <summary>
        /// 是否打开tcp调试
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute(PropertyName = "tcp_debug")]
        public bool TcpDebug { get; set; }

        /// <summary>
        /// 再解析tls
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute(PropertyName = "tls_dns_port")]
        public int Tls_Dns_Port { get; set; }

        /// <summary>
        /// stun 的进程
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute(PropertyName = "bypss_processnames")]
        public string Bypass_ProcessNames { get; set; }

        /// <summary>
        /// 网卡组件名称
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute(PropertyName = "drive_name")]
        public string DirveName { get; set; }

        /// <summary>
        /// The only property here with a non-default initializer. It stays true when the JSON omits
        /// the key.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute(PropertyName = "local_dns_resolver")]
        public bool Local_Dns_Resolver { get; set; } = true;
    }
}
