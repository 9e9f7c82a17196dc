using Newtonsoft.Json;

namespace welrario.AcceleService.Model;

/// <summary>
/// Message body sent over the named pipe to the redirector. The caller lowercases the whole
/// serialized JSON, so every key and every string value arrives in lower case. Fields a message
/// leaves unset go as null, 0 or false.
/// </summary>
public class NetfilterPipParameter
{
    [JsonProperty(PropertyName = "site_tcpport")]
    public int SiteTcpPort { get; set; }

    [JsonProperty(PropertyName = "site_processnames")]
    public string Site_ProcessNames { get; set; }

    [JsonProperty(PropertyName = "processnames")]
    public string ProcessNames { get; set; }

    [JsonProperty(PropertyName = "site_address")]
    public string Site_Address { get; set; }

    [JsonProperty(PropertyName = "dns")]
    public string Dns { get; set; }

    [JsonProperty(PropertyName = "address")]
    public string Address { get; set; }

    [JsonProperty(PropertyName = "tcpport")]
    public int TcpPort { get; set; }

    /// <summary>
    /// Start messages carry the full setup; Modifier messages fill only the limit fields and leave
    /// the rest at their defaults.
    /// </summary>
    [JsonProperty(PropertyName = "status")]
    public PipStatus Status { get; set; }

    [JsonProperty(PropertyName = "dns_server")]
    public string DnsServer { get; set; }

    [JsonProperty(PropertyName = "limit_processnames")]
    public string Limit_ProcessNames { get; set; }

    [JsonProperty(PropertyName = "limit_speed")]
    public int Limit_Speed { get; set; }


    [JsonProperty(PropertyName = "default_gateway")]
    public string Default_Gateway { get; set; }
    
    [JsonProperty(PropertyName = "bypass_dns")]
    public bool ByPassDns { get; set; }
    
    [JsonProperty(PropertyName = "open_icmp")]
    public bool OpenICMP { get; set; }
    [JsonProperty(PropertyName = "ingress_address")]
    public string? Ingress_Address { get; set; }
    [JsonProperty(PropertyName = "icmp_address")]
    public string ICMP_Address { get; set; }

    [JsonProperty(PropertyName = "filte_address")]
    public string Filter_Address { get; set; }

    [JsonProperty(PropertyName = "local_address")]
    public string Local_Address { get; set; }

    [JsonProperty(PropertyName = "enable_ipv6")]
    public bool Enable_Ipv6 { get; set; }

    [JsonProperty(PropertyName = "bypass_address")]
    public string? Bypass_Address { get; set; }
    [JsonProperty(PropertyName = "bypass_port")]
    public string? Bypass_Port { get; set; }

    [JsonProperty(PropertyName = "redirector_address")]
    public string? Redirector_Address { get; set; }

    [JsonProperty(PropertyName = "open_icmpdelay")]
    public bool OpenICMP_Delay { get; set; }

    /// <summary>
    /// The caller clamps this to zero or more, and turns OpenICMP_Delay on only when the configured
    /// delay is above zero.
    /// </summary>
    [JsonProperty(PropertyName = "icmpdelay")]
    public int IcmpDelay { get; set; }

    [JsonProperty(PropertyName = "icmp_relay")]
    public bool IcmpProxy { get; set; }
    [JsonProperty(PropertyName = "tcp_debug")]
    public bool TcpDebug { get; set; }
    
    [JsonProperty(PropertyName = "tls_dns_port")]
    public int Tls_Dns_Port { get; set; }
    
    /// <summary>
    /// The key is sent exactly as spelled here; changing PropertyName changes the wire name.
    /// </summary>
    [JsonProperty(PropertyName = "bypss_processnames")]
    public string Bypass_ProcessNames{get;set;}
    
    /// <summary>
    /// Defaults to true, so every message carries true here unless it is set otherwise, including
    /// Modifier messages.
    /// </summary>
    [JsonProperty(PropertyName = "local_dns_resolver")]
    public bool Local_Dns_Resolver { get; set; } = true;
}
