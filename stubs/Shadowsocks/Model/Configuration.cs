// Stand-in for Shadowsocks.Model.Configuration of the shadowsocks fork the client uses in web mode:
// the nodes and the local port. global/enabled are the system-proxy switches, which the stand-in
// does not touch.
using System.Collections.Generic;

namespace Shadowsocks.Model
{
    public class Configuration
    {
        public bool global;
        public bool enabled;
        public List<Server> configs;
        public int localPort;
        public bool isVerboseLogging;
    }
}
