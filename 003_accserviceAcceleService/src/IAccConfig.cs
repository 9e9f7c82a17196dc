namespace accservice.AcceleService
{
    /// <summary>
    /// Settings handed to an IAccService's Start; each backend casts it to its own config type.
    /// </summary>
    public interface IAccConfig
    {
    }
}
