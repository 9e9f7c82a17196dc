/*
 * One area entry produced by JFGameInfo.GetAreasInfo. IsLast has no JsonProperty attribute, unlike
 * the other three properties.
 */
using Newtonsoft.Json;

namespace accelerlib.NetService.Model
{
    public  class OPGameAreaInfo 
    {
        [JsonProperty("area")]
        public string Area { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("alias")]
        public string Alias { get; set; }
        public bool IsLast { get; set; }
    }
}
