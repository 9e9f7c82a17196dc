/*
 * Builds a Shadowsocks Server entry for site acceleration from connection parameters, plus a
 * Pacbuilder filled from rule text and a header value. The rule text is split into lines. Lines
 * starting with "@@@" name exclusions, and every line containing an exclusion text, ignoring case,
 * is dropped before the rules reach the Pacbuilder.
 */
using accelerlib.Extension;
using Shadowsocks.Model;
using shadowsocks_cssharp;
using System;
using System.Linq;
using System.Runtime.Versioning;

namespace accservice.AcceleService.Model
{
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
            if (!string.IsNullOrWhiteSpace(ruler))
            {
                // Stripping '\r' makes CRLF and LF rule text produce the same lines.
                var rulers = ruler.Split("\n", StringSplitOptions.None).ToList().Select(x => x.Replace("\r", "")).ToList();
                // Example: the rules "a.com", "@@@a.com" and "b.com" give the exclusion "a.com".
                // Both "a.com" and the marker line "@@@a.com" itself contain it and are removed,
                // leaving only "b.com".
                var exclusions = rulers?.ToList().FindAll(x => x.StartsWith("@@@"))?.Select(x => x.Replace("@@@", ""))?.ToList();
                if (exclusions != null)
                {
                    exclusions.ForEach(r =>
                    {
                        rulers.RemoveAll(x => x.ContainsEx(r, StringComparison.OrdinalIgnoreCase));
                    });
                }
                Ruler.SetRuler(rulers);
            }
            // A blank head keeps the default "dradevo.pc.site".
            if (!string.IsNullOrWhiteSpace(head))
            {
                ZmHead = head;
            }
            // The plugin fields are assigned without a check, so blank arguments store empty
            // strings.
            plugin = pluginName;
            plugin_opts = pluginOption;

        }
    }
}
