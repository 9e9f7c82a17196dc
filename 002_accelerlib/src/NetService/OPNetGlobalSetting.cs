/*
 * Holds process-wide app and user settings as static state and keeps user data in an Mmkv store.
 * OPSettingIni fills the app, channel, product, source, project and token key values. SetMmkv
 * hands in the store and must run before any method that uses MK, since each one calls it
 * directly. Per-user last message ids and message lists live in static caches and are written back
 * as JSON under "last_msg_info" and "user_msgs".
 */
using Alampy.ManagedMmkv;

using accelerlib.Model;

using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using System.Security.Cryptography;

namespace accelerlib.NetService
{
    public static class OPNetGlobalSetting
    {
        /// <summary>
        /// Per-user last message ids. GetCurrentLastMsgID loads this from "last_msg_info" only
        /// while the list is empty, and SetCurrentLastMsgID writes it back in full after each
        /// change.
        /// </summary>
        static List<Model.LocalUserLastMsgInfo>? currentLocalUserLastMsgInfos = new List<Model.LocalUserLastMsgInfo>();
        public static string AppVer { get; private set; }
        public static int UserID { get; private set; }
        public static int AppVerNumber { get; private set; }
        public static int AppChannel { get; private set; }
        public static string AppChannelName { get; private set; }

        public static string SecondAppChannelName { get; private set; }
        public static string OriginalChannelName { get; private set; }
        public static string Product { get; private set; }
        public static int ProductId { get; private set; }
        public static string Source { get; private set; }
        public static ProjectType ProjectType { get; private set; }
        public static Mmkv? MK { get; private set; }
        public static string TokenKey { get; private set; }

        /// <summary>
        /// This method only stores its arguments and never touches MK, so it may run before
        /// SetMmkv.
        /// </summary>
        public static void OPSettingIni(string appver, string product, int app_channel = 1, int app_ver_number = 1, int user_id = 0, int productId = 67, string channel_name = "", string second_channel_name = "", string original_channel_name = "", ProjectType projectType = ProjectType.op, string source = "6", string tokenKey = "access-token")
        {
            AppVer = appver;
            UserID = user_id;
            AppVerNumber = app_ver_number;
            AppChannel = app_channel;
            Product = product;
            ProductId = productId;
            AppChannelName = channel_name;
            SecondAppChannelName = second_channel_name;
            OriginalChannelName = original_channel_name;
            ProjectType = projectType;
            Source = source;
            TokenKey = tokenKey;
        }

        public static bool GetRememberAccountStatus()
        {
            // Returns true while nothing has been stored under this key.
            return MK.GetBooleanOrDefault("remember_user_status", true);
        }

        public static void SetRememberAccountStatus(bool status)
        {
            MK.TrySet("remember_user_status", status);
        }

        public static void SetOPUserID(int user_id)
        {
            UserID = user_id;
            MK.TrySet("user_rid", user_id);
        }

        public static void ClearLocalUserInfo()
        {
            MK.TrySet("user_id", "");
            MK.TrySet("user_pw", "");
        }

        public static void ClearToken()
        {
            MK.TrySet("token", "");
            // Resetting through SetOPUserID also writes 0 under "user_rid", not only to the
            // in-memory UserID.
            SetOPUserID(0);
        }

        public static string GetCurrentLastMsgID(string user_id)
        {
            // The stored JSON is read on every call but parsed only while the cache is empty, so
            // later calls answer from the cache.
            MK.TryGetString("last_msg_info", out var data);
            // A null cache makes this false, so it is not reloaded and the lookup below falls
            // through to "0".
            if (currentLocalUserLastMsgInfos?.Any() == false)
            {
                currentLocalUserLastMsgInfos = SerializationHelper.ScriptDeserialize<List<Model.LocalUserLastMsgInfo>>(data);
            }

            // e.g. a cache holding RID "7" with LastMsgID "42" returns "42" for "7" and "0" for
            // "8".
            if (currentLocalUserLastMsgInfos?.Any(x => x.RID == user_id) == true)
            {
                var currentRidLastMsgInfo = currentLocalUserLastMsgInfos.FirstOrDefault(x => x.RID == user_id);
                if (currentRidLastMsgInfo != null)
                {
                    return currentRidLastMsgInfo.LastMsgID;
                }
            }
            return "0";
        }

