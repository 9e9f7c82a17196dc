namespace accelerlib.NetService.Enum
{
    /// <summary>
    /// Notice list kind, sent to the back end as its integer value.
    /// </summary>
    public enum NoticeType
    {
        Top = 0,

        CN_HOMEPAGE_AD_NOTICE = 1,

        CN_HOME_NOTICE = 2
    }
}
