// Stand-in for Alampy.ManagedMmkv (a managed wrapper of the MMKV native key/value store):
// a thread-safe key/value store kept in one JSON file, with only the members the client calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Alampy.ManagedMmkv
{
    /// <summary>
    /// A plain property here, not a dependency property as in Hardcodet's TaskbarIcon, so it cannot
    /// be the target of a binding or a style setter, though a literal value set in XAML still
    /// works.
    /// </summary>
    public class Mmkv : IDisposable
    {
        readonly object sync = new object();
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        readonly string filePath;

        /// <summary>
        /// Opens (or creates) the store kept in the given file; a file that cannot be read starts empty.
        /// </summary>
        public Mmkv(string filePath)
        {
            this.filePath = filePath;
            if (!File.Exists(filePath))
            {
                return;
            }
            try
            {
                // The store is read as one JSON object, while MMKV's own files are a binary
                // memory-mapped format, so a file written by the real library fails to parse here
                // and the store opens empty.
                var stored = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(filePath));
                foreach (var kv in stored ?? new Dictionary<string, JsonElement>())
                {
                    switch (kv.Value.ValueKind)
                    {
                        case JsonValueKind.String:
                            values[kv.Key] = kv.Value.GetString();
                            break;
                        case JsonValueKind.True:
                        case JsonValueKind.False:
                            values[kv.Key] = kv.Value.GetBoolean();
                            break;
                        case JsonValueKind.Number:
                            values[kv.Key] = kv.Value.GetInt32();
                            break;
                    }
                }
            }
            catch (Exception)
            {
                values.Clear();
            }
        }

        public bool TrySet(string key, string value) => Store(key, value ?? "");
        public bool TrySet(string key, bool value) => Store(key, value);
        public bool TrySet(string key, int value) => Store(key, value);

        public void Set(string key, string value) => Store(key, value ?? "");
        public void Set(string key, bool value) => Store(key, value);
        public void Set(string key, int value) => Store(key, value);

        public bool TryGetString(string key, out string value) => TryGet(key, out value);
        public bool TryGetBoolean(string key, out bool value) => TryGet(key, out value);
        public bool TryGetInt32(string key, out int value) => TryGet(key, out value);

        public string GetStringOrDefault(string key, string defaultValue = "") => TryGet(key, out string v) ? v : defaultValue;
        public bool GetBooleanOrDefault(string key, bool defaultValue = false) => TryGet(key, out bool v) ? v : defaultValue;
        public int GetInt32OrDefault(string key, int defaultValue = 0) => TryGet(key, out int v) ? v : defaultValue;

        public bool Remove(string key)
        {
            lock (sync)
            {
                return values.Remove(key) && Save();
            }
        }

        public void Clear()
        {
            lock (sync)
            {
                values.Clear();
                Save();
            }
        }

        public void Dispose()
        {
            lock (sync)
            {
                Save();
            }
        }

        bool Store(string key, object value)
        {
            lock (sync)
            {
                values[key] = value;
                return Save();
            }
        }

        bool TryGet<T>(string key, out T value)
        {
            lock (sync)
            {
                if (values.TryGetValue(key, out var v) && v is T t)
                {
                    value = t;
                    return true;
                }
            }
            value = default;
            return false;
        }

        /// <summary>
        /// Each write rewrites the whole store as JSON into a .tmp file and moves it over the real
        /// one, while MMKV appends the change to its memory-mapped file.
        /// </summary>
        bool Save()
        {
            try
            {
                var dir = Path.GetDirectoryName(Path.GetFullPath(filePath));
                Directory.CreateDirectory(dir);
                var tmp = filePath + ".tmp";
                File.WriteAllText(tmp, JsonSerializer.Serialize(values));
                File.Move(tmp, filePath, true);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
