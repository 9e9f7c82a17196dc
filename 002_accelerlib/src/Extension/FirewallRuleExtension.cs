/*
 * Extension methods that add or remove Windows Firewall rules through WindowsFirewallHelper's
 * FirewallManager singleton, matching rules by exact name. Adding is done per direction: an
 * inbound and an outbound rule are each looked up and created only when missing, so repeated calls
 * do not duplicate rules. Failures are caught and logged with Serilog instead of thrown, and the
 * add methods report them by returning false.
 */
using accelerlib.Model;
using Serilog;
using Serilog.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using WindowsFirewallHelper;
using WindowsFirewallHelper.FirewallRules;

namespace accelerlib.Extension
{
    public static class FirewallRuleExtension
    {
        /// <summary>
        /// Removes every rule whose Name equals the string, in any direction. A name with no
        /// matches does nothing, and any exception is only logged.
        /// </summary>
        public static void FirewallRuleRemove(this string name)
        {
            try
            {
                var rules = FirewallManager.Instance.Rules.Where(r => r.Name == name);
                // ToList copies the matches first, so the removals in the loop do not happen while
                // the deferred Where query is still enumerating the live rules collection.
                var list = rules?.ToList();
                if (list!=null) {
                    foreach (var rule in list)
                    {
                        FirewallManager.Instance.Rules.Remove(rule);
                    }
                }
                
            }
            catch (Exception e)
            {
                Log.Logger.Warning("firewall remove falied->" + e.Message);
            }
        }
        /// <summary>
        /// Opens a name in both directions with Allow rules for the given protocol and profiles. An
        /// existing rule with the same name and direction is left untouched, even if its protocol
        /// or profiles differ.
        /// </summary>
        public static bool FirewallRuleAdd(this string name, FirewallProtocol protocol, FirewallProfiles profiles)
        {
            try
            {
                var in_rule = FirewallManager.Instance.Rules.FirstOrDefault(r => r.Name == name && r.Direction == FirewallDirection.Inbound);
                if (in_rule == null)
                {
                    var rule = new FirewallWASRule(name, FirewallAction.Allow, FirewallDirection.Inbound, profiles)
                    {
                        Direction = FirewallDirection.Inbound,
                        Protocol = protocol,
                    };
                    FirewallManager.Instance.Rules.Add(rule);
                    Log.Information("add in fire wall rule->" + name);
                }
                else
                {
                    Log.Logger.Information("firewall " + name + " in_rule exist");
                }
                // This step runs after the inbound rule has been added. If it throws, the inbound
                // rule stays in place and the method returns false.
                var out_rule = FirewallManager.Instance.Rules.FirstOrDefault(r => r.Name == name && r.Direction == FirewallDirection.Outbound);
                if (out_rule == null)
                {
                    var rule = new FirewallWASRule(name, FirewallAction.Allow, FirewallDirection.Outbound, profiles)
                    {
                        Direction = FirewallDirection.Outbound,
                        Protocol = protocol,
                    };
                    FirewallManager.Instance.Rules.Add(rule);
                    Log.Information("add out fire wall rule->" + name);
                }
                else
                {
                    Log.Logger.Information("firewall "+name+" out_rule exist");
                }
                return true;
            }
            catch (Exception e)
            {
                Log.Logger.Warning("firewall add falied->" + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Program-based variant that allows the rule's AppPath in the Domain, Private and Public
        /// profiles in both directions. Existing rules with the same name are repaired rather than
        /// skipped.
        /// </summary>
        public static bool FirewallRuleAdd(this FirewallRule rule)
        {
            try
            {
                var in_rule = FirewallManager.Instance.Rules.FirstOrDefault(r => r.Name == rule.Name && r.Direction == FirewallDirection.Inbound);
                if (in_rule == null)
                {
                    var _rule = FirewallManager.Instance.CreateApplicationRule(FirewallProfiles.Domain | FirewallProfiles.Private | FirewallProfiles.Public, rule.Name, FirewallAction.Allow, rule.AppPath);
                    _rule.Direction = FirewallDirection.Inbound;
                    FirewallManager.Instance.Rules.Add(_rule);
                    Log.Logger.Information($"add firewall rule-> {rule.Name} paht->{rule.AppPath}  in_rule");
                }
                else
                {
                    // A matching rule that was disabled is switched back on before its program
                    // path is checked.
                    if (!in_rule.IsEnable) {
                        in_rule.IsEnable=true;
                    }
                    // string.Equals is ordinal and case-sensitive, so a path that differs only in
                    // letter case (for example C:\App\a.exe versus c:\app\a.exe) is still
                    // rewritten. A null ApplicationName throws here, and the catch turns that into
                    // a false result.
                    if (in_rule.ApplicationName.Equals(rule.AppPath))
                    {
                        Log.Logger.Information("firewall "+rule.Name+ " in_rule exist");
                    }
                    else {
                        in_rule.ApplicationName = rule.AppPath;
                        Log.Logger.Information("firewall "+rule.Name+ " in_rule path changed");
                    }
                }
                var out_rule = FirewallManager.Instance.Rules.FirstOrDefault(r => r.Name == rule.Name && r.Direction == FirewallDirection.Outbound);
                if (out_rule == null)
                {
                    var _rule = FirewallManager.Instance.CreateApplicationRule(FirewallProfiles.Domain | FirewallProfiles.Private | FirewallProfiles.Public, rule.Name, FirewallAction.Allow, rule.AppPath);
                    _rule.Direction = FirewallDirection.Outbound;
                    FirewallManager.Instance.Rules.Add(_rule);
                    Log.Logger.Information("add  firewall "+rule.AppPath+ " out_rule");
                }
                else
                {
                    // The outbound rule gets the same repair as the inbound one: it is enabled if
                    // disabled, then pointed at AppPath when the stored path differs.
                    if (!out_rule.IsEnable)
                    {
                        out_rule.IsEnable = true;
                    }
                    if (out_rule.ApplicationName.Equals(rule.AppPath))
                    {
                        Log.Logger.Information("firewall " + rule.Name + " out_rule exist");
                    }
                    else
                    {
                        out_rule.ApplicationName = rule.AppPath;
                        Log.Logger.Information("firewall " + rule.AppPath + " out_rule path changed");
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                Log.Logger.Warning("firewall add falied->" + e.Message);
                return false;
            }
        }
    }
}
