namespace ELBELIA.Plugins
{
    /// <summary>
    /// The host's view model factory, to which plugins add their own factories.
    /// </summary>
    public interface IPluginHostViewModelFactory
    {
        void AddPluginFactory(IPluginViewModelFactory factory);
    }
}
