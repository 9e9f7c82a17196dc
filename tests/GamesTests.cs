using System.Linq;
using System.Text;
using System.Threading.Tasks;
using accelerlib.GameLib;
using accelerlib.NetService;
using accelerlib.NetService.Enum;
using backend;
using welrario.MVVM;

namespace tests
{
    public class GamesTests
    {
        /// <summary>
        /// The local game scan sends each launcher's games with the launcher's platform code, and
        /// game platform lists carry the same codes: Steam 4, Epic 7, Origin 6, Ubisoft 10,
        /// Battle.net 8.
        /// </summary>
        [Fact]
        public void LaunchersCoverTheScannedPlatformsWithTheirCodes()
        {
            var launchers = new LauncherManager(new() { QueryOnlineData = true }).GetLaunchers().ToList();

            Assert.Equal(new[] { 4, 7, 6, 10, 8 }, launchers.Select(l => (int)l.Type));
            Assert.All(launchers, l => Assert.NotNull(l.Games));
        }
    }

    [Collection("backend")]
    public class GamesUploadTests
    {
        readonly BackendServer server;

        public GamesUploadTests(BackendFixture fixture)
        {
            server = fixture.Server;
            Environment.SetEnvironmentVariable("QINIU_UPHOST", server.Url + "/upload");
        }

        /// <summary>
        /// A log goes up with the token the back end hands out, through the storage upload, to the
        /// address the token reply names; the returned address (domain + key) is what a feedback
        /// then carries.
        /// </summary>
        [Fact]
        public async Task LogUploadReachesTheBackEndAndTheFeedbackCarriesItsAddress()
        {
            var url = await new AppFeedBackViewModel().BILogFile("pc search game count->1 fusion search game count ->2");

            Assert.StartsWith(server.Url + "/files/oppc/log/BI_", url);
            var key = url.Substring((server.Url + "/files/").Length);
            Assert.Equal("pc search game count->1 fusion search game count ->2", Encoding.UTF8.GetString(server.Files[key]));

            var feedback = new NetFeedback(GameFeedBackType.GameAcc, "卡顿", "Dota 2", "qq 10001", "10.0.0.1", "443", url);
            feedback.Fire();
            Assert.Equal(1, feedback.OPRes.Code);
            Assert.Contains(server.Feedbacks, f => f.ContainsValue(url));
        }
    }
}
