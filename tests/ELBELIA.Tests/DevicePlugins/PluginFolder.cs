/*
 * Builds a device plugin installed in a fresh temporary folder and the PluginConfiguration a
 * creator receives for it. The constructor copies each shipped (From, To) pair from the repository
 * into Devices/Plugins/<name>/<To>. It then fakes the application services for device logging and
 * points the configuration at the plugin, hidden-plugin and Config folders under the root.
 * RepoRoot finds the repository by walking up to ELBELIA.sln, and Dispose deletes the whole root.
 */
using ELBELIA.Alta;
using ELBELIA.Devices;
using ELBELIA.Plugins;
using ELBELIA.Tests.Plugins;
using JS.Common.IO;

namespace ELBELIA.Tests.DevicePlugins;

/// <summary>
/// An installed device plugin in a temporary folder: the plugin's folder holds the files the
/// part ships, and the configuration the plugin host would hand to the plugin's creator.
/// </summary>
public sealed class PluginFolder : IDisposable
{
    public PluginFolder(string name, params (string From, string To)[] shipped)
    {
        // A new uniquely named temporary directory per instance, so tests running in parallel do
        // not share files.
        Root = Directory.CreateTempSubdirectory("deviceplugin").FullName;
        var plugins = Path.Combine(Root, "Devices", "Plugins");
        foreach (var (from, to) in shipped)
            CopyFolder(Path.Combine(RepoRoot, from), Path.Combine(plugins, name, to));

        // The fake answers GetDeviceLogger with a TraceDeviceLogger named by its first argument,
        // and a GetService request for IDeviceLoggerProvider with the fake itself; every other
        // call returns null.
        Services = Fake<IApplicationServiceProvider>.Create();
        Fake<IApplicationServiceProvider>.Of(Services).Answer = (m, a) =>
            m.Name == "GetDeviceLogger" ? new TraceDeviceLogger((string)a[0])
            : m.Name == "GetService" && m.ReturnType == typeof(IDeviceLoggerProvider) ? Services
            : null;

        // A new PluginId on each instance; the install path is the plugin name, matching the
        // folder the files were copied into.
        var manifest = new PluginManifest { PluginId = Guid.NewGuid(), PluginName = name, RelativeInstallPath = name, PluginType = PluginType.GrainGage };
        Configuration = new PluginConfiguration(manifest, new FileSystem(new FileEx(), new DirectoryEx(), new PathEx()), new Version(3, 5), Services);
        // Sets paths before the logger, in the order the host would: plugins root,
        // plugins/.plugins, and Root/Config as the configuration folder.
        Configuration.SetPaths(plugins, Path.Combine(plugins, ".plugins"), Path.Combine(Root, "Config"));
        Configuration.SetLogger(Services);
    }

    public string Root { get; }

    public IApplicationServiceProvider Services { get; }

    public PluginConfiguration Configuration { get; }

    /// <summary>
    /// Walks up from the test binaries' folder one parent at a time; GetDirectoryName returns null
    /// above the filesystem root, which ends the loop and throws.
    /// </summary>
    public static string RepoRoot
    {
        get
        {
            var dir = AppContext.BaseDirectory;
            while (dir != null && !File.Exists(Path.Combine(dir, "ELBELIA.sln")))
                dir = Path.GetDirectoryName(dir);
            return dir ?? throw new DirectoryNotFoundException("ELBELIA.sln is not above " + AppContext.BaseDirectory);
        }
    }

    /// <summary>
    /// Copies only the top-level files of a folder, overwriting any present; subfolders are not
    /// copied.
    /// </summary>
    private static void CopyFolder(string from, string to)
    {
        Directory.CreateDirectory(to);
        foreach (var file in Directory.GetFiles(from))
            File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
    }

    public void Dispose()
    {
        // Deletion errors are swallowed, so a file still held open fails no test at teardown and
        // the temporary folder is left behind.
        try { Directory.Delete(Root, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
    }
}
