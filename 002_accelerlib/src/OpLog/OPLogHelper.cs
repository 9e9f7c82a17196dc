/*
 * Turns analytics events into one JSON post per batch and keeps failed batches for later. The
 * public entry points all lead to PostOpLogsWait, which calls Send and, on failure, Keep. A send
 * that gets through, or an empty batch, then starts Retry, which empties the shared retryList and
 * feeds each kept batch back through Send and Keep. retryList is the only shared state and is
 * touched only under a lock on itself.
 */
using accelerlib.NetService;
using accelerlib.NetService.Model;
using accelerlib.OpLog.Model;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace accelerlib.OpLog
{
    /// <summary>
    /// Posts analytics events as a VoRequestBody (JSON) to BIConfig.Instance.Host. A post that
    /// fails is kept, grouped per user (RetryEntity.UserInfoEquals), and sent again after the next
    /// post that gets through. Nothing here throws into the caller.
    /// </summary>
    public static class OPLogHelper
    {
        /// <summary>
        /// One client is shared by every post, and a send that takes longer than ten seconds counts
        /// as failed.
        /// </summary>
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        /// <summary>
        /// Holds at most one entry per user, matched by UserInfoEquals, and is read and written
        /// only under a lock on this list.
        /// </summary>
        static readonly List<RetryEntity> retryList = new List<RetryEntity>();

        public static void PostOpLog(VoEvent e, OPUserInfo user = null)
        {
            // The task is dropped, so the caller neither waits nor sees the outcome;
            // PostOpLogsWait catches its own exceptions.
            _ = PostOpLogsWait(new List<VoEvent> { e }, user, false);
        }

        public static void PostOpLogs(List<VoEvent> events, OPUserInfo user = null)
        {
            _ = PostOpLogsWait(events, user, false);
        }

        public static Task PostOpLogWait(VoEvent e, OPUserInfo user = null)
        {
            return PostOpLogsWait(new List<VoEvent> { e }, user, false);
        }

        /// <summary>
        /// Sends the events; with flush the kept events are resent before the task ends (used
        /// before exit), otherwise in the background.
        /// </summary>
        public static async Task PostOpLogsWait(List<VoEvent> events, OPUserInfo user, bool flush)
        {
            try
            {
                // Null events are dropped and a null list becomes empty. An empty list skips the
                // send but still runs Retry, so PostOpLogs(null) only resends kept batches.
                var list = events?.Where(x => x != null).ToList() ?? new List<VoEvent>();
                if (list.Count > 0 && !await Send(list, user).ConfigureAwait(false))
                {
                    // The failed batch is kept and the method returns, so kept batches are resent
                    // only after a post that succeeds.
                    Keep(list, user);
                    return;
                }
                // Retry starts at once; without flush its task is not awaited and keeps running
                // after this method returns.
                var retry = Retry();
                if (flush)
                {
                    await retry.ConfigureAwait(false);
                }
            }
            catch (Exception e)
            {
                Log.Logger.Error(e, nameof(PostOpLogsWait));
            }
        }

        static async Task Retry()
        {
            List<RetryEntity> pending;
            lock (retryList)
            {
                // Copying and clearing under the lock means a second Retry cannot take the same
                // batches, and events kept meanwhile collect in the emptied list.
                pending = retryList.ToList();
                retryList.Clear();
            }
            foreach (var item in pending)
            {
                if (!await Send(item.Events, item.oPUserInfo).ConfigureAwait(false))
                {
                    // A batch that fails again goes back through Keep and merges with anything
                    // kept for the same user in the meantime.
                    Keep(item.Events, item.oPUserInfo);
                }
            }
        }

        static void Keep(List<VoEvent> events, OPUserInfo user)
        {
            lock (retryList)
            {
                var item = retryList.FirstOrDefault(x => x.UserInfoEquals(user));
                if (item == null)
                {
                    // The list is copied, so the entry does not share the caller's list object.
                    retryList.Add(new RetryEntity { oPUserInfo = user, Events = new List<VoEvent>(events) });
                }
                else
                {
                    item.Events.AddRange(events);
                }
            }
        }

        static async Task<bool> Send(List<VoEvent> events, OPUserInfo user)
        {
            try
            {
                var config = BIConfig.Instance;
                var device_id = AppHelper.GetDeviceId();
                // A user with a nonzero Rid is sent as UserIDTag followed by the Rid. A null user
                // or an Rid of 0 falls back to the device id in both fields.
                var body = new VoRequestBody
                {
                    user = new VoUser
                    {
                        user_unique_id = user != null && user.Rid != 0 ? config.UserIDTag + user.Rid : device_id,
                        device_id = device_id
                    },
                    header = new VoHeader
                    {
                        app_name = config.AppName,
                        app_channel = OPNetGlobalSetting.AppChannelName,
                        app_version = OPNetGlobalSetting.AppVer,
                        os_name = "windows",
                        os_version = OSHelper.GetOSVersionAndCaption()
                    },
                    events = events
                };
                using var request = new HttpRequestMessage(HttpMethod.Post, config.Host)
                {
                    Content = new StringContent(body.GetSerialization(Formatting.None), Encoding.UTF8, "application/json")
                };
                request.Headers.Add("AppKey", config.AppKey);
                using var response = await client.SendAsync(request).ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    Log.Logger.Warning($"oplog post failed {(int)response.StatusCode}");
                }
                // Any non-success status or any exception counts as a failure, and the caller then
                // keeps the batch.
                return response.IsSuccessStatusCode;
            }
            catch (Exception e)
            {
                Log.Logger.Warning($"oplog post failed: {e.Message}");
                return false;
            }
        }
    }
}
