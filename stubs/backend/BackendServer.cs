// Stand-in for the vendor's HTTP back end (the /pcapi/* API, device init, user message list,
// analytics collector and the object-storage upload host). Every reply is the {code,msg,data}
// envelope computed from the request and from state kept in memory; the game catalogue, nodes,
// notices, broadcast messages and latest client version come from data.json.
// Stand-in-only paths (/stub/*): read the last SMS code of a phone, the WeChat QR page and its scan.
// Tokens have a use lifetime and a longer refresh window: an expired token gets 401 on the user
// info check but can still be swapped for a new one at refreshtoken until its window closes.
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Web;

namespace backend
{
    public class BackendServer : IDisposable
    {
        /// <summary>
        /// Default AES key of the time/td fields, the same default as accelerlib's OPNetBase.AesKey.
        /// </summary>
        public const string DefaultAesKey = "op-pc-aes-key-16";

        class Account
        {
            public int Rid;
            public string Mobile, Password = "", OpenId = "", WxNickName = "", RealName = "", IdNumber = "";
            public int IsAdult, IsVerified, Vip;
            public long Created;
        }

        class CdKey
        {
            public string Code;
            public int Owner, UsedBy;
            public long Created, Used;
        }

        static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        readonly HttpListener listener = new HttpListener();
        readonly object sync = new object();
        readonly JsonObject data;
        readonly List<Account> accounts = new List<Account>();
        readonly Dictionary<string, (int Rid, long Expire, long RefreshUntil)> tokens = new Dictionary<string, (int, long, long)>();
        readonly Dictionary<string, string> smsCodes = new Dictionary<string, string>();
        readonly Dictionary<string, (string OpenId, string NickName)> wxCodes = new Dictionary<string, (string, string)>();
        /// <summary>
        /// WeChat QR states handed out, each with the code of its scan (null until scanned).
        /// </summary>
        readonly Dictionary<string, string> wxStates = new Dictionary<string, string>();
        readonly Dictionary<string, string> devices = new Dictionary<string, string>();
        readonly List<CdKey> cdkeys = new List<CdKey>();
        readonly List<JsonObject> messages = new List<JsonObject>();
        readonly HashSet<string> uploadTokens = new HashSet<string>();
        int nextRid = 10001, nextMsgId = 1000;

        public int Port { get; }
        public string Url => $"http://127.0.0.1:{Port}";
        public string AesKey { get; set; }
        /// <summary>
        /// Use lifetime of a token issued at login/register/refresh; past it the token is refused
        /// (401 on the user info check).
        /// </summary>
        public TimeSpan TokenLifetime { get; set; } = TimeSpan.FromDays(7);
        /// <summary>
        /// Refresh window of a token, from its issue: until it closes refreshtoken swaps the token
        /// for a new one even when its use lifetime is over; after it refreshtoken answers code 3.
        /// </summary>
        public TimeSpan TokenRefreshLifetime { get; set; } = TimeSpan.FromDays(30);
        /// <summary>
        /// Paths of the requests received, in order of arrival.
        /// </summary>
        public ConcurrentQueue<string> Requests { get; } = new ConcurrentQueue<string>();
        /// <summary>
        /// Bodies the analytics collector received.
        /// </summary>
        public ConcurrentQueue<JsonNode> Events { get; } = new ConcurrentQueue<JsonNode>();
        /// <summary>
        /// Files posted to the upload path, by key.
        /// </summary>
        public ConcurrentDictionary<string, byte[]> Files { get; } = new ConcurrentDictionary<string, byte[]>();
        /// <summary>
        /// Feedback received (the request fields plus the user's rid).
        /// </summary>
        public ConcurrentQueue<Dictionary<string, string>> Feedbacks { get; } = new ConcurrentQueue<Dictionary<string, string>>();

        public BackendServer(int port, string aesKey = DefaultAesKey)
        {
            Port = port;
            AesKey = aesKey;
            using var s = typeof(BackendServer).Assembly.GetManifestResourceStream("backend.data.json");
            data = JsonNode.Parse(s).AsObject();
            foreach (var m in data["messages"].AsArray())
            {
                messages.Add(m.DeepClone().AsObject());
            }
            listener.Prefixes.Add(Url + "/");
        }

