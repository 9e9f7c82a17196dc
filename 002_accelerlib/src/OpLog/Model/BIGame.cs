/*
 * Maps a JSON "game" array whose items each carry only a string "id" onto BIGame objects.
 */
#region

using System.Collections.Generic;
using Newtonsoft.Json;

#endregion

namespace accelerlib.OpLog.Model
{
    public class BIGameEntity
    {
        [JsonProperty("game")]
        public List<BIGame> BIGames { get; set; }
    }

    public class BIGame
    {
        [JsonProperty("id")]
        public string ID { get; set; }
    }
}
