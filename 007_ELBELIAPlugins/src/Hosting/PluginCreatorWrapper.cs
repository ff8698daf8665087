/*
 * Builds one plugin instance from a PluginConfiguration and keeps what it built, so that later
 * calls about that plugin go to the right place. CreatePlugin first runs the verifier's checks,
 * makes sure the configuration folder exists and preloads the plugin's and its dependencies'
 * assemblies. It then picks a path by file type: Python files become a scripted plugin held in
 * _scriptPlugin, while DLL and built-in plugins get an IPluginCreator held in _creatorForPlugin.
 * DestroyPlugin, RegisterServices and ConfigurationData read those two fields, so they only give
 * results after CreatePlugin.
 */
using System;
using System.Reflection;
using ELBELIA.Devices;
using ELBELIA.Devices.Scripting;
using ELBELIA.Plugins.Scripting;
using ELBELIA.Plugins.Services;
using ELBELIA.Alta;
using ELBELIA.Alta.Setup;
using ELBELIA.Plugins;
using JS.Common.Logging;

namespace ELBELIA.Plugins.Hosting
{
  /// <summary>
  /// A plugin creator wrapper that switches between the available plugin creation mechanisms.
  /// </summary>
  public class PluginCreatorWrapper : IPluginCreator
  {
    private readonly PluginAssemblyLoader _pluginAssemblyLoader;
    private readonly ILogger _logger;
    private readonly PluginVerifier _pluginVerifier;

    /// <summary>
    /// Set by the DLL and built-in paths of CreatePlugin. DestroyPlugin clears it.
    /// </summary>
    private IPluginCreator _creatorForPlugin;
    /// <summary>
    /// Set by the Python path of CreatePlugin. DestroyPlugin disposes it only when no creator is
    /// held.
    /// </summary>
    private ScriptedPlugin _scriptPlugin;

    /// <summary>
    /// Constructor
    /// </summary>
    public PluginCreatorWrapper(PluginVerifier pluginVerifier,
                                PluginAssemblyLoader pluginAssemblyLoader,
                                ILogger logger)
    {
      if (pluginVerifier == null)
        throw new ArgumentNullException("pluginVerifier");
      if (pluginAssemblyLoader == null)
        throw new ArgumentNullException("pluginAssemblyLoader");
      if (null == logger)
        throw new ArgumentNullException("logger");

      _pluginVerifier = pluginVerifier;
      _pluginAssemblyLoader = pluginAssemblyLoader;
      _logger = logger;
    }

