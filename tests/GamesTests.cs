using System.Linq;
using accelerlib.GameLib;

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
}
