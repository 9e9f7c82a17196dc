using accelerlib.OpLog.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace accelerlib.OpLog
{
    /// <summary>
    /// Builds the business_object_id field of the analytics events.
    /// </summary>
    public class BIBusinessObjectHelper
    {
        public static BIBusinessObjectHelper Current { get; } = new BIBusinessObjectHelper();

        /// <summary>
        /// {"game":[{"id":..}]} with "node":[{"id":..}] added when a node is given; an absent game
        /// gives an empty list.
        /// </summary>
        public string GetBusinessObjectStr(BIGame game, BINode node = null)
        {
            JObject obj = JObject.FromObject(new BIGameEntity { BIGames = game == null ? new List<BIGame>() : new List<BIGame> { game } });
            if (node != null)
            {
                obj.Merge(JObject.FromObject(new BINodeEntity { BINodes = new List<BINode> { node } }));
            }
            return obj.ToString(Formatting.None);
        }
    }
}
