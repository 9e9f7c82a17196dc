/*
 * JSON shape for one platform entry of a game, giving id, name, icon, platform id and shortcut.
 */
namespace accelerlib.NetService.Model
{
    public class OPGamePlatformInfo
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "id")]
        public string ID { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "icon")]
        public string Icon { get; set; }

        /// <summary>
        /// Has no JsonProperty, so Json.NET binds it by its own name "IconExt". It stays null
        /// unless the payload has that key or code sets it.
        /// </summary>
        public string IconExt { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "platformId")]
        public string PlatformId { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "shortcut")]
        public string Shortcut { get; set; }

    }
}
