namespace ELBELIA.Plugins.Hosting
{
  using System;
  using JS.Common.IO;
  using ELBELIA.Devices;

  /// <summary>
  /// Specifies how the plugin loader, plugin host, plugin registry and related objects
  /// discover plugins to initialize and load.
  /// </summary>
  public class PluginHostConfiguration
  {
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="PluginHostConfiguration"/> class.
    /// </summary>
    /// <param name="fileSystem">Injected filesystem implementation</param>
    /// <param name="applicationServiceProvider">Injected application service provider implementation</param>
    /// <param name="loggerProvider">Injected logger provider implementation</param>
    public PluginHostConfiguration(FileSystem fileSystem, ELBELIA.Alta.IApplicationServiceProvider applicationServiceProvider, IDeviceLoggerProvider loggerProvider)
    {
      // All three dependencies are required up front; the path and version values are set later
      // through the Configure methods.
      if (fileSystem == null)
      {
        throw new ArgumentNullException("fileSystem");
      }

      if (applicationServiceProvider == null)
      {
        throw new ArgumentNullException("applicationServiceProvider");
      }

      if (loggerProvider == null)
      {
        throw new ArgumentNullException("loggerProvider");
      }

      this.LoggerProvider = loggerProvider;

      this.FileSystem = fileSystem;

      this.ApplicationServiceProvider = applicationServiceProvider;
    }

    #endregion Constructors

    #region Properties

    /// <summary>
    /// Gets application service provider object
    /// </summary>
    public ELBELIA.Alta.IApplicationServiceProvider ApplicationServiceProvider
    {
      get;
      private set;
    }

    /// <summary>
    /// Gets the root directory containing the plugin's configuration directory (if any)
    /// </summary>
    public string ConfigurationRoot
    {
      // Null until ConfigurePaths succeeds.
      get;
      private set;
    }

    /// <summary>
    /// Gets a filesystem proxy.
    /// </summary>
    public FileSystem FileSystem
    {
      get;
      private set;
    }

    /// <summary>
    /// Gets the current host version
    /// </summary>
    public Version HostVersion
    {
      get;
      private set;
    }

    /// <summary>
    /// Gets a device logger provider
    /// </summary>
    public IDeviceLoggerProvider LoggerProvider
    {
      get;
      private set;
    }

    /// <summary>
    /// Gets the root directory containing the plugin manifest directory
    /// (if found this should be: path-to-the-plugins/spec)
    /// </summary>
    public string ManifestRoot
    {
      // Null until ConfigurePaths succeeds; the check only requires that the directory exists, not
      // that it sits under PluginsRoot.
      get;
      private set;
    }

    /// <summary>
    /// Gets the root directory containing the plugins.
    /// </summary>
    public string PluginsRoot
    {
      get;
      private set;
    }

    /// <summary>
    /// Build a PluginConfiguration instance for use by the plugin.
    /// </summary>
    /// <param name="pluginManifest">The plugin's manifest</param>
    /// <returns>A new plugin configuration instance</returns>
    public PluginConfiguration BuildPluginConfiguration(PluginManifest pluginManifest)
    {
      // HostVersion is passed as it stands, so it is null unless ConfigureHostVersion ran before
      // this call.
      return new PluginConfiguration(pluginManifest, this.FileSystem, this.HostVersion, this.ApplicationServiceProvider);
    }

    /// <summary>
    /// Configure the host's version
    /// </summary>
    /// <param name="hostVersion">the host's version</param>
    public void ConfigureHostVersion(Version hostVersion)
    {
      // Null is rejected, so once configured HostVersion is never null again; it can still be
      // reconfigured by another call.
      if (hostVersion == null)
      {
        throw new ArgumentNullException("hostVersion");
      }

      this.HostVersion = hostVersion;
    }

    /// <summary>
    /// Configure the PluginsRoot, ManifestRoot and ConfigurationRoot
    /// </summary>
    /// <param name="pluginsRoot">The plugins root.</param>
    /// <param name="manifestRoot">The manifest root.</param>
    /// <param name="configurationRoot">The configuration data root</param>
    public void ConfigurePaths(string pluginsRoot, string manifestRoot, string configurationRoot)
    {
      // IsNullOrEmpty rejects both null and an empty string, yet ArgumentNullException is thrown
      // in both cases.
      if (string.IsNullOrEmpty(pluginsRoot))
      {
        throw new ArgumentNullException("pluginsRoot");
      }

      if (string.IsNullOrEmpty(manifestRoot))
      {
        throw new ArgumentNullException("manifestRoot");
      }

      if (string.IsNullOrEmpty(configurationRoot))
      {
        throw new ArgumentNullException("configurationRoot");
      }

      // Existence checks go through the injected FileSystem, so tests can substitute a fake
      // directory tree.
      if (!this.FileSystem.Directory.Exists(pluginsRoot))
      {
        throw new ArgumentException(ELBELIA.Alta.Properties.Resource.PluginHostConfiguration_ConfigurePaths_The_plugins_root_doesn_t_point_to_an_existing_directory_);
      }

      if (!this.FileSystem.Directory.Exists(manifestRoot))
      {
        throw new ArgumentException(ELBELIA.Alta.Properties.Resource.PluginHostConfiguration_ConfigurePaths_The_manifest_root_doesn_t_point_to_an_existing_directory_);
      }

      if (!this.FileSystem.Directory.Exists(configurationRoot))
      {
        throw new ArgumentException(ELBELIA.Alta.Properties.Resource.PluginHostConfiguration_ConfigurePaths_The_configuration_root_doesn_t_point_to_an_existing_directory_);
      }

      // All three values are assigned only after every check passes, so a failing call leaves the
      // earlier paths untouched rather than partly updated.
      this.PluginsRoot = pluginsRoot;
      this.ManifestRoot = manifestRoot;
      this.ConfigurationRoot = configurationRoot;
    }

    #endregion Methods
  }
}
