/*
 * Plain record of a previously used node, tying node text and NodeID to a GameID and area.
 */
namespace welrario.Model
{
    public class HistoryNodeInfo
    {
        public string Node { get; set; }
        public string GameID { get; set; }
        public string NodeID { get; set; }
        public string Area { get; set; }
    }
}
