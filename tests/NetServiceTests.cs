/*
 * Drives the client's request classes against an in-process BackendServer over real HTTP.
 * BackendFixture starts the server once for the "backend" collection, points every host setting
 * and the BI collector at it, and builds the client's view models through Ioc. The collection runs
 * without parallelization because hosts, token and settings store are static. Each test registers
 * fresh phone numbers so users never collide, fires requests, and checks both the parsed replies
 * and side effects on OPNetGlobalSetting and OPNetBase such as the stored token and user id.
 * UiPump lets async void view-model methods finish on the test thread.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using accelerlib;
using accelerlib.NetService;
using accelerlib.NetService.Enum;
using accelerlib.NetService.Model;
using accelerlib.OpLog;
using Alampy.ManagedMmkv;
using backend;
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using welrario.Model.Enum;
using welrario.MVVM;

namespace tests
{
    /// <summary>
    /// Starts the back-end stand-in on 127.0.0.1 and points the client's host settings at it.
    /// </summary>
    public sealed class BackendFixture : IDisposable
    {
        public BackendServer Server { get; }
        /// <summary>
        /// The fixture's own settings file, removed in Dispose.
        /// </summary>
        readonly string mmkvPath = Path.Combine(Path.GetTempPath(), "netservice-tests-" + Guid.NewGuid().ToString("N") + ".json");

        public BackendFixture()
        {
            // The server is given OPNetBase.AesKey, so both ends use the same key.
            Server = new BackendServer(FreePort(), OPNetBase.AesKey);
            Server.Start();
            OPNetGlobalSetting.OPSettingIni("1.0.0", "op");
            OPNetGlobalSetting.SetMmkv(new Mmkv(mmkvPath));
            // All three hosts and the BI collector point at the one server, so every request class
            // reaches it whichever host it uses.
            OPNetBase.Host = Server.Url;
            OPNetBase.FixedHost = Server.Url;
            OPNetBase.MessageHost = Server.Url;
            BIConfig.Instance.SetConfig(host: Server.Url);
            // Reading Value is what runs the Lazy factory; the result itself is not needed here.
            _ = ClientUserInfo.Value;
        }

        /// <summary>
        /// The client's user view model, where the client's static view-model accessors find it
        /// beside the node and local-game ones (the latter needs WPF to be made).
        /// It is made with the fixture, as the client makes it at start, so its 401 handler (a token
        /// refresh) is on in every test of the collection.
        /// </summary>
        public static readonly Lazy<UserInfoViewModel> ClientUserInfo = new Lazy<UserInfoViewModel>(() =>
        {
            // The Lazy runs this once, and Ioc.Default accepts a single ConfigureServices call, so
            // configuring it a second time would throw.
            var services = new ServiceCollection();
            services.AddSingleton<UserInfoViewModel>();
            services.AddSingleton<GameNodeViewModel>();
            services.AddSingleton<LocalGameViewModel>();
            Ioc.Default.ConfigureServices(services.BuildServiceProvider());
            return Ioc.Default.GetRequiredService<UserInfoViewModel>();
        });

        /// <summary>
        /// Port 0 lets the OS pick a free loopback port, read back from the endpoint. The listener
        /// stops at once, so the port is only likely to be free when used; tests also use it as an
        /// address where nothing listens.
        /// </summary>
        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public void Dispose()
        {
            Server.Dispose();
            File.Delete(mmkvPath);
        }
    }

    /// <summary>
    /// Runs an async void method of the client the way its UI thread does: continuations run on
    /// this thread in order, and an exception the method lets out is thrown from Run, not lost on
    /// the thread pool.
    /// </summary>
    sealed class UiPump : SynchronizationContext
    {
        /// <summary>
        /// Callbacks posted by awaits that resume on this context; Run's loop executes them in the
        /// order they were posted.
        /// </summary>
        readonly BlockingCollection<(SendOrPostCallback Callback, object State)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
        /// <summary>
        /// Count of async void methods in flight; the queue closes when it falls back to zero.
        /// </summary>
        int operations;

        public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));

        public override void OperationStarted() => Interlocked.Increment(ref operations);

        /// <summary>
        /// The async void method builder calls OperationStarted when the method starts and this
        /// when it ends, so the last completion closes the queue and ends Run's loop.
        /// </summary>
        public override void OperationCompleted()
        {
            if (Interlocked.Decrement(ref operations) == 0)
            {
                queue.CompleteAdding();
            }
        }

        /// <summary>
        /// Run holds an operation of its own around the call. If the method finishes synchronously,
        /// the count falls to zero and the loop ends at once. If the method awaits, the count stays
        /// above zero until its final continuation completes. An exception escaping an async void
        /// method is posted to the context, so it is raised from inside the loop here.
        /// </summary>
        public static void Run(Action asyncVoid)
        {
            var previous = Current;
            var pump = new UiPump();
            SetSynchronizationContext(pump);
            try
            {
                pump.OperationStarted();
                asyncVoid();
                pump.OperationCompleted();
                foreach (var (callback, state) in pump.queue.GetConsumingEnumerable())
                {
                    callback(state);
                }
            }
            finally
            {
                // Restored even on an exception, so later code on the test thread does not post
                // into a closed queue.
                SetSynchronizationContext(previous);
            }
        }
    }

    /// <summary>
    /// Parallelization is off because the tests share the static hosts, token and settings store.
    /// </summary>
    [CollectionDefinition("backend", DisableParallelization = true)]
    public class BackendCollection : ICollectionFixture<BackendFixture>
    {
    }

    [Collection("backend")]
    public class NetServiceTests
    {
        /// <summary>
        /// Shared by every test, so each generated phone is distinct within the run; Interlocked
        /// keeps the increments atomic.
        /// </summary>
        static int phones;
        readonly BackendServer server;

        public NetServiceTests(BackendFixture fixture)
        {
            server = fixture.Server;
        }

        /// <summary>
        /// D8 pads to eight digits: the first call gives "13900000001".
        /// </summary>
        static string NewPhone() => "139" + Interlocked.Increment(ref phones).ToString("D8");

        /// <summary>
        /// Asks for a sign-in code through the client, then reads it back from the server's
        /// /stub/smscode endpoint.
        /// </summary>
        string SmsCode(string mobile)
        {
            new NetSendSMSCode(OPSMSTYPE.SIGNIN, mobile).Fire();
            return LastCode(mobile);
        }

        string LastCode(string mobile)
        {
            using var http = new HttpClient();
            // Returns null when the reply has no data object.
            var reply = JsonNode.Parse(http.GetStringAsync($"{server.Url}/stub/smscode?mobile={mobile}").Result);
            return (string)reply["data"]?["code"];
        }

        /// <summary>
        /// Registering stores the new user's token and id in the client's globals, so later
        /// requests act as the most recently registered user.
        /// </summary>
        NetUserRegister Register(string mobile, string password = "pw123456")
        {
            var net = new NetUserRegister(mobile, SmsCode(mobile), password);
            net.Fire();
            return net;
        }

        /// <summary>
        /// Generic so the caller keeps the concrete type and its result properties after firing.
        /// </summary>
        static T Fire<T>(T net) where T : OPNetBase
        {
            net.Fire();
            return net;
        }

        [Fact]
        public void SendSmsCode_MakesACodeForThePhone()
        {
            var phone = NewPhone();
            var net = Fire(new NetSendSMSCode(OPSMSTYPE.SIGNIN, phone));

            Assert.Equal(1, net.OPRes.Code);
            Assert.Matches("^[0-9]{6}$", LastCode(phone));
        }

        [Fact]
        public void PhoneStatus_TellsRegisteredAndPasswordSet()
        {
            var phone = NewPhone();
            // A phone not yet seen reads as unregistered.
            Assert.Equal(0, Fire(new NetGetUidStatus(phone)).Res.IsRegister);

            Register(phone);
            var after = Fire(new NetGetUidStatus(phone)).Res;

            Assert.Equal(1, after.IsRegister);
            Assert.Equal(1, after.IsSetPwd);
        }

        [Fact]
        public void Register_StoresUserAndToken_AndRefusesARegisteredPhone()
        {
            var phone = NewPhone();
            var net = Register(phone);

            Assert.Equal(OPCodeType.SC, net.CodeType);
            Assert.Equal(phone, net.UserInfo.PhoneNum);
            Assert.Equal(net.UserInfo.Rid, OPNetGlobalSetting.UserID);
            Assert.Equal(net.UserInfo.Token, OPNetBase.Token);
            // A second registration of the same phone is refused with REGED.
            Assert.Equal(OPCodeType.REGED, Register(phone).CodeType);
        }

        [Fact]
        public void Login_ByPasswordAndBySmsCode_AndAWrongPasswordsFlag()
        {
            var phone = NewPhone();
            var rid = Register(phone, "secret88").UserInfo.Rid;
            // Clearing first means the login, not the registration, is what sets the UserID and
            // Token checked next.
            OPNetGlobalSetting.ClearToken();

            var pwd = Fire(new NetUserLogin(phone, OPLOGINTYPE.PWD, "secret88"));
            Assert.Equal(1, pwd.UserInfo.Flag);
            Assert.Equal(rid, OPNetGlobalSetting.UserID);
            Assert.Equal(pwd.UserInfo.Token, OPNetBase.Token);

            // A wrong password is expected to come back as Flag 4 in the reply, not as a failed
            // request.
            Assert.Equal(4, Fire(new NetUserLogin(phone, OPLOGINTYPE.PWD, "wrong")).UserInfo.Flag);

            // The SMS form passes an empty password and a freshly sent code.
            var sms = Fire(new NetUserLogin(phone, OPLOGINTYPE.SMS, "", SmsCode(phone)));
            Assert.Equal(1, sms.UserInfo.Flag);
            Assert.Equal(rid, sms.UserInfo.Rid);
        }

        [Fact]
        public void UserInfo_ForTheToken_And401ForABadTokenRaisesHttpErrorEvent()
        {
            var rid = Register(NewPhone()).UserInfo.Rid;
            Assert.Equal(rid, Fire(new NetGetUserInfo()).UserInfo.Rid);

            HttpErrorEventArgs error = null;
            OPNetBase.HttpError handler = e => error = e;
            OPNetBase.HttpErrorEvent += handler;
            try
            {
                // Counted before the bad token is set, so the wait below can see a refresh
                // triggered by this 401.
                var refreshes = Refreshes();
                // Writing the token key directly is what OPNetBase.Token then reads.
                OPNetGlobalSetting.MK.TrySet("token", "not-a-token");
                var net = Fire(new NetGetUserInfo());

                Assert.Null(net.UserInfo);
                Assert.Equal(HttpStatusCode.Unauthorized, error.StatusCode);
                Assert.Equal("/pcapi/user/check-user-info", error.Path);
                // the client answers the 401 with a refresh of that token in the background; it
                // must reach the back end before a later test stores a token it could take
                Assert.True(SpinWait.SpinUntil(() => Refreshes() > refreshes, 5000));
            }
            finally
            {
                // Removed in finally so later tests do not write into this test's variable.
                OPNetBase.HttpErrorEvent -= handler;
            }
        }

        /// <summary>
        /// Counts every refresh the server has seen in the run, so callers compare a before and
        /// after value.
        /// </summary>
        int Refreshes() => server.Requests.Count(p => p == "/pcapi/user/refreshtoken");

        /// <summary>
        /// Registers a user whose token is issued under the given lifetimes (use, refresh window).
        /// </summary>
        OPUserInfo RegisterWithTokenLifetimes(TimeSpan use, TimeSpan refresh)
        {
            server.TokenLifetime = use;
            server.TokenRefreshLifetime = refresh;
            try
            {
                return Register(NewPhone()).UserInfo;
            }
            finally
            {
                // Put back to 7 and 30 days even if registration fails, so later registrations get
                // normal tokens.
                server.TokenLifetime = TimeSpan.FromDays(7);
                server.TokenRefreshLifetime = TimeSpan.FromDays(30);
            }
        }

        [Fact]
        public void RefreshToken_ExpiredTokenGets401AndTheClientKeepsTheRefreshedOne_PastTheWindowCode3()
        {
            var old = Register(NewPhone()).UserInfo.Token;
            // A fresh token refreshes with code 1 and the client stores the new token.
            Assert.Equal(1, Fire(new NetRefreshToken()).OPRes.Code);
            Assert.NotEqual(old, OPNetBase.Token);
            Assert.NotNull(Fire(new NetGetUserInfo()).UserInfo);

            // past its use lifetime, inside its refresh window: the client's user check gets 401,
            // its 401 handler refreshes the token and the client keeps the new one
            var rid = RegisterWithTokenLifetimes(TimeSpan.Zero, TimeSpan.FromDays(30)).Rid;
            var expired = OPNetBase.Token;
            BackendFixture.ClientUserInfo.Value.CheckUserInfo(false);
            // The refresh runs in the background, so this waits up to five seconds for the stored
            // token to change.
            Assert.True(SpinWait.SpinUntil(() => OPNetBase.Token != expired, 5000));
            var renewed = OPNetBase.Token;
            Assert.NotEmpty(renewed);
            Assert.Equal(rid, Fire(new NetGetUserInfo()).UserInfo.Rid);
            Assert.Equal(renewed, OPNetBase.Token);

            // past its refresh window too: code 3 and the token stays
            RegisterWithTokenLifetimes(TimeSpan.Zero, TimeSpan.Zero);
            var dead = OPNetBase.Token;
            Assert.Equal(3, Fire(new NetRefreshToken()).OPRes.Code);
            Assert.Equal(dead, OPNetBase.Token);
        }

        /// <summary>
        /// What the client's hidden browser goes through with the back end's QR page while
        /// UserWeChatLoginViewModel polls its URL for ?code=: the page reloads itself until the phone
        /// scans at /stub/wxscan, then sends itself to the redirect address. Returns the URL the
        /// browser ends on.
        /// </summary>
        string ScanInBrowser(string openId)
        {
            var qr = Fire(new NetGetWechatQR()).QRUrl;
            // The state is the QR URL's last path segment, and the scan stub finds the page by it.
            var state = qr.Split('/').Last();
            using var http = new HttpClient();
            var page = http.GetStringAsync(qr).Result;
            Assert.Contains("qrcode lightBorder", page);
            // Before the scan, the page's refresh points back at itself and the URL carries no
            // code.
            Assert.Equal(qr, FollowRefresh(qr, page));
            Assert.Null(RegexHelper.GetQueryString("code", qr));

            Assert.True(http.GetAsync($"{server.Url}/stub/wxscan?state={state}&openid={openId}&nickname=wxnick").Result.IsSuccessStatusCode);

            // After the scan, the same page's refresh names the redirect address.
            var redirect = FollowRefresh(qr, http.GetStringAsync(qr).Result);
            using var landed = http.GetAsync(redirect).Result;
            // HttpClient follows redirects, so the request URI of the final response is where the
            // browser lands.
            var url = landed.RequestMessage.RequestUri.AbsoluteUri;
            Assert.Equal(state, RegexHelper.GetQueryString("state", url));
            return url;
        }

        /// <summary>
        /// Where the page's refresh sends the browser: the page itself when it names no URL.
        /// </summary>
        static string FollowRefresh(string pageUrl, string html)
        {
            var m = Regex.Match(html, "<meta http-equiv=\"refresh\" content=\"([^\"]*)\"", RegexOptions.IgnoreCase);
            Assert.True(m.Success, "the page does not refresh");
            // HtmlDecode turns an encoded &amp; in the attribute back into &.
            var content = WebUtility.HtmlDecode(m.Groups[1].Value);
            var at = content.IndexOf("url=", StringComparison.OrdinalIgnoreCase);
            return at < 0 ? pageUrl : new Uri(new Uri(pageUrl), content.Substring(at + 4).Trim()).AbsoluteUri;
        }

        [Fact]
        public void WeChat_QrPageScannedThenCheckUnboundThenRegisterThenCheckBound()
        {
            // Built from a fresh phone so no other test has used this open id.
            var openId = "wx-" + NewPhone();

            var unbound = Fire(new NetWechatLoginCheck(RegexHelper.GetQueryString("code", ScanInBrowser(openId))));
            // CodeType 5 marks an open id with no account yet; the reply still carries the scanned
            // open id and nickname.
            Assert.Equal(5, unbound.CodeType);
            Assert.Equal(openId, unbound.UserInfo.OpenId);
            Assert.Equal("wxnick", unbound.UserInfo.WXNickName);

            var phone = NewPhone();
            // Binding needs the open id and nickname from the check plus an SMS code for the new
            // phone, and it stores the new token.
            var bind = Fire(new NetWechatRegister(unbound.UserInfo.OpenId, unbound.UserInfo.WXNickName, phone, SmsCode(phone), "pw123456"));
            Assert.Equal(OPCodeType.SC, bind.CodeType);
            Assert.Equal(bind.UserInfo.Token, OPNetBase.Token);

            // A second scan gives a new code; this time the check finds the bound user and stores
            // its token.
            var bound = Fire(new NetWechatLoginCheck(RegexHelper.GetQueryString("code", ScanInBrowser(openId))));
            Assert.Equal(1, bound.CodeType);
            Assert.Equal(bind.UserInfo.Rid, bound.UserInfo.Rid);
            Assert.Equal(bound.UserInfo.Token, OPNetBase.Token);
        }

        [Fact]
        public void RealName_AcceptsAValidIdAndRefusesABadOne()
        {
            Register(NewPhone());
            // The two ids differ only in their last character; the server is expected to refuse
            // the first with code 4 and accept the second.
            Assert.Equal(4, Fire(new NetRealname("张三", "110105194912310021")).OPRes.Code);

            Assert.Equal(1, Fire(new NetRealname("张三", "11010519491231002X")).OPRes.Code);
            var user = Fire(new NetGetUserInfo()).UserInfo;
            Assert.Equal(1, user.IsVerified);
            Assert.Equal(1, user.IsAdult);
        }

        [Fact]
        public void RealName_ClientCheckWhileAutoLoginRunsIsNotPassed()
        {
            var user = BackendFixture.ClientUserInfo.Value;
            var userInfo = typeof(UserInfoViewModel).GetProperty("UserInfo");
            // Both values are saved and restored in finally because this view model is shared by
            // the whole collection.
            var (state, info) = (user.LoginState, user.UserInfo);
            try
            {
                // as at start while the auto-login runs: logging in, no user yet
                user.LoginState = LoginStatus.Logging;
                userInfo.SetValue(user, null);
                // With login still running and no user, the real-name check must not pass.
                Assert.False(user.CheckUserRealAuth());
            }
            finally
            {
                user.LoginState = state;
                userInfo.SetValue(user, info);
            }
        }

        [Fact]
        public void GameTab_PlainTabAndPlatformTab()
        {
            var free = Fire(new NetGeGameTabDetail(GameTabType.free_game, 0, 100)).GamesRs.Games;
            // The expected IDs come from the server's fixed game list; a platform tab filters by
            // its platform name.
            Assert.Equal(new[] { "101", "102", "104" }, free.Select(g => g.ID));

            var steam = Fire(new NetGeGameTabDetail(GameTabType.platform_game, 0, 100, "steam")).GamesRs.Games;
            Assert.Equal(new[] { "101", "102", "103", "107" }, steam.Select(g => g.ID));
        }

        [Fact]
        public void GameSearch_PagesThroughMatches()
        {
            // Page size 1, with zero-based pages: page 0 gives 101, page 1 gives 107, and page 2
            // is past the end and empty.
            string[] Page(int page) => Fire(new NetGameSearch("dota", page, 1)).GamesRs.Games.Select(g => g.ID).ToArray();

            Assert.Equal(new[] { "101" }, Page(0));
            Assert.Equal(new[] { "107" }, Page(1));
            Assert.Empty(Page(2));
        }

        [Fact]
        public void GameDetail_ReadsTheGameAndItsAreas()
        {
            var game = Fire(new NetGameDetail("103")).GameInfo;

            Assert.Equal("Apex Legends", game.Name);
            Assert.Equal("jp", game.GetAreasInfo().Single().Area);
        }

        [Fact]
        public void BatchGame_ReturnsTheAskedIds()
        {
            var games = Fire(new NetBatchGame(new List<string> { "105", "101" })).GamesRs.Games;

            // Sorted before comparing because the order of the reply is not checked.
            Assert.Equal(new[] { "101", "105" }, games.Select(g => g.ID).OrderBy(x => x));
        }

        [Fact]
        public void LocalGameMatch_ByShortcutsAndPlatformAppIds_BothForms()
        {
            // One platform entry (type 4 with an app id) and two shortcut names; both request
            // forms are expected to match games 102 and 104.
            var platforms = new List<object> { new { type = 4, appid = "730" } };
            var shortcuts = new List<string> { "Fortnite.lnk", "notes.url" };

            var pc = Fire(new NetLocalGameSearch(platforms, shortcuts)).GamesRs.Games;
            Assert.Equal(new[] { "102", "104" }, pc.Select(g => g.ID));

            var ex = Fire(new NetLocalGameSearchEx(platforms, shortcuts)).GamesRs.Games;
            Assert.Equal(new[] { "102", "104" }, ex.Select(g => g.ID));
        }

        [Fact]
        public void GameNodes_ForGameAndArea_StoredNodeFirst()
        {
            var nodes = Fire(new NetGetGameNode("101", "hk", "12")).NodesRes;

            // Passing "12" as the stored node puts node 12 ahead of 11.
            Assert.Equal(new[] { 12, 11 }, nodes.Nodes.Select(n => n.ID));
            Assert.Equal(15, nodes.DownloadNode.ID);
            Assert.Equal(11, nodes.LoginProxy.ID);
        }

        [Fact]
        public void Notices_ByTypeAndVip()
        {
            // Lists notice IDs for a VIP flag and notice type; the home-page ad notice differs
            // between VIP 0 and 1.
            int[] Ids(int vip, NoticeType type) => Fire(new NetNoticeList(vip, type)).Notices.OPNoticeInfos.Select(n => n.ID).ToArray();

            Assert.Equal(new[] { 3 }, Ids(0, NoticeType.CN_HOMEPAGE_AD_NOTICE));
            Assert.Equal(new[] { 4 }, Ids(1, NoticeType.CN_HOMEPAGE_AD_NOTICE));
            Assert.Equal(new[] { 2 }, Ids(0, NoticeType.CN_HOME_NOTICE));
        }

        [Fact]
        public void UserMessages_LoggedInTheClientsPollGetsBroadcastAndOwnMessages()
        {
            var rid = Register(NewPhone()).UserInfo.Rid;
            var user = BackendFixture.ClientUserInfo.Value;
            try
            {
                // the client's login check; its last step, the jump to the logged-in page, needs
                // WPF, which is not here
                try
                {
                    // Login state and user are set before the page jump, so the WindowsBase load
                    // failure is caught and the state checked after.
                    user.CheckUserInfo(false);
                }
                catch (FileNotFoundException e) when (e.FileName.StartsWith("WindowsBase,"))
                {
                }
                Assert.Equal(LoginStatus.Login, user.LoginState);
                Assert.Equal(rid, user.UserInfo.Rid);

                // the login's GetLocalUserMsgId comes after that page jump; for a new user it reads
                // "0", the box's own start value
                var box = new UserMessageBoxViewModel();
                // GetMsg is a private instance method, reached through reflection.
                var getMsg = typeof(UserMessageBoxViewModel).GetMethod("GetMsg", BindingFlags.NonPublic | BindingFlags.Instance);
                // GetMsg is async void, so UiPump runs it to completion on this thread.
                UiPump.Run(() => getMsg.Invoke(box, null));

                Assert.False(box.IsLoading);
                var own = box.UserMessages.First();
                Assert.Equal(rid, own.UserTarget.Rid);
                // The user's own message comes first, then broadcast messages 2 and 1, which carry
                // rid 0.
                Assert.Equal(new[] { own.ID, "2", "1" }, box.UserMessages.Select(m => m.ID));
                Assert.All(box.UserMessages.Skip(1), m => Assert.Equal(0, m.UserTarget.Rid));
                Assert.Same(own, box.CurrentSelectMsgInfo);
                Assert.True(box.IsNewMsg);
                // Only the own message is kept in the local store for this rid.
                Assert.Equal(new[] { own.ID }, OPNetGlobalSetting.GetCurrentUserLocalMsgs(rid.ToString()).Select(m => m.ID));

                // the next poll has nothing newer: the broadcast messages, kept nowhere else, stay
                UiPump.Run(() => getMsg.Invoke(box, null));
                Assert.Equal(new[] { own.ID, "2", "1" }, box.UserMessages.Select(m => m.ID));
            }
            finally
            {
                // Reset so later tests do not start with the shared view model logged in.
                user.LoginState = LoginStatus.UnLogin;
            }

            OPNetGlobalSetting.ClearToken();
            // With no token, listing from last id "1" is expected to return only broadcast message
            // 2.
            Assert.Equal(new[] { "2" }, Fire(new NetUserMessageList("1")).Megs.userMessages.Select(m => m.ID));
        }

        [Fact]
        public void CdKey_SubmitSuccessBadAndReused_AndCodeList()
        {
            var phoneA = NewPhone();
            Register(phoneA, "pwA12345");
            // User A registers and takes one of its unused codes; registering B next makes B the
            // current user.
            var codeA = Fire(new NetGetUserCodeList()).CodeListRes.UnUsedList.First().CdKey;
            Register(NewPhone());
            var ownB = Fire(new NetGetUserCodeList()).CodeListRes.UnUsedList.First().CdKey;

            // As B: A's code succeeds once, is refused as already gained, an unknown code is
            // invalid, and B's own code gives ASSIGN.
            Assert.Equal((int)ExchangeCodeType.SUCCESS, Fire(new NetSubmitCdkey(codeA)).OPRes.Code);
            Assert.Equal((int)ExchangeCodeType.HASGAIN, Fire(new NetSubmitCdkey(codeA)).OPRes.Code);
            Assert.Equal((int)ExchangeCodeType.INVAILD, Fire(new NetSubmitCdkey("NOSUCHCODE")).OPRes.Code);
            Assert.Equal((int)ExchangeCodeType.ASSIGN, Fire(new NetSubmitCdkey(ownB)).OPRes.Code);

            Fire(new NetUserLogin(phoneA, OPLOGINTYPE.PWD, "pwA12345"));
            var listA = Fire(new NetGetUserCodeList()).CodeListRes;
            // Logged back in as A, the code used by B shows in A's used list and no longer among
            // unused ones.
            Assert.Equal(codeA, listA.HasUsedList.Single().CdKey);
            Assert.DoesNotContain(listA.UnUsedList, c => c.CdKey == codeA);
        }

        [Fact]
        public void Update_OnlyForAnOlderVersion()
        {
            // Version 1.9.9 is older, so the reply carries 2.0.0 and an installer URL; at 2.0.0
            // there is code 1 and no info.
            var older = Fire(new NetUpdate("1.9.9", "810003", "beta", "0"));
            Assert.Equal("2.0.0", older.Info.VerName);
            Assert.False(string.IsNullOrEmpty(older.Info.Url));

            var current = Fire(new NetUpdate("2.0.0", "810003", "beta", "0"));
            Assert.Equal(1, current.OPRes.Code);
            Assert.Null(current.Info);
        }

        [Fact]
        public void DeviceInit_GivesOneIdPerDevice()
        {
            var first = Fire(new NetGetDeviceID()).DeviceInfo;
            var again = Fire(new NetGetDeviceID()).DeviceInfo;

            // The same device asked twice gets the same id, and the second reply no longer marks a
            // new user.
            Assert.False(string.IsNullOrEmpty(first.DeviceID));
            Assert.Equal(first.DeviceID, again.DeviceID);
            Assert.Equal(0, again.IsNewUser);
        }

        [Fact]
        public async Task OpLog_ReachesTheCollector_AndAFailedPostIsSentLater()
        {
            var user = new OPUserInfo { Rid = 42 };
            await OPLogHelper.PostOpLogWait(new FeedBackAppEvent("1", "first"), user);
            Assert.Contains(server.Events, b => b["events"][0]["event"].ToString() == "feedback_app" && b["events"][0]["params"].ToString().Contains("first"));

            // Pointing the collector at a port where nothing listens makes this post fail.
            BIConfig.Instance.SetConfig(host: "http://127.0.0.1:" + BackendFixture.FreePort());
            await OPLogHelper.PostOpLogWait(new FeedBackAppEvent("1", "kept"), user);
            BIConfig.Instance.SetConfig(host: server.Url);
            // With the host restored, this call, with its last argument true, is expected to also
            // send the event that failed earlier.
            await OPLogHelper.PostOpLogsWait(new List<accelerlib.OpLog.Model.VoEvent> { new FeedBackAppEvent("1", "last") }, user, true);

            var sent = server.Events.SelectMany(b => b["events"].AsArray()).Select(e => e["params"].ToString()).ToList();
            Assert.Contains(sent, p => p.Contains("kept"));
            Assert.Contains(sent, p => p.Contains("last"));
        }

        [Fact]
        public void NoServerAnswering_LeavesNoResultAndDoesNotThrow()
        {
            var host = OPNetBase.Host;
            OPNetBase.Host = "http://127.0.0.1:" + BackendFixture.FreePort();
            try
            {
                var net = Fire(new NetGameDetail("101"));

                // With no listener, the status code reads 0, the exception status is not Success,
                // and no result is parsed.
                Assert.Equal(0, (int)net.CurrentRespose.StatusCode);
                Assert.NotEqual(WebExceptionStatus.Success, net.WebExceptionStatusCode);
                Assert.Null(net.OPRes);
                Assert.Null(net.GameInfo);
            }
            finally
            {
                OPNetBase.Host = host;
            }
        }
    }
}
