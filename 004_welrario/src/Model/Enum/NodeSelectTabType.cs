namespace welrario.Model.Enum
{
    /// <summary>
    /// Tabs of the node select window; area is 0.
    /// </summary>
    public enum NodeSelectTabType
    {
        area = 0,
        node,
    }
}
