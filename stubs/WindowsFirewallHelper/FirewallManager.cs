// Stand-in for the WindowsFirewallHelper package (a wrapper of the Windows Firewall COM API):
// rules are kept in memory, with only the members the client and accelerlib call.
using System;
using System.Collections.Generic;
using WindowsFirewallHelper.FirewallRules;

namespace WindowsFirewallHelper
{
    public enum FirewallDirection
    {
        Inbound,
        Outbound
    }

    public enum FirewallAction
    {
        Block,
        Allow
    }

    [Flags]
    public enum FirewallProfiles
    {
        Domain = 1,
        Private = 2,
        Public = 4
    }

    /// <summary>
    /// The protocol a rule applies to; no protocol number is read anywhere.
    /// </summary>
    public class FirewallProtocol
    {
    }

    public interface IFirewallRule
    {
        string Name { get; }
        FirewallDirection Direction { get; set; }
        bool IsEnable { get; set; }
        string ApplicationName { get; set; }
        FirewallProtocol Protocol { get; set; }
    }

    /// <summary>
    /// One in-memory rule table for the process.
    /// </summary>
    public class FirewallManager
    {
        public static FirewallManager Instance { get; } = new FirewallManager();

        /// <summary>
        /// The in-memory table is always available.
        /// </summary>
        public static bool IsServiceRunning => true;

        public ICollection<IFirewallRule> Rules { get; } = new List<IFirewallRule>();

        /// <summary>
        /// Builds an enabled allow/block rule for one program, inbound unless Direction is changed;
        /// it is not in Rules until the caller adds it.
        /// </summary>
        public IFirewallRule CreateApplicationRule(FirewallProfiles profiles, string name, FirewallAction action, string applicationName)
        {
            return new FirewallWASRule(name, action, FirewallDirection.Inbound, profiles) { ApplicationName = applicationName };
        }
    }
}
