namespace accelerlib.NetService
{
    /// <summary>
    /// Request body: ids of several games, joined with commas.
    /// </summary>
    public class OPGetBatchGameBody
    {
        public string ids { get; set; }

        public OPGetBatchGameBody(string ids)
        {
            this.ids = ids;
        }
    }

    /// <summary>
    /// Request body: feedback form.
    /// </summary>
    public class OPFeedBackBody
    {
        public int type { get; set; }
        public string content { get; set; }
        public string extraInfo { get; set; }
        public string contactInfo { get; set; }
        public string proxyIp { get; set; }
        public string proxyPort { get; set; }
        public string logPath { get; set; }

        public OPFeedBackBody(int type, string content, string extraInfo, string contactInfo, string proxyIp, string proxyPort, string logPath)
        {
            this.type = type;
            this.content = content;
            this.extraInfo = extraInfo;
            this.contactInfo = contactInfo;
            this.proxyIp = proxyIp;
            this.proxyPort = proxyPort;
            this.logPath = logPath;
        }
    }

    /// <summary>
    /// Request body: one game's detail.
    /// </summary>
    public class OPGetGameDetailBody
    {
        public string gameId { get; set; }

        public OPGetGameDetailBody(string gameId)
        {
            this.gameId = gameId;
        }
    }

    /// <summary>
    /// Request body: game search by word, paged.
    /// </summary>
    public class OPGameSearchBody
    {
        public string word { get; set; }
        public int page { get; set; }
        public int pageSize { get; set; }

        public OPGameSearchBody(string word, int page, int pageSize)
        {
            this.word = word;
            this.page = page;
            this.pageSize = pageSize;
        }
    }

    /// <summary>
    /// Request body: one page of a game tab.
    /// </summary>
    public class OPGetGameTabDetailBody
    {
        public int page { get; set; }
        public int size { get; set; }

        public OPGetGameTabDetailBody(int page, int size)
        {
            this.page = page;
            this.size = size;
        }
    }

    /// <summary>
    /// Request body: one page of the platform tab of one platform.
    /// </summary>
    public class OPGetGameTabPlatformDetailBody
    {
        public int page { get; set; }
        public int size { get; set; }
        public string platform { get; set; }

        public OPGetGameTabPlatformDetailBody(int page, int size, string platform)
        {
            this.page = page;
            this.size = size;
            this.platform = platform;
        }
    }

    /// <summary>
    /// Request body: device facts of the device-init call (PascalCase keys, as the JF twin sends them).
    /// </summary>
    public class OPGetDeviceIDBaseBody
    {
        public string UserOsInfo { get; set; }
        public string SystemInfo { get; set; }
        public int Version { get; set; }
        public string VersionName { get; set; }
        public int Channel { get; set; }
        public int Subchid { get; set; }
        public int Prjid { get; set; }
        public string Deviceid { get; set; }
        public string MachineCode { get; set; }

        public OPGetDeviceIDBaseBody(string UserOsInfo, string SystemInfo, int Version, string VersionName, int Channel, int Subchid, int Prjid, string Deviceid, string MachineCode)
        {
            this.UserOsInfo = UserOsInfo;
            this.SystemInfo = SystemInfo;
            this.Version = Version;
            this.VersionName = VersionName;
            this.Channel = Channel;
            this.Subchid = Subchid;
            this.Prjid = Prjid;
            this.Deviceid = Deviceid;
            this.MachineCode = MachineCode;
        }
    }

    /// <summary>
    /// Request body: nodes of one game area.
    /// </summary>
    public class OPGetGameNodeBody
    {
        public string gameId { get; set; }
        public string area { get; set; }

        public OPGetGameNodeBody(string gameId, string area)
        {
            this.gameId = gameId;
            this.area = area;
        }
    }

    /// <summary>
    /// Request body: nodes of one game area, with the node chosen last time.
    /// </summary>
    public class OPGetGameNodeBodyEx
    {
        public string gameId { get; set; }
        public string area { get; set; }
        public string storeProxyId { get; set; }

        public OPGetGameNodeBodyEx(string gameId, string area, string storeProxyId)
        {
            this.gameId = gameId;
            this.area = area;
            this.storeProxyId = storeProxyId;
        }
    }

    /// <summary>
    /// Request body: register/password status of a phone number.
    /// </summary>
    public class OPGetUserStatusPostBody
    {
        public string uid { get; set; }

        public OPGetUserStatusPostBody(string uid)
        {
            this.uid = uid;
        }
    }

    /// <summary>
    /// Request body: user info check; td is the AES-encrypted timestamp.
    /// </summary>
    public class OPGetUserInfoBody
    {
        public string td { get; set; }

        public OPGetUserInfoBody(string td)
        {
            this.td = td;
        }
    }

    /// <summary>
    /// Request body: notice list filter.
    /// </summary>
    public class OPNoticeListBody
    {
        public int isVip { get; set; }
        public int type { get; set; }
        public string systemInfo { get; set; }

        public OPNoticeListBody(int isVip, int type, string systemInfo)
        {
            this.isVip = isVip;
            this.type = type;
            this.systemInfo = systemInfo;
        }
    }

    /// <summary>
    /// Request body: real-name verification.
    /// </summary>
    public class OPRealnameBody
    {
        public string name { get; set; }
        public string id { get; set; }

        public OPRealnameBody(string name, string id)
        {
            this.name = name;
            this.id = id;
        }
    }

    /// <summary>
    /// Request body: SMS code request; type is an OPSMSTYPE value.
    /// </summary>
    public class OPSendSMSMobileBody
    {
        public string mobile { get; set; }
        public int type { get; set; }

        public OPSendSMSMobileBody(string mobile, int type)
        {
            this.mobile = mobile;
            this.type = type;
        }
    }

    /// <summary>
    /// Request body: CDK redeem.
    /// </summary>
    public class OPSubmitCdkeyBody
    {
        public string cdkey { get; set; }

        public OPSubmitCdkeyBody(string cdkey)
        {
            this.cdkey = cdkey;
        }
    }

    /// <summary>
    /// Request body: local game match: shortcut names joined with commas, platform games as JSON text.
    /// </summary>
    public class OPLocalGameBody
    {
        public string shortcuts { get; set; }
        public string platforms { get; set; }

        public OPLocalGameBody(string shortcuts, string platforms)
        {
            this.shortcuts = shortcuts;
            this.platforms = platforms;
        }
    }

    /// <summary>
    /// Request body: extended local game match, sent as JSON (games is always empty).
    /// </summary>
    public class OPLocalGameBodyEx
    {
        public string[] games { get; set; }
        public string shortcuts { get; set; }
        public string platforms { get; set; }

        public OPLocalGameBodyEx(string[] games, string shortcuts, string platforms)
        {
            this.games = games;
            this.shortcuts = shortcuts;
            this.platforms = platforms;
        }
    }
}
