/*
 * Exercises the client's static settings store: each test points OPNetGlobalSetting at a fresh
 * JSON-backed Mmkv in the temp folder, writes raw keys or calls the setting helpers, then reads
 * back through the helpers or through a second Mmkv opened on the same file to see what reached
 * disk. The constructor swaps the store in and Dispose puts the earlier one back and deletes the
 * file, so no test's keys reach the next.
 */
using System.Collections.Generic;
using System.Linq;
using accelerlib;
using accelerlib.NetService;
using accelerlib.NetService.Model;
using Alampy.ManagedMmkv;

namespace tests
{
    /// <summary>
    /// The settings store is static: these tests run alone, each on a store of its own.
    /// </summary>
    [CollectionDefinition("settings store", DisableParallelization = true)]
    public class SettingsStoreCollection
    {
    }

    [Collection("settings store")]
    public sealed class AccelerlibTests : IDisposable
    {
        /// <summary>
        /// A new GUID for each test instance gives each test its own file, so stored keys do not
        /// carry over between tests.
        /// </summary>
        readonly string path = Path.Combine(Path.GetTempPath(), "accelerlib-tests-" + Guid.NewGuid().ToString("N") + ".json");
        /// <summary>
        /// Field initialisers run before the constructor body, so this captures the store that was
        /// active before the test swapped in its own.
        /// </summary>
        readonly Mmkv before = OPNetGlobalSetting.MK;

        public AccelerlibTests()
        {
            OPNetGlobalSetting.SetMmkv(new Mmkv(path));
        }

        public void Dispose()
        {
            OPNetGlobalSetting.SetMmkv(before);
            File.Delete(path);
        }

        [Fact]
        public void LastMessageIdRoundTripsThroughTheStore()
        {
            // last_msg_info holds a JSON list of rid and last_msg_id pairs; a rid missing from it
            // is expected to read as "0".
            OPNetGlobalSetting.MK.TrySet("last_msg_info", "[{\"rid\":\"7\",\"last_msg_id\":\"100\"}]");
            Assert.Equal("100", OPNetGlobalSetting.GetCurrentLastMsgID("7"));
            Assert.Equal("0", OPNetGlobalSetting.GetCurrentLastMsgID("8"));

            // Setting rid 8 twice must update its one entry in place: the file is expected to hold
            // 7:100 then 8:6, not two entries for 8.
            OPNetGlobalSetting.SetCurrentLastMsgID("8", "5");
            OPNetGlobalSetting.SetCurrentLastMsgID("8", "6");

            // A second Mmkv on the same path shows what was written to the file, not what the
            // shared instance holds in memory.
            var stored = SerializationHelper.ScriptDeserialize<List<LocalUserLastMsgInfo>>(new Mmkv(path).GetStringOrDefault("last_msg_info"));
            Assert.Equal(new[] { "7:100", "8:6" }, stored.Select(x => x.RID + ":" + x.LastMsgID));
        }

        [Fact]
        public void LocalMessagesMergeByIdAndDropExpiredOnRead()
        {
            // Message 1 expires a day from now and message 2 at Unix second 1000, long past, so
            // only message 2 should drop on read.
            var future = DateTimeOffset.UtcNow.AddDays(1).ToUnixTimeSeconds().ToString();
            OPNetGlobalSetting.SetCurrentUserLocalMsgs("7", new List<UserMessageInfo> { new UserMessageInfo { ID = "1", EndTime = future }, new UserMessageInfo { ID = "2", EndTime = "1000" } });
            // This repeats ID 1 with a Title and adds ID 3; the assertions expect message 1 kept
            // as first saved, with no Title, and 3 appended.
            OPNetGlobalSetting.SetCurrentUserLocalMsgs("7", new List<UserMessageInfo> { new UserMessageInfo { ID = "1", Title = "again" }, new UserMessageInfo { ID = "3" } });

            // Reopening the file as a new store makes the read come from disk rather than from any
            // in-memory cache.
            OPNetGlobalSetting.SetMmkv(new Mmkv(path));
            var msgs = OPNetGlobalSetting.GetCurrentUserLocalMsgs("7");

            Assert.Equal(new[] { "1", "3" }, msgs.Select(m => m.ID));
            Assert.Null(msgs[0].Title);
            // A rid with nothing stored gives an empty list rather than null.
            Assert.Empty(OPNetGlobalSetting.GetCurrentUserLocalMsgs("8"));
        }

        [Fact]
        public void SavingLocalMessagesBeforeAnyReadKeepsOtherUsersStoredMessages()
        {
            // a cache read empty, as at a start, and user 21's messages stored by an earlier run
            OPNetGlobalSetting.MK.TrySet("user_msgs", "[]");
            // This read loads the empty list into the cache before the raw value is replaced
            // behind it.
            OPNetGlobalSetting.GetCurrentUserLocalMsgs("21");
            OPNetGlobalSetting.MK.TrySet("user_msgs", "[{\"rid\":\"21\",\"msg_list\":[{\"id\":\"4\"}]}]");

            // Saving for user 22 must not write back only the stale cached list: the assertions
            // expect 21's stored message to survive beside 22's.
            OPNetGlobalSetting.SetCurrentUserLocalMsgs("22", new List<UserMessageInfo> { new UserMessageInfo { ID = "3" } });

            Assert.Equal(new[] { "4" }, OPNetGlobalSetting.GetCurrentUserLocalMsgs("21").Select(m => m.ID));
            Assert.Equal(new[] { "3" }, OPNetGlobalSetting.GetCurrentUserLocalMsgs("22").Select(m => m.ID));
        }

        [Fact]
        public void ClearTokenLogsOut()
        {
            OPNetGlobalSetting.MK.TrySet("token", "abc");
            OPNetGlobalSetting.SetOPUserID(5);
            Assert.Equal("abc", OPNetBase.Token);

            // ClearToken is expected to empty the token, zero the user id in memory and write 0 to
            // user_rid in the file.
            OPNetGlobalSetting.ClearToken();

            Assert.Equal("", OPNetBase.Token);
            Assert.Equal(0, OPNetGlobalSetting.UserID);
            // The default of -1 tells a stored 0 apart from a missing key.
            Assert.Equal(0, new Mmkv(path).GetInt32OrDefault("user_rid", -1));
        }
    }
}
