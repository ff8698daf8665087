/*
 * Checks the manifests shipped in the build output against the real loader and verifier. Install
 * copies each manifest and its assembly into a temporary plugin tree, and a PluginLoader over that
 * tree yields one configuration per manifest, keyed here by token. One test runs the verifier's
 * checks and loads each creator type from its assembly, then confirms W1 and H3 depend on the H2
 * configuration. The other loads two plugins through a creator wrapper and expects both to stop at
 * activation with a licence error.
 */
using ELBELIA.Alta;
using ELBELIA.Devices;
using ELBELIA.Devices.HM800;
using ELBELIA.Devices.Plugin.H2;
using ELBELIA.Devices.Plugin.H3;
using ELBELIA.Devices.Plugin.W1;
using ELBELIA.Plugins;
using ELBELIA.Plugins.Hosting;
using JS.Common.IO;
using JS.Common.Logging;
using Xunit;

namespace ELBELIA.Tests.Plugins;

/// <summary>
/// The manifests the plugin parts ship (Plugin/&lt;Token&gt;.json in the build output), installed in a temporary
/// Melbevo tree as the plugin manager installs them and read by the plugin loader.
/// </summary>
public sealed class PluginManifestTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("manifests").FullName;
    private readonly ILogger _logger = new JS.Common.DebugLogger();

    private string Plugins => Path.Combine(_root, "Plugins");
    private string Manifests => Path.Combine(Plugins, ".plugins");

    public void Dispose() => Directory.Delete(_root, true);

    /// <summary>Writes each manifest to .plugins/&lt;Token&gt;.json and its assembly to its install folder.</summary>
    private Dictionary<string, PluginConfiguration> Install(params string[] tokens)
    {
        Directory.CreateDirectory(Manifests);
        foreach (var token in tokens)
        {
            // The shipped JSON is written back unchanged and named by the token inside it, not the
            // token asked for.
            var json = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Plugin", token + ".json"));
            var manifest = PluginManifest.FromJson(json);
            File.WriteAllText(Path.Combine(Manifests, manifest.PluginToken + ".json"), json);
            var folder = Directory.CreateDirectory(Path.Combine(Plugins, manifest.RelativeInstallPath)).FullName;
            // File.Copy does not overwrite, so it throws if two manifests share an install folder
            // and assembly name, or if the assembly is not in the build output.
            File.Copy(Path.Combine(AppContext.BaseDirectory, manifest.PluginAssemblyName), Path.Combine(folder, manifest.PluginAssemblyName));
        }

        // The services answer only requests whose return type is IDeviceLoggerProvider.
        var services = Fake<IApplicationServiceProvider>.Create((m, _) => m.ReturnType == typeof(IDeviceLoggerProvider) ? new DefaultLoggerProvider() : null);
        var configuration = new PluginHostConfiguration(new FileSystem(new FileEx(), new DirectoryEx(), new PathEx()), services, new DefaultLoggerProvider());
        configuration.ConfigurePaths(Plugins, Manifests, Directory.CreateDirectory(Path.Combine(_root, "Config")).FullName);
        // The program's own file version.
        configuration.ConfigureHostVersion(new Version(1, 0, 0, 0));
        // The loader's registry is a Fake, and only the configurations the loader read are used;
        // ToDictionary throws on a duplicate token.
        return new PluginLoader(configuration, _logger, Fake<IPluginRegistry>.Create()).Configurations.ToDictionary(c => c.PluginManifest.PluginToken);
    }

    [Fact]
    public void Grain_gage_plugins_load_unlicensed_and_their_creators_are_found()
    {
        var expected = new Dictionary<string, Type>
        {
            ["MPHM"] = typeof(GenericDeviceCreator),
            ["MPH2"] = typeof(H2GrainGageDeviceCreator),
            ["MPW1"] = typeof(W1PluginCreator),
            ["MPH3"] = typeof(H3PluginCreator),
        };
        var configurations = Install(expected.Keys.ToArray());

        var verifier = new PluginVerifier(_logger);
        foreach (var (token, configuration) in configurations)
        {
            // The checks PluginCreatorWrapper runs before it creates the creator; no licence file exists.
            verifier.VerifyLicense(configuration);
            verifier.VerifyMelbevo(configuration);
            verifier.VerifyManifest(configuration);
            verifier.VerifyFiles(configuration);
            var manifest = configuration.PluginManifest;
            // The creator is resolved by the manifest's fully qualified name from the copied
            // assembly, with the assembly name passed without its extension.
            var creator = new PluginAssemblyLoader(_logger).GetCreatorFromAssembly(
                Path.GetFileNameWithoutExtension(manifest.PluginAssemblyName), configuration.GetAssemblyPath(), manifest.FullyQualifiedCreatorName);
            Assert.IsType(expected[token], creator);
        }

        // Assert.Same shows each dependency resolves to the very configuration object loaded for
        // MPH2.
        Assert.Same(configurations["MPH2"], Assert.Single(configurations["MPW1"].Dependencies));
        Assert.Same(configurations["MPH2"], Assert.Single(configurations["MPH3"].Dependencies));
    }

    [Fact]
    public void Conditional_actions_and_H3_wait_for_activation()
    {
        var configurations = Install("MPCA", "MPH2", "MPH3");
        var actions = new Plugin<IPlotCollectorAttachment>(configurations["MPCA"], Wrapper(), _logger);
        var h3 = new Plugin<IPlotCollector>(configurations["MPH3"], Wrapper(), _logger);

        // As PluginLoader.CreatePlugin calls it.
        _ = actions.Load();
        // The states are checked without awaiting, so the test expects the refusal to be recorded
        // before Load hands back its task.
        _ = h3.Load();

        // The loader's licence check refuses the attachment; the H3 creator's own licence check refuses the H3.
        foreach (var plugin in new IPlugin[] { actions, h3 })
        {
            Assert.Equal(PluginLoadState.ActivationRequired, plugin.LoadState);
            Assert.IsType<PluginNotLicensedException>(plugin.LoadError);
            Assert.Null(plugin.PluginInterface);
        }
    }

    /// <summary>
    /// Each call builds a fresh verifier, assembly loader and wrapper, so the two plugins share
    /// none.
    /// </summary>
    private PluginCreatorWrapper Wrapper() => new(new PluginVerifier(_logger), new PluginAssemblyLoader(_logger), _logger);
}
