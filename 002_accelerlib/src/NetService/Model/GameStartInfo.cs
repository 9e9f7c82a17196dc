/*
 * A plain settings holder, not bound to JSON, that records where and how a game starts.
 */
namespace accelerlib.NetService.Model
{
    public class GameStartInfo 
    {
        public bool IsLocalPath { get; set; }
        public bool IsDefaultPath { get; set; }
        public string StartPath { get; set; }

        public bool IsInternalGameStart { get; set; }


    }
}
