/*
 * Serves as a plugin registry, a view factory and a file picker at once. It only answers service
 * lookups from the objects passed to its constructor. GetServices<T> wraps each constructor
 * argument that is a T in a PluginService<T> with a null plugin and returns a new list on every
 * call. The registered plugin and service collections are always empty. View members and the
 * remaining plugin members throw NotSupportedException, and every picker returns null, as if the
 * user had cancelled.
 */
using System.Collections.ObjectModel;
using DorneBex.Core.IO;
using DorneBex.Mvvm;
using ELBELIA.Devices;
using ELBELIA.Plugins;
using ELBELIA.Plugins.Hosting;
using ELBELIA.Plugins.Services;

namespace ELBELIA.Tests.Program.Maps;

/// <summary>
/// A plugin registry holding only the given enabled services, a view factory that makes no views and a
/// file picker the user cancels.
/// </summary>
internal sealed class ImportServiceRegistry(params object[] services) : IPluginRegistry, IViewFactory, IFilePickerService
{
    public event EventHandler<PluginRegistrationEventArgs>? PluginAdded;

    public event EventHandler<PluginServiceRegistrationEventArgs>? ServiceAdded;

    /// <summary>
    /// A new empty collection is built on every read, so these collections never reflect the
    /// constructor's services; only GetServices&lt;T&gt; sees those.
    /// </summary>
    public ReadOnlyCollection<IPlugin> RegisteredPlugins => new(new List<IPlugin>());

    public ReadOnlyCollection<IPluginService> RegisteredServices => new(new List<IPluginService>());

    /// <summary>
    /// Services are filtered by type alone. requireEnabledPlugin is ignored, and with no arguments
    /// the list is empty.
    /// </summary>
    public IList<IPluginService<T>> GetServices<T>(bool requireEnabledPlugin = false) where T : class
        => services.OfType<T>().Select(s => (IPluginService<T>)new PluginService<T>(null!, s)).ToList();

    public IPlugin<T> FindPluginByInterface<T>(T pluginInterface) where T : class, IEnableable => throw new NotSupportedException();

    public IPlugin FindPluginByInterface(object pluginInterface) => throw new NotSupportedException();

    public IList<IPlugin<T>> GetPlugins<T>(bool requireEnabledPlugin = false, bool requireLoadedPlugin = false) where T : class, IEnableable => throw new NotSupportedException();

    public IPluginService<T> FindServiceForPlugin<T>(IPlugin plugin) where T : class => throw new NotSupportedException();

    public IPluginService FindServiceForPlugin(IPlugin plugin) => throw new NotSupportedException();

    public IList<IPluginService<TService>> GetServices<TService>(IPlugin plugin) where TService : class => throw new NotSupportedException();

    public void RegisterPlugin<T>(IPlugin<T> plugin) where T : class, IEnableable => throw new NotSupportedException();

    public void RegisterService<T>(IPluginService<T> service) where T : class => throw new NotSupportedException();

    public IView GetViewForViewModel<TViewModel>() where TViewModel : IDisposable => throw new NotSupportedException();

    public IView GetViewForViewModel(Type viewModelType) => throw new NotSupportedException();

    public void Register<TViewModel, TView>() where TViewModel : IDisposable where TView : IView => throw new NotSupportedException();

    public void Register<TViewModel, TView>(Func<TView> creator) where TViewModel : IDisposable where TView : IView => throw new NotSupportedException();

    public IView CreateView<TView>() where TView : IView, new() => throw new NotSupportedException();

    /// <summary>
    /// A null path stands for a cancelled picker, so callers that ask for a file get nothing to
    /// read or write.
    /// </summary>
    public Task<FilePath> PickFile(string pickerTitle, params FilePickerFilter[] filters) => Task.FromResult<FilePath>(null!);

    public Task<FilePath> SelectOutputFile(string suggestedFileName, params FilePickerFilter[] filters) => Task.FromResult<FilePath>(null!);

    public Task<DirectoryPath> SelectDirectory(string suggestedDirectoryName) => Task.FromResult<DirectoryPath>(null!);

    public void Dispose()
    {
    }
}
