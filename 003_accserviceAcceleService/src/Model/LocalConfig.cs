/*
 * Node connection settings mapped to JSON through Newtonsoft property names. They hold a local
 * bind address and port, plus a server, port, method and password for the main node and for the dl
 * and si nodes. PluginName and PluginOption have no JsonProperty attribute, so they are serialized
 * under their C# names.
 */
using Newtonsoft.Json;

namespace accservice.AcceleService.Model
{
    public class LocalConfig
    {
        [JsonProperty(PropertyName = "local_address")]
        public string Local { get; set; }
        /// <summary>
        /// The port fields are plain ints, so a missing key gives 0 rather than null.
        /// </summary>
        [JsonProperty(PropertyName = "local_port")]
        public int Local_Port { get; set; }
        [JsonProperty(PropertyName = "server")]
        public string IP { get; set; }
        [JsonProperty(PropertyName = "server_port")]
        public int Port { get; set; }
        [JsonProperty(PropertyName = "method")]
        public string Method { get; set; }
        [JsonProperty(PropertyName = "password")]
        public string Password { get; set; }
        [JsonProperty(PropertyName = "dl_server")]
        public string DLIP { get; set; }
        [JsonProperty(PropertyName = "dl_server_port")]
        public int DLPort { get; set; }
        [JsonProperty(PropertyName = "dl_method")]
        public string DLMethod { get; set; }
        [JsonProperty(PropertyName = "dl_password")]
        public string DLPassword { get; set; }
        [JsonProperty(PropertyName = "si_server")]
        public string SIIP { get; set; }
        [JsonProperty(PropertyName = "si_server_port")]
        public int SIPort { get; set; }
        [JsonProperty(PropertyName = "si_method")]
        public string SIMethod { get; set; }
        [JsonProperty(PropertyName = "si_password")]
        public string SIPassword { get; set; }
        public string PluginName { get; set; }
        public string PluginOption { get; set; }
        /// <summary>
        /// When the JSON omits zm_head_str, the initializer value stays. A key present with null
        /// replaces it with null, because Newtonsoft includes null values by default.
        /// </summary>
        [JsonProperty(PropertyName = "zm_head_str")]
        public string Head { get; set; } = "dradevo.pc.game";
    }
}