        public void Start()
        {
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try
                    {
                        ctx = await listener.GetContextAsync();
                    }
                    catch (Exception)
                    {
                        break;
                    }
                    _ = Task.Run(() => Serve(ctx));
                }
            });
        }

        public void Dispose()
        {
            if (listener.IsListening)
            {
                listener.Stop();
            }
            listener.Close();
        }

        void Serve(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            var res = ctx.Response;
            try
            {
                byte[] raw;
                using (var ms = new MemoryStream())
                {
                    req.InputStream.CopyTo(ms);
                    raw = ms.ToArray();
                }
                var path = req.Url.AbsolutePath.TrimEnd('/');
                var f = ReadFields(req, raw);
                string token = req.Headers["access-token"];
                Console.WriteLine($"{req.HttpMethod} {req.Url.PathAndQuery}");
                Requests.Enqueue(path);
                if (path.StartsWith("/files/") && req.HttpMethod == "GET")
                {
                    if (Files.TryGetValue(Uri.UnescapeDataString(path.Substring("/files/".Length)), out var file))
                    {
                        Write(res, 200, "application/octet-stream", file);
                    }
                    else
                    {
                        Write(res, 404, "text/plain", Encoding.UTF8.GetBytes("not found"));
                    }
                    return;
                }
                if (path.StartsWith("/stub/wxqr/"))
                {
                    QrPage(res, path.Substring("/stub/wxqr/".Length));
                    return;
                }
                if (path == "/stub/wxscan")
                {
                    WxScan(res, req.QueryString);
                    return;
                }
                JsonNode reply;
                lock (sync)
                {
                    reply = Handle(path, req.HttpMethod, f, raw, token, req.Headers);
                }
                if (reply == null)
                {
                    Write(res, 404, "text/plain", Encoding.UTF8.GetBytes("unknown path"));
                }
                else if (reply is JsonValue v && v.TryGetValue<int>(out var status))
                {
                    Write(res, status, "text/plain", Encoding.UTF8.GetBytes(((HttpStatusCode)status).ToString()));
                }
                else
                {
                    Write(res, 200, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(reply.ToJsonString(JsonOptions)));
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                try
                {
                    Write(res, 500, "text/plain", Encoding.UTF8.GetBytes(e.Message));
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Returns the reply envelope, a bare HTTP status (a JSON number) or null for an unknown path.
        /// </summary>
        JsonNode Handle(string path, string method, Dictionary<string, string> f, byte[] raw, string token, System.Collections.Specialized.NameValueCollection headers)
        {
            var user = UserOf(token);
            switch (path)
            {
                case "":
                    // the analytics collector (BIConfig.Host)
                    if (method != "POST")
                    {
                        return Reply(1, "ok", new JsonObject { ["events"] = Events.Count });
                    }
                    var body = JsonNode.Parse(raw);
                    Events.Enqueue(body);
                    return Reply(1, "ok", new JsonObject { ["received"] = body?["events"]?.AsArray().Count ?? 0, ["appKey"] = headers["AppKey"] });
                case "/stub/wxdone":
                    return Reply(1, "扫码完成", new JsonObject { ["code"] = f.Get("code") });
                case "/stub/smscode":
                    return smsCodes.TryGetValue(f.Get("mobile"), out var last) ? Reply(1, "ok", new JsonObject { ["code"] = last }) : Reply(2, "no code sent");
                case "/gw/user/device/init":
                    return DeviceInit(raw);
                case "/pcapi/user/sendsmscode":
                    {
                        var mobile = f.Get("mobile");
                        if (mobile.Length != 11 || !mobile.All(char.IsDigit))
                        {
                            return Reply(3, "手机号错误");
                        }
                        var code = RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6");
                        smsCodes[mobile] = code;
                        return Reply(1, "验证码已发送", new JsonObject { ["mobile"] = mobile, ["type"] = f.Get("type") });
                    }
                case "/pcapi/user/phone/status":
                    {
                        var a = accounts.Find(x => x.Mobile == f.Get("uid"));
                        return Reply(1, "ok", new JsonObject { ["isRegister"] = a == null ? 0 : 1, ["isSetPwd"] = a?.Password.Length > 0 ? 1 : 0 });
                    }
                case "/pcapi/user/login":
                    return Login(f);
                case "/pcapi/user/register":
                    {
                        var mobile = f.Get("mobile");
                        if (accounts.Exists(x => x.Mobile == mobile))
                        {
                            return Reply(100001, "已经注册,请直接登录");
                        }
                        if (f.Get("password").Length == 0)
                        {
                            return Reply(3, "参数错误");
                        }
                        if (!TakeSmsCode(mobile, f.Get("verifyCode")))
                        {
                            return Reply(2, "验证码过期或有误");
                        }
                        var a = NewAccount(mobile, f.Get("password"));
                        return Reply(1, "注册成功", UserJson(a, IssueToken(a)));
                    }
                case "/pcapi/user/wxloginauthQRcode":
                    {
                        var state = Guid.NewGuid().ToString("N");
                        wxStates[state] = null;
                        return Reply(1, "ok", new JsonObject { ["url"] = $"{Url}/stub/wxqr/{state}" });
                    }
                case "/pcapi/user/checkwxinfobycode":
                    {
                        if (!wxCodes.Remove(f.Get("code"), out var wx))
                        {
                            return Reply(2, "code无效");
                        }
                        var a = accounts.Find(x => x.OpenId == wx.OpenId);
                        if (a == null)
                        {
                            return Reply(5, "微信未绑定", new JsonObject { ["open_id"] = wx.OpenId, ["wx_nickname"] = wx.NickName, ["flag"] = 1 });
                        }
                        return Reply(1, "登录成功", UserJson(a, IssueToken(a)));
                    }
                case "/pcapi/user/wxregister":
                    {
                        var mobile = f.Get("mobile");
                        if (f.Get("openId").Length == 0 || accounts.Exists(x => x.OpenId == f.Get("openId")))
                        {
                            return Reply(3, "参数错误");
                        }
                        if (!TakeSmsCode(mobile, f.Get("verifyCode")))
                        {
                            return Reply(2, "验证码过期或有误");
                        }
                        var a = accounts.Find(x => x.Mobile == mobile) ?? NewAccount(mobile, "");
                        if (a.Password.Length == 0)
                        {
                            a.Password = f.Get("password");
                        }
                        a.OpenId = f.Get("openId");
                        a.WxNickName = f.Get("nickName");
                        return Reply(1, "绑定成功", UserJson(a, IssueToken(a)));
                    }
                case "/pcapi/user/refreshtoken":
                    {
                        // an expired token is still refreshed inside its refresh window
                        var owner = string.IsNullOrEmpty(token) || !tokens.TryGetValue(token, out var old) || old.RefreshUntil <= Now() ? null : accounts.Find(a => a.Rid == old.Rid);
                        if (owner == null)
                        {
                            return Reply(3, "token失效");
                        }
                        tokens.Remove(token);
                        var t = IssueToken(owner);
                        return Reply(1, "ok", new JsonObject { ["token"] = t, ["expire"] = tokens[t].Expire });
                    }
                case "/pcapi/user/check-user-info":
                    if (!TimeDecrypts(f.Get("td")))
                    {
                        return Reply(3, "参数错误");
                    }
                    if (user == null)
                    {
                        return JsonValue.Create(401);
                    }
                    return Reply(1, "ok", SignedUser(user, token));
                case "/pcapi/user/verify/realname":
                    return RealName(user, f.Get("name"), f.Get("id"));
                case "/pcapi/update":
                    {
                        var latest = data["update"];
                        if (!Version.TryParse(f.Get("vn"), out var vn))
                        {
                            return Reply(3, "参数错误");
                        }
                        return Reply(1, "ok", vn < Version.Parse((string)latest["vn"]) ? latest.DeepClone() : null);
                    }
                case "/pcapi/game/list/hot":
                case "/pcapi/game/list/free":
                case "/pcapi/game/list/new":
                case "/pcapi/game/list/down":
                case "/pcapi/game/list/inland":
                case "/pcapi/game/list/platform":
                    return GameList(path.Substring("/pcapi/game/list/".Length), f);
                case "/pcapi/game/list/search":
                    {
                        var word = f.Get("word");
                        var found = Games().Where(g => word.Length > 0 && (((string)g["name"]).Contains(word, StringComparison.OrdinalIgnoreCase) || ((string)g["subtitle"]).Contains(word, StringComparison.OrdinalIgnoreCase)));
                        return Reply(1, "ok", Page(found, f.Get("page"), f.Get("pageSize", f.Get("size"))));
                    }
                case "/pcapi/game/detail":
                    {
                        var g = Games().FirstOrDefault(x => (string)x["id"] == f.Get("gameId"));
                        return g == null ? Reply(2, "游戏不存在") : Reply(1, "ok", Game(g));
                    }
                case "/pcapi/game/detail/batch":
                    {
                        var ids = f.Get("ids").Split(',', StringSplitOptions.RemoveEmptyEntries);
                        return Reply(1, "ok", List("list", Games().Where(g => ids.Contains((string)g["id"])).Select(Game)));
                    }
                case "/pcapi/game/list/local":
                case "/pcapi/client_pc/game/list/local":
                    return LocalGames(f, path.StartsWith("/pcapi/client_pc"));
                case "/pcapi/proxy/game-area-proxys":
                    return Nodes(f.Get("gameId"), f.Get("area"), f.Get("storeProxyId"));
                case "/pcapi/notice/list":
                    {
                        int.TryParse(f.Get("type"), out var type);
                        int.TryParse(f.Get("isVip"), out var vip);
                        var list = data["notices"].AsArray().Where(n => (int)n["type"] == type && ((int)n["vip"] < 0 || (int)n["vip"] == vip));
                        return Reply(1, "ok", List("list", list.Select(n => new JsonObject { ["id"] = n["id"].DeepClone(), ["title"] = n["title"].DeepClone(), ["icon"] = n["icon"].DeepClone(), ["url"] = n["url"].DeepClone() })));
                    }
                case "/message/list":
                    {
                        long.TryParse(f.Get("msgId"), out var since);
                        var rid = user?.Rid ?? 0;
                        var list = messages.Where(m => long.Parse((string)m["id"]) > since && ((int?)m["user_target"]?["rid"] ?? 0) is int r && (r == 0 || r == rid));
                        // every message carries user_target as the client reads it: a broadcast one rid 0
                        return Reply(1, "ok", List("items", list.Select(m =>
                        {
                            var o = m.DeepClone().AsObject();
                            o["user_target"] ??= new JsonObject { ["rid"] = 0 };
                            return (JsonNode)o;
                        })));
                    }
                case "/pcapi/cdkey/get/list":
                    {
                        if (user == null)
                        {
                            return Reply(3, "token失效");
                        }
                        var own = cdkeys.Where(c => c.Owner == user.Rid);
                        var rule = data["cdkey"];
                        return Reply(1, "ok", new JsonObject
                        {
                            ["copyWriting"] = rule["copyWriting"].DeepClone(),
                            ["ruleDesc"] = rule["ruleDesc"].DeepClone(),
                            ["hasUsedList"] = new JsonArray(own.Where(c => c.UsedBy != 0).Select(c => (JsonNode)new JsonObject { ["cdkey"] = c.Code, ["created_at"] = Time(c.Used) }).ToArray()),
                            ["unUsedList"] = new JsonArray(own.Where(c => c.UsedBy == 0).Select(c => (JsonNode)new JsonObject { ["cdkey"] = c.Code, ["created_at"] = Time(c.Created) }).ToArray())
                        });
                    }
                case "/pcapi/cdkey/set/submit":
                    {
                        if (user == null)
                        {
                            return Reply(3, "token失效");
                        }
                        var code = f.Get("cdkey").Trim();
                        var key = cdkeys.Find(c => string.Equals(c.Code, code, StringComparison.OrdinalIgnoreCase));
                        if (code.Length == 0)
                        {
                            return Reply(3, "参数错误");
                        }
                        if (key == null)
                        {
                            return Reply(2, "兑换码有误");
                        }
                        if (key.Owner == user.Rid)
                        {
                            return Reply(5, "自己使用自己兑换码");
                        }
                        if (key.UsedBy != 0 || cdkeys.Exists(c => c.UsedBy == user.Rid && c.Owner == key.Owner))
                        {
                            return Reply(4, "重复使用");
                        }
                        key.UsedBy = user.Rid;
                        key.Used = Now();
                        user.Vip = 1;
                        AddMessage(user.Rid, "兑换成功", $"兑换码 {key.Code} 已兑换");
                        return Reply(1, "兑换成功", new JsonObject { ["cdkey"] = key.Code, ["vip"] = user.Vip });
                    }
                case "/pcapi/game/getuptoken":
                    {
                        var t = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLower();
                        uploadTokens.Add(t);
                        return Reply(1, "ok", new JsonObject { ["token"] = t, ["upload"] = Url + "/upload", ["domain"] = Url + "/files/" });
                    }
                case "/upload":
                    {
                        // form upload (token, key, file): replies {key, hash} like the storage service
                        var parts = Multipart(headers["Content-Type"], raw);
                        if (!parts.TryGetValue("token", out var t) || !uploadTokens.Contains(Encoding.UTF8.GetString(t)) || !parts.TryGetValue("file", out var file))
                        {
                            return JsonValue.Create(401);
                        }
                        var key = parts.TryGetValue("key", out var k) ? Encoding.UTF8.GetString(k) : Convert.ToHexString(SHA1.HashData(file)).ToLower();
                        Files[key] = file;
                        return new JsonObject { ["key"] = key, ["hash"] = Convert.ToHexString(SHA1.HashData(file)).ToLower() };
                    }
                case "/pcapi/game/feedback":
                    {
                        if (f.Get("content").Trim().Length == 0)
                        {
                            return Reply(3, "参数错误");
                        }
                        var fb = new Dictionary<string, string>(f) { ["rid"] = (user?.Rid ?? 0).ToString() };
                        Feedbacks.Enqueue(fb);
                        return Reply(1, "反馈成功", new JsonObject { ["id"] = Feedbacks.Count });
                    }
            }
            return null;
        }

        JsonNode Login(Dictionary<string, string> f)
        {
            if (!TimeDecrypts(f.Get("time")))
            {
                return Reply(3, "参数错误");
            }
            var mobile = f.Get("mobile");
            var a = accounts.Find(x => x.Mobile == mobile);
            int flag;
            if (f.ContainsKey("password"))
            {
                flag = a == null ? 2 : a.Password.Length == 0 || a.Password != f.Get("password") ? 4 : 1;
            }
            else if (!TakeSmsCode(mobile, f.Get("verifyCode")))
            {
                flag = 5;
            }
            else
            {
                // an SMS login of a new phone opens an account without a password
                a ??= NewAccount(mobile, "");
                flag = 1;
            }
            if (flag != 1)
            {
                return Reply(1, "登录失败", new JsonObject { ["userInfo"] = new JsonObject { ["flag"] = flag, ["phoneNum"] = mobile }, ["sign"] = "" });
            }
            return Reply(1, "登录成功", SignedUser(a, IssueToken(a)));
        }

        JsonNode RealName(Account user, string name, string id)
        {
            if (user == null)
            {
                return Reply(3, "token失效");
            }
            // an 18-character ID number: a valid check character (GB 11643) and birth date
            int[] w = { 7, 9, 10, 5, 8, 4, 2, 1, 6, 3, 7, 9, 10, 5, 8, 4, 2 };
            DateTime birth = default;
            var ok = name.Trim().Length >= 2 && id.Length == 18 && id.Take(17).All(char.IsDigit)
                && "10X98765432"[id.Take(17).Select((c, i) => (c - '0') * w[i]).Sum() % 11] == char.ToUpper(id[17])
                && DateTime.TryParseExact(id.Substring(6, 8), "yyyyMMdd", null, System.Globalization.DateTimeStyles.None, out birth);
            if (!ok)
            {
                return Reply(4, "实名认证失败");
            }
            user.RealName = name.Trim();
            user.IdNumber = id.Substring(0, 3) + new string('*', 14) + id.Substring(17);
            user.IsVerified = 1;
            user.IsAdult = birth.AddYears(18) <= DateTime.Today ? 1 : 0;
            return Reply(1, "认证成功", new JsonObject { ["isAdult"] = user.IsAdult });
        }

        JsonNode DeviceInit(byte[] raw)
        {
            JsonNode info;
            try
            {
                info = JsonNode.Parse(Convert.FromBase64String(Encoding.UTF8.GetString(raw).Trim().Trim('"')));
            }
            catch (Exception)
            {
                return Reply(3, "参数错误");
            }
            var machine = $"{info?["MachineCode"]}|{info?["Deviceid"]}";
            var isNew = !devices.TryGetValue(machine, out var id);
            if (isNew)
            {
                id = Guid.NewGuid().ToString("N");
                devices[machine] = id;
            }
            return Reply(1, "ok", new JsonObject { ["device_id"] = id, ["create_date"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ["is_new_user"] = isNew ? 1 : 0 });
        }

        JsonNode GameList(string tab, Dictionary<string, string> f)
        {
            IEnumerable<JsonNode> games;
            if (tab == "platform")
            {
                if (data["platforms"][f.Get("platform").ToLower()] is not JsonNode type)
                {
                    return Reply(1, "ok", List("list", Array.Empty<JsonNode>()));
                }
                games = Games().Where(g => g["platformList"].AsArray().Any(p => (string)p["id"] == type.ToString()));
            }
            else if (tab == "inland")
            {
                games = Games().Where(g => (int)g["inland"] == 1);
            }
            else
            {
                games = Games().Where(g => g["tabs"].AsArray().Any(t => (string)t == tab));
            }
            return Reply(1, "ok", Page(games, f.Get("page"), f.Get("size", f.Get("pageSize"))));
        }

        JsonNode LocalGames(Dictionary<string, string> f, bool idsOnly)
        {
            static string Stem(string s) => System.IO.Path.GetFileNameWithoutExtension(s.Trim()).ToLower();
            var shortcuts = f.Get("shortcuts").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(Stem).ToHashSet();
            var platforms = new HashSet<string>();
            if (f.Get("platforms").Length > 0)
            {
                foreach (var p in JsonNode.Parse(f.Get("platforms")).AsArray())
                {
                    platforms.Add($"{p["type"]}|{p["appid"]}");
                }
            }
            var found = Games().Where(g => ((string)g["shortcut"]).Split(',', StringSplitOptions.RemoveEmptyEntries).Any(s => shortcuts.Contains(Stem(s)))
                || g["platformList"].AsArray().Any(p => platforms.Contains($"{p["id"]}|{p["platformId"]}")));
            return Reply(1, "ok", List("list", idsOnly ? found.Select(g => (JsonNode)new JsonObject { ["id"] = g["id"].DeepClone() }) : found.Select(Game)));
        }

        JsonNode Nodes(string gameId, string area, string storeProxyId)
        {
            var g = Games().FirstOrDefault(x => (string)x["id"] == gameId);
            if (g == null || !JsonNode.Parse((string)g["area"]).AsArray().Any(a => (string)a["area"] == area))
            {
                return Reply(2, "游戏或区服不存在");
            }
            JsonNode NodeOf(string a) => NodesIn(a).FirstOrDefault();
            var nodes = NodesIn(area).OrderBy(n => n["id"].ToString() == storeProxyId ? 0 : 1).ToArray();
            return Reply(1, "ok", new JsonObject
            {
                ["proxys"] = new JsonArray(nodes),
                ["downloadProxy"] = g["downArea"] is JsonNode d ? NodeOf((string)d) : null,
                ["loginProxy"] = g["loginArea"] is JsonNode l ? NodeOf((string)l) : null,
                ["cfDownloadProxy"] = null
            });
        }

        IEnumerable<JsonNode> NodesIn(string area)
        {
            return data["nodes"].AsArray().Where(n => n["areas"].AsArray().Any(a => (string)a == area)).Select(n =>
            {
                var o = n.DeepClone().AsObject();
                o.Remove("areas");
                o["regionReal"] = area;
                return (JsonNode)o;
            });
        }

        IEnumerable<JsonNode> Games() => data["games"].AsArray();

        static JsonNode Game(JsonNode g)
        {
            var o = g.DeepClone().AsObject();
            o.Remove("tabs");
            return o;
        }

        static JsonObject Page(IEnumerable<JsonNode> games, string page, string size)
        {
            int.TryParse(page, out var p);
            if (!int.TryParse(size, out var s) || s <= 0)
            {
                s = 10;
            }
            return List("list", games.Skip(Math.Max(p, 0) * s).Take(s).Select(Game));
        }

        static JsonObject List(string name, IEnumerable<JsonNode> items) => new JsonObject { [name] = new JsonArray(items.ToArray()) };

        static JsonObject Reply(int code, string msg, JsonNode data = null) => new JsonObject { ["code"] = code, ["msg"] = msg, ["data"] = data };

        static long Now() => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        static string Time(long t) => DateTimeOffset.FromUnixTimeSeconds(t).LocalDateTime.ToString("yyyy-MM-dd HH:mm:ss");

        Account UserOf(string token)
        {
            if (string.IsNullOrEmpty(token) || !tokens.TryGetValue(token, out var t) || t.Expire <= Now())
            {
                return null;
            }
            return accounts.Find(a => a.Rid == t.Rid);
        }

        string IssueToken(Account a)
        {
            var t = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLower();
            tokens[t] = (a.Rid, Now() + (long)TokenLifetime.TotalSeconds, Now() + (long)TokenRefreshLifetime.TotalSeconds);
            return t;
        }

        Account NewAccount(string mobile, string password)
        {
            var a = new Account { Rid = nextRid++, Mobile = mobile, Password = password ?? "", Created = Now() };
            accounts.Add(a);
            for (int i = 0; i < (int)data["cdkey"]["perUser"]; i++)
            {
                cdkeys.Add(new CdKey { Code = $"OP{a.Rid}{Convert.ToHexString(RandomNumberGenerator.GetBytes(3))}", Owner = a.Rid, Created = a.Created });
            }
            AddMessage(a.Rid, "注册成功", $"欢迎，{mobile.Substring(0, 3)}****{mobile.Substring(7)}");
            return a;
        }

        void AddMessage(int rid, string title, string content)
        {
            messages.Add(new JsonObject
            {
                ["id"] = (nextMsgId++).ToString(), ["tabType"] = "notify", ["msgType"] = 1, ["title"] = title, ["content"] = content, ["actionUrl"] = "",
                ["remark"] = new JsonObject { ["detail"] = content }.ToJsonString(), ["createTime"] = Now().ToString(), ["endTime"] = (Now() + 30 * 86400).ToString(),
                ["user_target"] = new JsonObject { ["rid"] = rid }
            });
        }

        bool TakeSmsCode(string mobile, string code)
        {
            if (code.Length > 0 && smsCodes.TryGetValue(mobile, out var c) && c == code)
            {
                smsCodes.Remove(mobile);
                return true;
            }
            return false;
        }

        JsonObject UserJson(Account a, string token)
        {
            return new JsonObject
            {
                ["rid"] = a.Rid, ["username"] = a.Mobile, ["nickname"] = a.WxNickName.Length > 0 ? a.WxNickName : "用户" + a.Rid, ["phoneNum"] = a.Mobile, ["headIconUrl"] = "",
                ["vip"] = a.Vip, ["isset_pwd"] = a.Password.Length > 0 ? 1 : 0, ["open_id"] = a.OpenId, ["wx_nickname"] = a.WxNickName, ["isVerified"] = a.IsVerified,
                ["realUsername"] = a.RealName, ["idNumber"] = a.IdNumber, ["isAdult"] = a.IsAdult, ["token"] = token, ["expire"] = tokens[token].Expire, ["flag"] = 1
            };
        }

        JsonObject SignedUser(Account a, string token)
        {
            var u = UserJson(a, token);
            return new JsonObject { ["userInfo"] = u, ["sign"] = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes("pc" + u.ToJsonString()))).ToLower() };
        }

        /// <summary>
        /// time/td: the Unix seconds, AES-ECB/PKCS7 with the UTF-8 key, Base64.
        /// </summary>
        bool TimeDecrypts(string value)
        {
            try
            {
                using var aes = Aes.Create();
                aes.Key = Encoding.UTF8.GetBytes(AesKey);
                var plain = Encoding.UTF8.GetString(aes.DecryptEcb(Convert.FromBase64String(value), PaddingMode.PKCS7));
                return long.TryParse(plain, out _);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The WeChat QR page the client shows in its browser. Like the real one it reloads itself
        /// until it is scanned, then sends itself to the redirect address with code and state, where
        /// the client reads the code from the browser's URL.
        /// </summary>
        void QrPage(HttpListenerResponse res, string state)
        {
            if (state.EndsWith(".svg"))
            {
                state = state[..^4];
                // The image only prints the state as text, not a scannable QR code as on WeChat's
                // own login page, where the code is scanned with the WeChat app.
                Write(res, 200, "image/svg+xml", Encoding.UTF8.GetBytes($"<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"200\" height=\"200\"><rect width=\"200\" height=\"200\" fill=\"#fff\"/><text x=\"10\" y=\"100\" font-size=\"8\">{HttpUtility.HtmlEncode(state)}</text></svg>"));
                return;
            }
            bool known;
            string code;
            lock (sync)
            {
                known = wxStates.TryGetValue(state, out code);
            }
            if (!known)
            {
                Write(res, 404, "text/plain", Encoding.UTF8.GetBytes("QR expired"));
                return;
            }
            var refresh = code == null ? "2" : HttpUtility.HtmlAttributeEncode($"0;url={Url}/stub/wxdone?code={code}&state={state}");
            // The form on this page plays the phone's part: submitting an openid and nickname to
            // /stub/wxscan counts as the scan and confirmation, which on WeChat happen in its app
            // rather than on the login page.
            var html = $@"<!DOCTYPE html><html><head><meta charset=""utf-8""><meta http-equiv=""refresh"" content=""{refresh}""><title>微信登录</title></head><body>
<div class=""wrp_code""><img class=""qrcode lightBorder"" src=""/stub/wxqr/{state}.svg""></div>
<div id=""wx_after_scan"" style=""display:{(code == null ? "none" : "block")}"">扫描成功</div><div id=""wx_after_cancel"" style=""display:none"">您已取消本次登录</div>
<form action=""/stub/wxscan"" method=""get"" target=""_blank""><input type=""hidden"" name=""state"" value=""{state}"">
openid <input name=""openid"" value=""wx-{state[..8]}""> nickname <input name=""nickname"" value=""微信用户""> <button>扫码</button></form>
</body></html>";
            Write(res, 200, "text/html; charset=utf-8", Encoding.UTF8.GetBytes(html));
        }

        /// <summary>
        /// The phone's side of a QR scan: gives the state a one-time code mapped to the WeChat
        /// identity; the QR page picks it up on its next reload.
        /// </summary>
        void WxScan(HttpListenerResponse res, System.Collections.Specialized.NameValueCollection q)
        {
            bool ok;
            lock (sync)
            {
                var state = q["state"] ?? "";
                ok = wxStates.TryGetValue(state, out var scanned) && scanned == null && !string.IsNullOrWhiteSpace(q["openid"]);
                if (ok)
                {
                    var code = Guid.NewGuid().ToString("N");
                    wxCodes[code] = (q["openid"], q["nickname"] ?? "");
                    wxStates[state] = code;
                }
            }
            if (!ok)
            {
                Write(res, 400, "text/plain", Encoding.UTF8.GetBytes("bad scan"));
                return;
            }
            Write(res, 200, "text/html; charset=utf-8", Encoding.UTF8.GetBytes("<!DOCTYPE html><html><head><meta charset=\"utf-8\"></head><body>扫码成功，请在电脑上继续</body></html>"));
        }

        static Dictionary<string, string> ReadFields(HttpListenerRequest req, byte[] raw)
        {
            var f = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            void Add(System.Collections.Specialized.NameValueCollection c)
            {
                foreach (string k in c.AllKeys.Where(k => k != null))
                {
                    f[k] = c[k];
                }
            }
            Add(req.QueryString);
            var type = req.ContentType ?? "";
            var text = Encoding.UTF8.GetString(raw);
            if (type.Contains("json") && text.TrimStart().StartsWith("{"))
            {
                foreach (var p in JsonNode.Parse(text).AsObject())
                {
                    f[p.Key] = p.Value is JsonValue v && v.GetValueKind() == JsonValueKind.String ? (string)v : p.Value?.ToJsonString() ?? "";
                }
            }
            else if (type.Contains("form-urlencoded"))
            {
                Add(HttpUtility.ParseQueryString(text));
            }
            return f;
        }

        static Dictionary<string, byte[]> Multipart(string contentType, byte[] raw)
        {
            var parts = new Dictionary<string, byte[]>();
            var b = contentType?.Split(';').Select(x => x.Trim()).FirstOrDefault(x => x.StartsWith("boundary="))?.Substring(9).Trim('"');
            if (b == null)
            {
                return parts;
            }
            // Latin-1 maps bytes 1:1 to chars, so the file bytes survive the split
            var text = Encoding.Latin1.GetString(raw);
            foreach (var part in text.Split("--" + b).Skip(1))
            {
                var split = part.IndexOf("\r\n\r\n");
                if (split < 0)
                {
                    continue;
                }
                var head = part.Substring(0, split);
                var name = System.Text.RegularExpressions.Regex.Match(head, "name=\"([^\"]*)\"").Groups[1].Value;
                var body = part.Substring(split + 4);
                if (body.EndsWith("\r\n"))
                {
                    body = body[..^2];
                }
                parts[name] = Encoding.Latin1.GetBytes(body);
            }
            return parts;
        }

        static void Write(HttpListenerResponse res, int status, string type, byte[] body)
        {
            res.StatusCode = status;
            res.ContentType = type;
            res.ContentLength64 = body.Length;
            res.OutputStream.Write(body);
            res.Close();
        }
    }

    static class FieldExtension
    {
        public static string Get(this Dictionary<string, string> f, string key, string def = "") => f.TryGetValue(key, out var v) && v != null ? v : def;
    }
}
