using System.Collections.Generic;
using YamlDotNet.Serialization;
namespace welrario.MVVM.Model.Enum
{
    public class DnsProxyEntity
    {
        /// <summary>
        /// The aliases are the YAML keys, so renaming a property leaves the file format unchanged.
        /// The initial values are kept when a key is absent from the file.
        /// </summary>
        [YamlMember(Alias = "upstream")]
        public List<string> UpStream { get; set; } = new List<string>();

        /// <summary>
        /// Kept as text with a unit suffix, for example "10s". It is not parsed here.
        /// </summary>
        [YamlMember(Alias = "timeout")]
        public string Timeout { get; set; } = "10s";

        [YamlMember(Alias = "all_servers")]
        public bool All_Servers { get; set; } = true;

        [YamlMember(Alias = "ipv6-disabled")]
        public bool IPv6_Disabled { get; set; } = true;

        [YamlMember(Alias = "fastest_addr")]
        public bool Fastest_Addr { get; set; } = true;

        [YamlMember(Alias = "cache")]
        public bool Cache { get; set; } = true;

        [YamlMember(Alias = "tls-port")]
        public List<int> TlsPorts { get; set; } = new List<int>() { 18873 };
    }
}
