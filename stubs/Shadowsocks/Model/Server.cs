// Stand-in for Shadowsocks.Model.Server of the shadowsocks fork the client uses in web mode:
// one node (address, port, cipher, password, plugin).
namespace Shadowsocks.Model
{
    public class Server
    {
        public string server;
        public int server_port;
        public string method;
        public string password;
        public string plugin;
        public string plugin_opts;
    }
}
