using Shadowsocks.Model;

using shadowsocks_cssharp;
using welrario.Extension;
using System.Runtime.Versioning;

namespace welrario.AcceleService.Model
{
    /// <summary>
    /// Server entry carrying its own PAC rule list and header value; the constructor fills the base
    /// Server fields.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class WebHookConfig : Server, IAccConfig
    {
        
        public Pacbuilder Ruler { get; set; } = new Pacbuilder();
        public string ZmHead { get; set; } = "dradevo.pc.site";

        public WebHookConfig(string _server, int _port, string _method, string _password, string ruler = "", string head = "", string pluginName = "", string pluginOption = "")
        {
            server = _server;
            server_port = _port;
            method = _method;
            password = _password;
            // Rules come one per line with CR stripped. A line starting "@@@" removes every rule
            // containing the rest of it, case-insensitively, including itself. Example:
            // "a.com\n@@@a" leaves no rules.
            if (!string.IsNullOrWhiteSpace(ruler))
            {
                List<string> rulers = ruler.Split("\n").ToList();
                rulers = rulers.Select(x => x.Replace("\r", "")).ToList();
                var excludeRuler = rulers?.ToList().FindAll(x => x.StartsWith("@@@"))
                    ?.Select(x => x.Replace("@@@", ""))?.ToList();
                excludeRuler?.ForEach(r =>
                {
                    rulers.RemoveAll(x => x.ContainsEx(r, StringComparison.OrdinalIgnoreCase));
                });
                Ruler.SetRuler(rulers);
            }

            // A blank head keeps the default value.
            if (!string.IsNullOrWhiteSpace(head))
            {
                ZmHead = head;
            }

            plugin = pluginName;
            plugin_opts = pluginOption;
        }
    }
}
