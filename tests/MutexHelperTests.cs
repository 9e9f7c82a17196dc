using accelerlib;

namespace tests
{
    public class MutexHelperTests
    {
        /// <summary>
        /// The first call takes the key, a second sees it taken, and after unloading the key is
        /// free again (no handle of the second call keeps it alive).
        /// </summary>
        [Fact]
        public void SingletonPattern_KeyIsTakenOnceAndFreedByUnload()
        {
            string key = "mutex-helper-test-" + Guid.NewGuid().ToString("N");

            Assert.False(MutexHelper.SingletonPattern(key));
            Assert.True(MutexHelper.SingletonPattern(key));
            MutexHelper.UnloadSingletonPattern(key);
            Assert.False(MutexHelper.SingletonPattern(key));

            MutexHelper.UnloadSingletonPattern(key);
        }
    }
}
