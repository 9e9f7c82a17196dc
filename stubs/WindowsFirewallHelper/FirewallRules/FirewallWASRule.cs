// Stand-in for WindowsFirewallHelper.FirewallRules.FirewallWASRule: a rule kept in memory.
namespace WindowsFirewallHelper.FirewallRules
{
    /// <summary>
    /// Setters only store values; unlike the library's rule, a change never reaches Windows
    /// Firewall, even after the rule is added to Rules.
    /// </summary>
    public class FirewallWASRule : IFirewallRule
    {
        public FirewallWASRule(string name, FirewallAction action, FirewallDirection direction, FirewallProfiles profiles)
        {
            Name = name;
            Action = action;
            Direction = direction;
            Profiles = profiles;
        }

        public string Name { get; }
        public FirewallAction Action { get; set; }
        public FirewallDirection Direction { get; set; }
        public FirewallProfiles Profiles { get; set; }
        public bool IsEnable { get; set; } = true;
        public string ApplicationName { get; set; }
        public FirewallProtocol Protocol { get; set; }
    }
}
