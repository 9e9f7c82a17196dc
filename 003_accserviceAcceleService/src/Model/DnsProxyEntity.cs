/*
 * DNS proxy settings serialized to YAML by YamlDotNet, each property written under the key given
 * by its YamlMember alias. Every field has an initializer, so a new instance is already complete
 * except for its empty upstream list.
 */
using System.Collections.Generic;
using YamlDotNet.Serialization;

namespace accservice.AcceleService.Model
{
    public class DnsProxyEntity
    {
        /// <summary>
        /// 域名解析上游服务器
        /// </summary>
        [YamlMember(Alias = "upstream")]
        public List<string> UpStream { get; set; } = new List<string>();

        /// <summary>
        /// The timeout is kept as duration text such as "10s" and is written to YAML unchanged, not
        /// parsed here.
        /// </summary>
        [YamlMember(Alias = "timeout")]
        public string Timeout { get; set; } = "10s";

        /// <summary>
        /// 是否向所有定义的服务器询问
        /// </summary>
        [YamlMember(Alias = "all_servers")]
        public bool All_Servers { get; set; } = true;

        /// <summary>
        /// 禁用IPV6
        /// </summary>
        [YamlMember(Alias = "ipv6-disabled")]
        public bool IPv6_Disabled { get; set; } = true;

        /// <summary>
        /// 是否优选出最先返回的ip
        /// </summary>
        [YamlMember(Alias = "fastest_addr")]
        public bool Fastest_Addr { get; set; } = true;

        /// <summary>
        /// 缓存域名dns解析数据
        /// </summary>
        [YamlMember(Alias = "cache")]
        public bool Cache { get; set; } = true;


        /// <summary>
        /// Defaults to a one-element list holding 18873. Assigning a new list replaces that default
        /// rather than adding to it.
        /// </summary>
        [YamlMember(Alias = "tls-port")]
        public List<int> TlsPorts { get; set; } = new List<int>() { 18873 };
    }

}
