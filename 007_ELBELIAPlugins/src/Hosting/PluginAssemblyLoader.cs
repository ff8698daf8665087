using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

using JS.Common.Logging;

namespace ELBELIA.Plugins.Hosting
{
  /// <summary>
  /// Basic class that loads the assembly for the specified <see cref="PluginConfiguration"/>.
  /// </summary>
  public class PluginAssemblyLoader
  {
    private readonly ILogger _logger;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="logger">The app logger.</param>
    public PluginAssemblyLoader(ILogger logger)
    {
      if (null == logger)
        throw new ArgumentNullException("logger");

      _logger = logger;
    }

    /// <summary>
    /// Creates an instance of the plugin creator type found in the specified assembly.
    /// </summary>
    /// <param name="assemblyName"></param>
    /// <param name="assemblyPath"></param>
    /// <param name="typeName"></param>
    public IPluginCreator GetCreatorFromAssembly(string assemblyName,
                                                 string assemblyPath,
                                                 string typeName)
    {
      var creatorType = GetOrLoadAssembly(assemblyName, assemblyPath).GetType(typeName, true, true);

      // Requires a public parameterless constructor; a type that exists but is not an
      // IPluginCreator gives InvalidOperationException.
      var creator = Activator.CreateInstance(creatorType) as IPluginCreator;
      if (null == creator)
        throw new InvalidOperationException("The specified type is not an IPluginCreator");

      return creator;
    }

    /// <summary>
    /// Returns the already loaded assembly with the specified name, or loads it.
    /// </summary>
    /// <param name="assemblyName">The name of the assembly to load.</param>
    /// <param name="assemblyPath">The path of the assembly to load.</param>
    public Assembly GetOrLoadAssembly(string assemblyName,
                                      string assemblyPath)
    {
      // try and get the assembly first
      var alreadyLoaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == assemblyName);
      // Matching is by simple name only, so an already loaded assembly with that name is returned
      // whatever its version or path.
      if (alreadyLoaded != null)
      {
        _logger.DebugFormatted("Assembly {0} already loaded.", assemblyName);
        return alreadyLoaded;
      }

      // With no path the name is used instead, so the lookup goes to the application's probing
      // rather than a file.
      var fileOrAssembly = string.IsNullOrEmpty(assemblyPath) ? assemblyName : assemblyPath;

      // Can't use ReflectionOnly because the Load method doesn't resolve dependencies.
      try
      {
        // An attempt to see if the file is actually a .NET assembly.
        AssemblyName.GetAssemblyName(fileOrAssembly);

        // GetAssemblyName throws BadImageFormatException for non-.NET files, which is turned into
        // a PluginLoadException below before anything is loaded.
        _logger.InfoFormatted("Loading dependency dll {0}.", assemblyPath);
        var assembly = Assembly.LoadFrom(fileOrAssembly);

        // This is a trick to determine on load if additional resources exist.
        try
        {
          // Looking up the satellite for the current UI culture is how missing localized resources
          // are found at load time; other failures are only warnings and do not stop the load.
          var satelliteAssembly = assembly.GetSatelliteAssembly(CultureInfo.CurrentUICulture);
        }
        catch (FileNotFoundException)
        {
          // This is the expected behavior when no culture specific resources exist.
        }
        catch (Exception exc)
        {
          _logger.WarnFormatted("Unable to find the resources for the {0} assembly.", assemblyName);
          _logger.Warn(exc.Message, exc);
        }

        _logger.InfoFormatted("{0} loaded successfully: {1}", assemblyPath, assembly.GetName());
        return assembly;
      }
      catch (BadImageFormatException ex)
      {
        // Every load failure reaches callers as PluginLoadException with the inner exception kept.
        throw new PluginLoadException(
          string.Format(
            ELBELIA.Alta.Properties.Resource.PluginAssemblyLoader_GetOrLoadAssembly_The_file_at_path__0__is_not_a__NET_assembly_or_is_missing_a_dependency_, assemblyPath), ex);
      }
      catch (Exception ex)
      {
        throw new PluginLoadException(
          string.Format(
            ELBELIA.Alta.Properties.Resource.PluginAssemblyLoader_GetOrLoadAssembly_The_file_at_path__0__could_not_be_loaded_, assemblyPath), ex);
      }
    }

    /// <summary>
    /// Recursive load method
    /// </summary>
    /// <param name="configuration"></param>
    public void LoadDependency(PluginConfiguration configuration)
    {
      // Dependencies load depth first, so a plugin's deepest dependencies are in the AppDomain
      // before the assemblies that need them.
      foreach (var subDependencyConfiguration in configuration.Dependencies)
      {
        LoadDependency(subDependencyConfiguration);
      }

      PreloadAssemblies(configuration);
    }

    /// <summary>
    /// Load the assemblies that are specified in the manifest.
    /// </summary>
    /// <param name="configuration"></param>
    public void PreloadAssemblies(PluginConfiguration configuration)
    {
      // An empty or null preload list is a no-op.
      if (configuration.PluginManifest.AssembliesToPreload == null ||
          configuration.PluginManifest.AssembliesToPreload.Count == 0)
        return;

      foreach (var assemblyToPreload in configuration.PluginManifest.AssembliesToPreload)
      {
        // Search sub folders for the assembly to load
        var assemblies = configuration.FileSystem.Directory.GetFiles(configuration.PluginRoot,
                                                                     assemblyToPreload,
                                                                     true);
        foreach (var assembly in assemblies)
        {
          // Each match is keyed by file name without extension, so a second file of the same name
          // in another subfolder returns the already loaded assembly.
          GetOrLoadAssembly(Path.GetFileNameWithoutExtension(assembly), assembly);
        }
      }
    }
  }
}
