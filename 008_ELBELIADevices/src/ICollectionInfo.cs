namespace ELBELIA.Devices
{
    /// <summary>
    /// How a plot collector names and pictures its collecting (the harvest button's label and image).
    /// </summary>
    public interface ICollectionInfo
    {
        string CollectionVerbage { get; }

        string CollectionImagePath { get; }
    }
}
