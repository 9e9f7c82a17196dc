// Stand-in for shadowsocks_cssharp.Pacbuilder of the shadowsocks fork the client uses in web mode:
// keeps the site rules (domains) that the controller matches relayed domains against. No PAC file
// is built or served.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace shadowsocks_cssharp
{
    public class Pacbuilder
    {
        public List<string> Rulers { get; private set; } = new List<string>();

        public void SetRuler(List<string> rulers)
        {
            Rulers = rulers ?? new List<string>();
        }

        public string RulersToJson()
        {
            return JsonSerializer.Serialize(Rulers);
        }

        /// <summary>
        /// A rule "a.com" (also written "||a.com", ".a.com" or "*.a.com") matches a.com and its
        /// subdomains.
        /// </summary>
        public bool IsMatch(string domain)
        {
            return Rulers.Select(x => x.Trim().TrimStart('|', '*', '.')).Where(x => x.Length > 0)
                .Any(x => domain.Equals(x, StringComparison.OrdinalIgnoreCase)
                          || domain.EndsWith("." + x, StringComparison.OrdinalIgnoreCase));
        }
    }
}