        public static void SetCurrentLastMsgID(string user_id, string lastMsgID)
        {
            if (currentLocalUserLastMsgInfos == null)
            {
                currentLocalUserLastMsgInfos = new List<Model.LocalUserLastMsgInfo>();
            }

            // RemoveAll drops every entry for this user, so after the Add the user has exactly one
            // entry, holding the newest id.
            if (currentLocalUserLastMsgInfos.Any(id => id.RID == user_id))
            {
                currentLocalUserLastMsgInfos.RemoveAll(x => x.RID == user_id);
            }
            currentLocalUserLastMsgInfos.Add(new Model.LocalUserLastMsgInfo()
            {
                RID = user_id,
                LastMsgID = lastMsgID
            });
            MK.TrySet("last_msg_info", SerializationHelper.GetSerialization(currentLocalUserLastMsgInfos));
        }

        /// <summary>
        /// Cache shared by the get and set methods for local messages. While it is empty, the set
        /// method fills it from storage itself.
        /// </summary>
        static List<Model.LocalUsertMsgInfo> LocalUserMsgList = new List<Model.LocalUsertMsgInfo>();
        /// <summary>
        /// Each call that finds stored data replaces the whole cache with that data. The method
        /// returns the cached list object itself, so changes the caller makes reach the cache. With
        /// nothing stored, or no entry for the user, it returns a new empty list.
        /// </summary>
        public static List<Model.UserMessageInfo> GetCurrentUserLocalMsgs(string user_id)
        {
            MK.TryGetString("user_msgs", out string data);
            if (string.IsNullOrWhiteSpace(data) == false)
            {
                LocalUserMsgList = SerializationHelper.ScriptDeserialize<List<Model.LocalUsertMsgInfo>>(data);
                var item = LocalUserMsgList.Find(x => x.RID == user_id);
                if (item != null)
                {
                    // Expired messages are dropped from the cache only, not from storage. A
                    // message whose EndTime does not parse as a number is kept; one whose
                    // converted time is before DateTime.Now is removed.
                    item.Msgs.RemoveAll(x =>
                    {
                        if (long.TryParse(x.EndTime, out var end_time))
                        {
                            if (TimeHelper.GetDateTimeSeconds(end_time).CompareTo(DateTime.Now) < 0)
                            {
                                return true;
                            }
                        }
                        return false;
                    });
                    return item.Msgs;
                }
            }
            return new List<Model.UserMessageInfo>();
        }
        public static void SetCurrentUserLocalMsgs(string user_id, List<Model.UserMessageInfo> msgs)
        {
            // An empty cache has not read the stored messages yet; they are loaded first, so the
            // write below keeps every other user's.
            if (LocalUserMsgList?.Any() == false)
            {
                MK.TryGetString("user_msgs", out string stored);
                if (string.IsNullOrWhiteSpace(stored) == false)
                {
                    LocalUserMsgList = SerializationHelper.ScriptDeserialize<List<Model.LocalUsertMsgInfo>>(stored);
                }
            }
            if (LocalUserMsgList?.Any(x => x.RID == user_id) == false)
            {
                // The caller's list object itself becomes this user's entry.
                LocalUserMsgList.Add(new Model.LocalUsertMsgInfo() { RID = user_id, Msgs = msgs });
            }
            else
            {
                // Only messages with a new ID are appended, e.g. cached IDs 1 and 2 plus incoming
                // 2 and 3 leave 1, 2 and 3.
                msgs.ForEach(m =>
                {
                    if (LocalUserMsgList?.First(x => x.RID == user_id)?.Msgs.Any(c => c.ID == m.ID) == false)
                    {
                        LocalUserMsgList?.First(x => x.RID == user_id)?.Msgs.Add(m);
                    }
                });
            }
            // The whole cache, with every user's entry, replaces the stored "user_msgs" value.
            string data = SerializationHelper.GetSerialization(LocalUserMsgList);
            MK.TrySet("user_msgs", data);
        }

        public static void SetMmkv(Mmkv mk)
        {
            // The static caches are not cleared here, so data already read from an earlier store
            // stays cached.
            MK = mk;
        }
    }
}
