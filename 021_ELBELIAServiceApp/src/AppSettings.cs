using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ELBELIA.ServiceApp
{
  /// <summary>
  /// App Settings
  /// </summary>
  public class AppSettings : IAppSettings
  {
    /// <summary>
    /// Application Configuration File Path
    /// </summary>
    public const string AppConfigPath = "ELBELIA.Service.config";

    /// <summary>
    /// Default is created once and cached, so every caller shares the same instance. This includes
    /// Load when it falls back, so changes made to that returned object affect later fallbacks.
    /// </summary>
    private static AppSettings _default;
    private string _configFolder;
    private string _devicesFolder;

    /// <summary>
    /// Gets the application settings with default values.
    /// </summary>
    /// <value>The default.</value>
    public static AppSettings Default => _default ??= new AppSettings
    {
      ConfigFolder = DefaultConfigFolderPath,
      DevicesFolder = DefaultDevicesFolderPath,
      ActiveGrainGageFolder = string.Empty,
      SkipInitialization = false,
      SkipModuleValidation = false,
      SkipSettingsRefresh = false,
      ErrorLogFolderPath = Locations.ErrorLogsRoot,
      ImperialUnits = true
    };

    /// <summary>
    /// Gets the default devices folder path.
    /// </summary>
    /// <value>The default devices folder path.</value>
    public static string DefaultDevicesFolderPath => "HM800";

    /// <summary>
    /// Gets the default configuration folder path.
    /// </summary>
    /// <value>The default configuration folder path.</value>
    public static string DefaultConfigFolderPath => "Config";

    /// <summary>
    /// Gets or sets the configuration folder.
    /// </summary>
    /// <value>The configuration folder.</value>
    public string ConfigFolder
    {
      // A null from JSON or a setter falls back to the default on the next read, so this never
      // returns null.
      get => _configFolder ??= DefaultConfigFolderPath;
      set => _configFolder = value;
    }

    /// <summary>
    /// Gets or sets the devices folder.
    /// </summary>
    /// <value>The devices folder.</value>
    public string DevicesFolder
    {
      get => _devicesFolder ??= DefaultDevicesFolderPath;
      set => _devicesFolder = value;
    }

    /// <summary>
    /// Gets or sets the active grain gage folder.
    /// </summary>
    /// <value>The active grain gage folder.</value>
    public string ActiveGrainGageFolder { get; set; }

    /// <summary>
    /// Gets or sets the error log folder path.
    /// </summary>
    /// <value>The error log folder path.</value>
    public string ErrorLogFolderPath { get; set; }

    /// <summary>
    /// Enables or disables the skipping of any hardware validations.
    /// </summary>
    /// <value><c>true</c> to skip module validations, <c>false</c> to otherwise.</value>
    public bool SkipModuleValidation { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether [skip initialization].
    /// </summary>
    /// <value><c>true</c> if [skip initialization]; otherwise, <c>false</c>.</value>
    public bool SkipInitialization { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether [skip settings refresh].
    /// </summary>
    /// <value><c>true</c> if [skip settings refresh]; otherwise, <c>false</c>.</value>
    public bool SkipSettingsRefresh { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether [imperial units].
    /// </summary>
    /// <value><c>true</c> if [imperial units]; otherwise, <c>false</c>.</value>
    public bool ImperialUnits { get; set; }

    /// <summary>
    /// Saves this instance.
    /// </summary>
    public void Save()
    {
      var json = JsonConvert.SerializeObject(this, new JsonSerializerSettings
      {
        Formatting = Formatting.Indented,
      });

      // If the write fails after the delete, no config file is left, and the next Load returns
      // Default.
      if (File.Exists(AppConfigPath))
        File.Delete(AppConfigPath);

      // The path is relative, so it resolves against the current working directory, not the
      // executable's folder.
      File.WriteAllText(AppConfigPath, json);
    }

    /// <summary>
    /// Refreshes this instance.
    /// </summary>
    public void Refresh()
    {
      // Only these two values are taken from disk. Every other property keeps its in-memory value.
      var settings = Load();
      DevicesFolder = settings.DevicesFolder;
      ActiveGrainGageFolder = settings.ActiveGrainGageFolder;
    }

    /// <summary>
    /// Loads this instance.
    /// </summary>
    /// <returns>AppSettings.</returns>
    public static AppSettings Load()
    {
      // A missing file, read error or invalid JSON all yield Default. Errors are logged and not
      // rethrown.
      if (File.Exists(AppConfigPath))
        try
        {
          var contents = File.ReadAllText(AppConfigPath);
          // The whole file content goes to the debug log.
          App.Logger?.DebugFormat("Loaded settings: {0}", contents);
          // Properties absent from the JSON keep type defaults. A file without ImperialUnits loads
          // it as false, although Default uses true. A file holding only JSON null makes this
          // return null.
          return JsonConvert.DeserializeObject<AppSettings>(contents);
        }
        catch (Exception exception)
        {
          App.Logger?.Error(exception.Message, exception);
        }

      return Default;
    }
  }
}
