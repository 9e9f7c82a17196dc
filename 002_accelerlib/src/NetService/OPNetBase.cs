using accelerlib.NetService.Model;
using accelerlib.OPRespose.Model;
using RestSharp;
using Serilog;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace accelerlib.NetService
{
    /// <summary>
    /// Base of every back-end call: a subclass sets Path and Method and supplies the body or the
    /// query; Fire sends it synchronously, keeps the reply in CurrentRespose and the envelope in
    /// OPRes, and hands a parsed envelope to ProcessData. Failures are logged, never thrown.
    /// </summary>
    public class OPNetBase
    {
        public delegate void HttpError(HttpErrorEventArgs e);

        /// <summary>
        /// Raised for every reply with a non-success HTTP status (a 401 on a token-bound call
        /// means the token is no longer accepted).
        /// </summary>
        public static event HttpError HttpErrorEvent;

        /// <summary>
        /// Base address of the back end; Path is appended to it.
        /// </summary>
        public static string Host { get; set; } = "https://api-pc.gameservice.example";

        /// <summary>
        /// Fixed back-end address of the calls that ignore Host (device init, extended local-game
        /// search).
        /// </summary>
        public static string FixedHost { get; set; } = "https://api-pc.gameservice.example";

        /// <summary>
        /// Address of the user message list service.
        /// </summary>
        public static string MessageHost { get; set; } = "https://svc-pc.gamespeed.example";

        /// <summary>
        /// Address of the user message list service of the JF back end.
        /// </summary>
        public static string JFMessageHost { get; set; } = "https://svc-pc.accelerator.example";

        /// <summary>
        /// Key of the AES-encrypted time/td fields; the back end uses the same key.
        /// </summary>
        public static string AesKey { get; set; } = "op-pc-aes-key-16";

        /// <summary>
        /// Header that carries the device facts (Base64 of the OPDeviceHeader JSON).
        /// </summary>
        public const string DeviceHeader = "device";

        static readonly RestClient client = new RestClient(new RestClientOptions { ThrowOnAnyError = false });

        /// <summary>
        /// The stored token, read from the settings store on each use ("" when none).
        /// </summary>
        public static string Token
        {
            get
            {
                if (OPNetGlobalSetting.MK != null && OPNetGlobalSetting.MK.TryGetString("token", out var token))
                {
                    return token ?? "";
                }
                return "";
            }
        }

        protected static void UpdateToken(string token)
        {
            OPNetGlobalSetting.MK?.TrySet("token", token ?? "");
        }

        public string Path { get; protected set; }
        public Method Method { get; protected set; }
        public RestResponse CurrentRespose { get; private set; }
        public OPNetResposeBase OPRes { get; private set; }
        public WebExceptionStatus WebExceptionStatusCode { get; private set; } = WebExceptionStatus.Success;

        /// <summary>
        /// Marks a call bound to the logged-in user.
        /// </summary>
        protected bool CheckToken { get; set; }
        protected bool NeedDeviceID { get; set; } = true;

        /// <summary>
        /// Timeout in milliseconds.
        /// </summary>
        protected int TimeOut { get; set; } = 10000;
        protected string ContentType { get; set; } = "application/x-www-form-urlencoded";

        public OPNetBase()
        {
        }

        public virtual object GetPostBody()
        {
            return null;
        }

        public virtual Dictionary<string, string> GetParameters()
        {
            return null;
        }

        public virtual string GetFullPath(string host = "")
        {
            return (host == "" ? Host : host).TrimEnd('/') + Path;
        }

        protected virtual void ProcessData(OPNetResposeBase res)
        {
        }

        public void Fire()
        {
            RestRequest request = null;
            CurrentRespose = null;
            OPRes = null;
            WebExceptionStatusCode = WebExceptionStatus.Success;
            try
            {
                request = new RestRequest(GetFullPath(Host), Method) { Timeout = TimeSpan.FromMilliseconds(TimeOut) };
                var parameters = GetParameters();
                if (parameters != null)
                {
                    foreach (var p in parameters)
                    {
                        request.AddQueryParameter(p.Key, p.Value);
                    }
                }
                var token = Token;
                if (!string.IsNullOrEmpty(token))
                {
                    request.AddHeader(OPNetGlobalSetting.TokenKey ?? "access-token", token);
                }
                if (NeedDeviceID)
                {
                    request.AddHeader(DeviceHeader, GetDeviceHeader());
                }
                if (Method != Method.Get)
                {
                    var body = GetPostBody();
                    if (body is string raw)
                    {
                        request.AddStringBody(raw, "text/plain");
                    }
                    else if (body != null && ContentType.Contains("json"))
                    {
                        request.AddStringBody(SerializationHelper.GetSerialization(body), ContentType);
                    }
                    else if (body != null)
                    {
                        request.AddObject(body);
                    }
                }

                CurrentRespose = client.Execute(request);
                WebExceptionStatusCode = GetWebExceptionStatus(CurrentRespose);
                if (CurrentRespose.StatusCode != 0 && !CurrentRespose.IsSuccessStatusCode)
                {
                    Log.Warning($"http {(int)CurrentRespose.StatusCode} {request.Resource}");
                    HttpErrorEvent?.Invoke(new HttpErrorEventArgs(CurrentRespose.StatusCode, Path, request.Resource, CurrentRespose.ErrorMessage));
                }
                else if (CurrentRespose.IsSuccessStatusCode)
                {
                    OPRes = SerializationHelper.ScriptDeserialize<OPNetResposeBase>(CurrentRespose.Content);
                    if (OPRes != null)
                    {
                        ProcessData(OPRes);
                    }
                }
                else
                {
                    Log.Warning($"{request.Resource} {CurrentRespose.ResponseStatus} {CurrentRespose.ErrorMessage}");
                }
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, GetType().Name + " " + Path);
                CurrentRespose ??= new RestResponse(request ?? new RestRequest()) { ResponseStatus = ResponseStatus.Error, ErrorException = ex, ErrorMessage = ex.Message };
            }
        }

        static WebExceptionStatus GetWebExceptionStatus(RestResponse res)
        {
            switch (res.ResponseStatus)
            {
                case ResponseStatus.TimedOut:
                    return WebExceptionStatus.Timeout;
                case ResponseStatus.Aborted:
                    return WebExceptionStatus.RequestCanceled;
                case ResponseStatus.Error:
                    for (var e = res.ErrorException; e != null; e = e.InnerException)
                    {
                        if (e is SocketException se && (se.SocketErrorCode == SocketError.HostNotFound || se.SocketErrorCode == SocketError.NoData))
                        {
                            return WebExceptionStatus.NameResolutionFailure;
                        }
                    }
                    return WebExceptionStatus.ConnectFailure;
                default:
                    return WebExceptionStatus.Success;
            }
        }

        static string GetDeviceHeader()
        {
            var header = new OPDeviceHeader
            {
                vc = OPNetGlobalSetting.AppVerNumber,
                vn = OPNetGlobalSetting.AppVer,
                chid = OPNetGlobalSetting.AppChannel,
                chidname = OPNetGlobalSetting.AppChannelName,
                scchidname = OPNetGlobalSetting.SecondAppChannelName,
                ochid = OPNetGlobalSetting.OriginalChannelName,
                rid = OPNetGlobalSetting.UserID,
                product = OPNetGlobalSetting.Product,
                productId = OPNetGlobalSetting.ProductId,
                deviceId = AppHelper.GetDeviceId()
            };
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(SerializationHelper.GetSerialization(header)));
        }
    }

    public class HttpErrorEventArgs : EventArgs
    {
        public HttpStatusCode StatusCode { get; }
        public string Path { get; }
        public string Url { get; }
        public string ErrorMessage { get; }

        public HttpErrorEventArgs(HttpStatusCode statusCode, string path, string url, string errorMessage)
        {
            StatusCode = statusCode;
            Path = path;
            Url = url;
            ErrorMessage = errorMessage;
        }
    }
}
