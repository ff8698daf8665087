namespace ELBELIA.Alta.Map
{
    /// <summary>
    /// Value types a map column can hold.
    /// </summary>
    public enum DataType
    {
        Int,
        Float,
        DateTime,
        String
    }
}
