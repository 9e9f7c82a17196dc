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

        /// <summary>
        /// A free key starts the thread; while it runs, the key is taken and a second call starts
        /// nothing.
        /// </summary>
        [Fact]
        public void SingletonPatternThread_StartsOnAFreeKeyAndNotWhileItRuns()
        {
            string key = "mutex-helper-test-" + Guid.NewGuid().ToString("N");
            int runs = 0;
            var gate = new ManualResetEventSlim();

            Assert.False(MutexHelper.SingletonPatternThread(() => { Interlocked.Increment(ref runs); gate.Wait(); }, key));
            Assert.True(MutexHelper.SingletonPatternThread(() => Interlocked.Increment(ref runs), key));
            Assert.True(SpinWait.SpinUntil(() => Volatile.Read(ref runs) == 1, 5000));
            gate.Set();
        }
    }
}
