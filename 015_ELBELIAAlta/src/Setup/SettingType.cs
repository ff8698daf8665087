namespace ELBELIA.Alta.Setup
{
    /// <summary>
    /// The kind of editor a device setting is shown with.
    /// </summary>
    public enum SettingType
    {
        Generic,
        Boolean,
        Date,
        Decimal,
        Numeric,
        PickList,
        Text
    }
}
