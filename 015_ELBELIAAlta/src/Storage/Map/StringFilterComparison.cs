namespace ELBELIA.Alta.Storage.Map
{
    /// <summary>
    /// How a filter or name is compared with stored text.
    /// </summary>
    public enum StringFilterComparison
    {
        IsExactly,
        Contains,
        BeginsWith,
        Equals,
        OrdinalCaseSensitive
    }
}
