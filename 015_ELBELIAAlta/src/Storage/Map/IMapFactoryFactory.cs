namespace ELBELIA.Alta.Storage.Map
{
    /// <summary>
    /// Hands out a map factory with the map file types registered.
    /// </summary>
    public interface IMapFactoryFactory
    {
        IMapFactory CreateMapFactory();
    }
}
