/*
 * Plain data holder pairing a Name with an AppPath; it has no logic.
 */
namespace accelerlib.Model
{
    public class FirewallRule
    {
        public string Name { set; get; }
        public string AppPath { set; get; }


    }
}
