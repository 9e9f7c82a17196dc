namespace accelerlib.NetService.Model
{
    /// <summary>
    /// Marks the remark payload types a user message can carry (RemarkNotify, RemarkUserRelate).
    /// </summary>
    public interface IRemarkData
    {
    }
}
