using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Http;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using Serilog;

namespace accelerlib.NetService
{
    /// <summary>
    /// A shared map of per-key wait handles that callers use to coordinate downloads. Nothing in
    /// this class adds or removes entries.
    /// </summary>
    public static class DownloadManager
    {
        public static ConcurrentDictionary<string, ManualResetEvent> FileLocks = new ConcurrentDictionary<string, ManualResetEvent>();
    }

    [SupportedOSPlatform("windows")]
    public class NetDowload
    {
        public string Path { get; protected set; }
        public System.IO.Stream Stream { get; protected set; }
        /// <summary>
        /// Starts true and becomes false only when Fire catches an exception.
        /// </summary>
        public bool Result { get; protected set; } = true;

        public NetDowload(string path)
        {
            Path = path;
        }

        /// <summary>
        /// Has no body. Subclasses provide async behaviour.
        /// </summary>
        public virtual async Task FireAsync()
        {
            
        }

        /// <summary>
        /// Downloads the whole response into memory and exposes it as a MemoryStream. On failure
        /// the error is logged and Stream stays unset.
        /// </summary>
        public virtual void Fire()
        {
            try
            {
                WebClient myWebClient = new WebClient();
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
}
