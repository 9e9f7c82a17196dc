// Stand-in for the Qiniu object-storage SDK's form upload (Qiniu.Storage): posts the file with its
// upload token and key as a multipart form to the zone's upload address and hands back the
// storage service's reply.
using Qiniu.Http;
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace Qiniu.Storage
{
    /// <summary>
    /// Upload region: where uploads are posted.
    /// </summary>
    public class Zone
    {
        /// <summary>
        /// East China. Stand-in: its upload address is the environment variable QINIU_UPHOST
        /// (README: the back-end stand-in's /upload address).
        /// </summary>
        public static Zone ZoneCnEast => new Zone { UpHost = Environment.GetEnvironmentVariable("QINIU_UPHOST") ?? "" };

        public string UpHost { get; private set; }
    }

    public enum ChunkUnit
    {
        U2048K = 2048 * 1024
    }

    public class Config
    {
        public Zone Zone { get; set; }

        /// <summary>
        /// Scheme used when the upload address has none.
        /// </summary>
        public bool UseHttps { get; set; }

        public bool UseCdnDomains { get; set; }

        /// <summary>
        /// Block size of resumable uploads; a form upload sends the file whole.
        /// </summary>
        public ChunkUnit ChunkSize { get; set; } = ChunkUnit.U2048K;
    }

    /// <summary>
    /// Optional upload parameters.
    /// </summary>
    public class PutExtra
    {
    }

    public class FormUploader
    {
        private static readonly HttpClient Client = new HttpClient();
        private readonly Config config;

        public FormUploader(Config config)
        {
            this.config = config;
        }

        /// <summary>
        /// Code is the HTTP status and Text the reply body ({"key","hash"} on success); a failed
        /// post gives Code -1 and the error in Text.
        /// </summary>
        public async Task<HttpResult> UploadStream(Stream stream, string key, string token, PutExtra extra)
        {
            var url = config.Zone.UpHost;
            if (!url.Contains("://"))
                url = (config.UseHttps ? "https://" : "http://") + url;
            try
            {
                // field names quoted as form posts carry them (HttpClient leaves plain names bare)
                using var form = new MultipartFormDataContent
                {
                    { new StringContent(token), "\"token\"" },
                    { new StringContent(key), "\"key\"" },
                    { new StreamContent(stream), "\"file\"", key }
                };
                using var response = await Client.PostAsync(url, form).ConfigureAwait(false);
                return new HttpResult { Code = (int)response.StatusCode, Text = await response.Content.ReadAsStringAsync().ConfigureAwait(false) };
            }
            catch (Exception ex)
            {
                return new HttpResult { Code = -1, Text = ex.Message };
            }
        }
    }
}
