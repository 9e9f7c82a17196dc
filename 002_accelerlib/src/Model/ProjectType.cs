namespace accelerlib.Model
{
    /// <summary>
    /// The product line the client runs as; OPNetGlobalSetting.OPSettingIni defaults to op.
    /// </summary>
    public enum ProjectType
    {
        op = 0
    }
}
