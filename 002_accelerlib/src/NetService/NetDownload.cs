/*
 * Downloads a URL into an in-memory Stream. NetDowload fetches it directly on every call, and
 * NetDowloadStore goes through a copy on disk. Result starts true and is set to false, with the
 * error logged, when the download fails; Stream is set only on success. For store downloads, the
 * shared FileLocks map lets the first caller for a local path download it while the others wait on
 * its event.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using Serilog;

namespace accelerlib.NetService
{
    public static class DownloadManager
    {
        /// <summary>
        /// Maps a local file path to the event of the download that is writing it. The entry exists
        /// only while that download runs.
        /// </summary>
        public static ConcurrentDictionary<string, ManualResetEvent> FileLocks = new ConcurrentDictionary<string, ManualResetEvent>();
    }

    [SupportedOSPlatform("windows")]
    public class NetDowload
    {
        public string Path { get; protected set; }
        public System.IO.Stream Stream { get; protected set; }
        /// <summary>
        /// Defaults to true, so a NetDowload that has never fired reports success.
        /// </summary>
        public bool Result { get; protected set; } = true;

        public NetDowload(string path)
        {
            Path = path;
        }

        public virtual async Task FireAsync()
        {
            
        }

        public virtual void Fire()
        {
            try
            {
                using WebClient myWebClient = new WebClient();
                // Blocks until the whole file is in memory, then the Stream wraps that byte array.
                byte[] myDataBuffer = myWebClient.DownloadData(Path);
                Stream = new System.IO.MemoryStream(myDataBuffer);
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, System.Reflection.MethodBase.GetCurrentMethod().Name);
                Result = false;
            }
        }
    }

    /// <summary>
    /// Download kept on disk: a URL is saved once under the store folder (inside the config
    /// folder) and read from there afterwards; a path to an existing file is used as it is.
    /// Concurrent downloads of one file wait for the first through DownloadManager.FileLocks.
    /// </summary>
    public class NetDowloadStore : NetDowload
    {
        /// <summary>
        /// One client is shared by all store downloads, and each request is limited to 30 seconds.
        /// </summary>
        static readonly HttpClient client = new HttpClient() { Timeout = TimeSpan.FromSeconds(30) };

        public string LocalPath { get; private set; }

        public NetDowloadStore(string url, string storePath, bool md5_save = false) : base(url)
        {
            // For an existing local file, LocalPath is that path itself and the file is only read,
            // never copied.
            if (File.Exists(url))
            {
                LocalPath = url;
                return;
            }
            // A string that is neither an existing file nor an absolute URI makes new Uri throw
            // here.
            var urlPath = new Uri(url).AbsolutePath;
            // With md5_save, the name is the MD5 of the full URL plus the extension of the URL
            // path, so URLs with the same file name do not collide. Otherwise the name is the last
            // path segment; for example, /a/b/icon.png gives icon.png.
            var name = md5_save ? EncryptHelper.GetMD5String(url) + System.IO.Path.GetExtension(urlPath) : System.IO.Path.GetFileName(urlPath);
            LocalPath = System.IO.Path.Combine(AppHelper.GetConfigPath(), storePath, name);
        }

        public override void Fire()
        {
            // Runs the async path on the thread pool and blocks until it finishes, so Fire also
            // waits for the download.
            Task.Run(FireAsync).GetAwaiter().GetResult();
        }

        public override async Task FireAsync()
        {
            try
            {
                if (!File.Exists(LocalPath))
                {
                    var mine = new ManualResetEvent(false);
                    // GetOrAdd returns either the event already registered for this path or ours.
                    // Only the caller whose event was stored does the download.
                    var current = DownloadManager.FileLocks.GetOrAdd(LocalPath, mine);
                    if (current != mine)
                    {
                        // A waiter blocks a pool thread for up to 60 seconds. If it times out, or
                        // the first download failed, the file may be missing; the read below then
                        // throws into the catch and sets Result to false.
                        await Task.Run(() => current.WaitOne(TimeSpan.FromSeconds(60))).ConfigureAwait(false);
                    }
                    else
                    {
                        try
                        {
                            var data = await client.GetByteArrayAsync(Path).ConfigureAwait(false);
                            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(LocalPath));
                            // Writing to a .tmp file and then moving it over LocalPath means a
                            // reader never sees a half-written file. It also means the File.Exists
                            // check above passes only for a complete file.
                            var tmp = LocalPath + ".tmp";
                            await File.WriteAllBytesAsync(tmp, data).ConfigureAwait(false);
                            File.Move(tmp, LocalPath, true);
                        }
                        finally
                        {
                            // This runs even when the download throws. The entry is removed before
                            // the event is signalled, so later callers check the file again
                            // instead of finding a finished event.
                            DownloadManager.FileLocks.TryRemove(LocalPath, out _);
                            mine.Set();
                        }
                    }
                }
                // The downloader and any waiters both end here, reading the file from disk into a
                // new MemoryStream.
                Stream = new System.IO.MemoryStream(await File.ReadAllBytesAsync(LocalPath).ConfigureAwait(false));
                Result = true;
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, System.Reflection.MethodBase.GetCurrentMethod().Name + " " + Path);
                Result = false;
            }
        }
    }
}
