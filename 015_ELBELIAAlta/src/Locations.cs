/*
 * Derives every folder and file path the application uses from one root, which defaults to the
 * root of the drive holding the Windows system directory and can be overridden. Paths nest as
 * Root, AllaLix, Melbevo, then per-purpose folders, so with Windows on C: the system data file is
 * C:\AllaLix\Melbevo\System\system.sdf. Most getters only compute a path. The configuration, maps
 * and plugin manifest getters also create their folder on each read when it is missing.
 */
using System;
using System.IO;

namespace ELBELIA.Alta
{
  public class Locations
  {
    public const string MAP_EXTENSION_1_2 = ".sdf";
    public const string MapFileExtension = ".hmf";
    private const string ActivationFileName = "melbevo.act";
    private const string ErrorLogsFolderName = "ErrorLogs";
    private const string ExportsFolderName = "Exports";
    private const string ImportsFolderName = "Imports";
    private const string MapsFolderName = "Maps";
    private const string PluginsFolderName = "Plugins";
    private const string SystemDataFileName = "system.sdf";
    private const string SystemFolderName = "System";
    private const string ConfigurationFolderName = "Config";
    private const string PluginManifestsFolderName = ".plugins";

    /// <summary>
    /// Lives in SystemFolderPath, the same folder that holds settings.json and system.sdf.
    /// </summary>
    public static string ActivationFile => Path.Combine(SystemFolderPath, ActivationFileName);

    private static string _root;

    /// <summary>
    /// Root of the system directory's drive, e.g. C:\ when Windows is on C:; tests point it at a temporary folder.
    /// </summary>
    public static string Root
    {
      // Setting null restores the default drive root.
      get => _root ?? Directory.GetDirectoryRoot(Environment.SystemDirectory);
      set => _root = value;
    }

    public static string AllaLixRoot => Path.Combine(Root, "AllaLix");

    /// <summary>
    /// e.g. C:\AllaLix\Melbevo when Windows is on C:.
    /// </summary>
    public static string AppDataRoot => Path.Combine(AllaLixRoot, "Melbevo");

    /// <summary>
    /// Nests one level below ErrorLogsRoot, e.g. C:\AllaLix\Melbevo\ErrorLogs\Melbevo.
    /// </summary>
    public static string AppErrorLogRoot => Path.Combine(ErrorLogsRoot, "Melbevo");

    public static string ConfigurationRoot
    {
      get
      {
        var configurationRoot = Path.Combine(AppDataRoot, ConfigurationFolderName);

        if (!Directory.Exists(configurationRoot))
          Directory.CreateDirectory(configurationRoot);

        return configurationRoot;
      }
    }

    public static string ErrorLogsRoot => Path.Combine(AppDataRoot, ErrorLogsFolderName);

    public static string ExportsDataRoot => Path.Combine(AppDataRoot, ExportsFolderName);

    public static string ImportsDataRoot => Path.Combine(AppDataRoot, ImportsFolderName);
    
    public static string MapsDataRoot
    {
      get
      {
        var mapsRoot = Path.Combine(AppDataRoot, MapsFolderName);

        if (!Directory.Exists(mapsRoot))
          Directory.CreateDirectory(mapsRoot);

        return mapsRoot;
      }
    }

    public static string Plugins => Path.Combine(AppDataRoot, PluginsFolderName);

    public static string SystemDataPath => Path.Combine(AppDataRoot, SystemFolderName, SystemDataFileName);

    public static string SystemFolderPath => Path.Combine(AppDataRoot, SystemFolderName);
    
    /// <summary>
    /// Another name for the Plugins path; the manifests folder sits inside it.
    /// </summary>
    public static string MelbevoPluginDirectory => Plugins;

    public static string MelbevoPluginManifests
    {
      get
      {
        var pluginManifestsDataRoot = Path.Combine(MelbevoPluginDirectory, PluginManifestsFolderName);

        if (!Directory.Exists(pluginManifestsDataRoot))
        {
          var directoryInfo = Directory.CreateDirectory(pluginManifestsDataRoot);
          // The hidden attribute is set here for a new folder and, in the else branch, reapplied
          // on every read, so a folder that was unhidden by hand is hidden again.
          directoryInfo.Attributes = FileAttributes.Hidden | FileAttributes.Directory;
        }
        else
        {
          var directoryInfo = new DirectoryInfo(pluginManifestsDataRoot);
          directoryInfo.Attributes = FileAttributes.Hidden | FileAttributes.Directory;
        }

        return pluginManifestsDataRoot;
      }
    }
  }
}