    /// <summary>
    /// Delegates.
    /// </summary>
    public IEnableable CreatePlugin(PluginConfiguration configuration)
    {
      // A verifier that throws stops creation before any folder is made or assembly is loaded.
      _pluginVerifier.VerifyLicense(configuration);
      _pluginVerifier.VerifyMelbevo(configuration);
      _pluginVerifier.VerifyManifest(configuration);
      _pluginVerifier.VerifyFiles(configuration);

      if (!configuration.FileSystem.Directory.Exists(configuration.ConfigurationRoot))
        configuration.FileSystem.Directory.CreateDirectory(configuration.ConfigurationRoot);

      // GetOrLoadAssembly reuses an assembly already loaded under the same simple name, so
      // assemblies named by several configurations are loaded once.
      _pluginAssemblyLoader.PreloadAssemblies(configuration);
      foreach (var dependency in configuration.Dependencies)
        _pluginAssemblyLoader.LoadDependency(dependency);

      switch (configuration.PluginManifest.PluginFileType)
      {
        case PluginFileType.Python:
          return GetScriptedPlugin(configuration);
        case PluginFileType.Dll:
          {
            var assemblyName = configuration.PluginManifest.PluginAssemblyName;
            // Despite its name, this is passed as the assembly name, and the creator type comes
            // from FullyQualifiedCreatorName. For example, "Foo.dll" becomes "Foo", which is
            // matched against the simple names of loaded assemblies.
            var typeName = configuration.PluginManifest.PluginAssemblyName.Replace(".dll", string.Empty);

            var asmPath = configuration.GetAssemblyPath();
            // With no path, GetOrLoadAssembly loads from its assembly-name argument, so the full
            // "Foo.dll" file name is kept.
            if (string.IsNullOrEmpty(asmPath))
            {
              typeName = assemblyName;
            }

            _creatorForPlugin = _pluginAssemblyLoader.GetCreatorFromAssembly(
              typeName,
              asmPath,
              configuration.PluginManifest.FullyQualifiedCreatorName);

            return _creatorForPlugin.CreatePlugin(configuration);
          }
        case PluginFileType.BuiltIn:
          {
            // The lookup ignores case and throws if the type is not in this assembly.
            var pluginCreator = Activator.CreateInstance(
              Assembly.GetExecutingAssembly().GetType(configuration.PluginManifest.FullyQualifiedCreatorName, true, true))
              as IPluginCreator;
            _creatorForPlugin = pluginCreator;
            // If the type is not an IPluginCreator, the cast yields null and null is returned
            // instead of throwing.
            return _creatorForPlugin?.CreatePlugin(configuration);
          }

        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    /// <summary>
    /// Dispose of the plugin.
    /// </summary>
    public void DestroyPlugin()
    {
      // Errors during teardown are logged and not rethrown, and the fields stay set when the
      // destroy call throws.
      try
      {
        if (_creatorForPlugin != null)
        {
          _creatorForPlugin.DestroyPlugin();
          _creatorForPlugin = null;
        }
        else if (_scriptPlugin != null)
        {
          _scriptPlugin.Dispose();
          _scriptPlugin = null;
        }
      }
      catch (Exception ex)
      {
        _logger.Error(ex.Message, ex);
      }
    }

    /// <summary>
    /// Registers all of the services provided by the plugin.
    /// </summary>
    /// <param name="serviceRegistrar">A service registrar.</param>
    public void RegisterServices(IPluginServiceRegistrar serviceRegistrar)
    {
      if (_creatorForPlugin != null)
      {
        _creatorForPlugin.RegisterServices(serviceRegistrar);
        return;
      }

      // A scripted plugin serves as its own provider for each of these services, and it gets a
      // settings panel provider built around it.
      if (_scriptPlugin != null)
      {
        serviceRegistrar.RegisterService<ICollectionAware>(_scriptPlugin);
        serviceRegistrar.RegisterService<IDataStorer>(_scriptPlugin);
        serviceRegistrar.RegisterService<ELBELIA.Devices.DeviceProperties.IDiagnosticsProvider>(_scriptPlugin);
        serviceRegistrar.RegisterService<IKeyHandler>(_scriptPlugin);
        serviceRegistrar.RegisterService<ILocalizable>(_scriptPlugin);
        serviceRegistrar.RegisterService<IMapDataConsumer>(_scriptPlugin);
        serviceRegistrar.RegisterService<ISettingPanelProvider>(new ScriptSettingPanelProvider(_scriptPlugin));
      }
    }

    /// <summary>
    /// Gets the interface configuration data for this provider.
    /// </summary>
    public System.Collections.Generic.IReadOnlyDictionary<string, object> ConfigurationData
    {
      get
      {
        // Scripted plugins have no creator, so they report null here.
        if (_creatorForPlugin != null)
          return _creatorForPlugin.ConfigurationData;
        else
          return null;
      }
    }

    private IEnableable GetScriptedPlugin(PluginConfiguration configuration)
    {
      var scriptConfiguration = new ScriptConfiguration(configuration.GetAssemblyPath(), configuration.Logger);

      switch (configuration.PluginManifest.PluginType)
      {
        case PluginType.GrainGageAttachment:
          _scriptPlugin = new ScriptedAttachment(configuration,
                                                 scriptConfiguration);
          break;
        case PluginType.ObservationWedge:
          _scriptPlugin = new ScriptedObservationWedge(configuration, scriptConfiguration);
          break;
        default:
          throw new NotSupportedException();
      }

      // The script is loaded before the plugin is returned, so the caller gets a plugin that is
      // ready to use.
      _scriptPlugin.LoadPlugin();
      return _scriptPlugin;
    }
  }
}
