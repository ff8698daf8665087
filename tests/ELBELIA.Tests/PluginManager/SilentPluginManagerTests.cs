/*
 * Drives the plugin manager's silent start, Core.HandleSilentAppStart, with argument arrays as the
 * command line gives them. It works against a Melbevo tree under a fresh temporary root that is
 * set on the static AltaLocations.Root. Most tests first build a package with the Package helper,
 * which writes a manifest and a script into the source folder and runs the -o action. They then
 * install, uninstall or validate that package and check the plugin folder, the stored packages and
 * the installed manifests. The xUnit collection keeps these tests from running at the same time as
 * others that share the static locations and Core.Logger.
 */
using ELBELIA.PluginManager;
using ELBELIA.PluginManager.ViewModels;
using ELBELIA.Plugins;
using JS.Common.Logging;
using Xunit;
using AltaLocations = ELBELIA.Alta.Locations;

namespace ELBELIA.Tests.PluginManager;

/// <summary>
/// The plugin manager's silent command line (-s) over a Melbevo folder tree in a temporary root:
/// package a plugin from its manifest and files, install, list, validate and uninstall it.
/// </summary>
[Collection("Locations")]
public sealed class SilentPluginManagerTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so every test gets its own root, which Dispose
    /// deletes.
    /// </summary>
    private readonly string _root = Path.Combine(Path.GetTempPath(), "pm-" + Guid.NewGuid().ToString("N"));
    private readonly string _source;

    public SilentPluginManagerTests()
    {
        // This must be set before any install or lookup, because the plugin paths the tests read
        // are under this root.
        AltaLocations.Root = _root;
        // Only this folder is made up front; the plugin folders are left for the code under test
        // to create.
        Directory.CreateDirectory(Path.Combine(_root, "AllaLix", "Melbevo"));
        // Manifests, scripts and built packages stay here, apart from the installed tree.
        _source = Directory.CreateDirectory(Path.Combine(_root, "source")).FullName;
        // Core.Logger is static and is set here so the silent start has a logger to write to.
        Core.Logger = LogManager.GetLogger("SilentPluginManagerTests");
    }

    public void Dispose()
    {
        Directory.Delete(_root, true);
    }

    [Fact]
    public void PackagedPluginInstallsListsAndUninstalls()
    {
        // A four-part version gives the file name Tare-1.2.0.0.mpb, because Version.ToString
        // prints all the parts it was built with.
        var package = Package(new Version(1, 2, 0, 0));
        Assert.Equal(Path.Combine(_source, "Tare-1.2.0.0.mpb"), package);

        // An exit code of 0 means the action succeeded.
        Assert.Equal(0, Core.HandleSilentAppStart(new[] { "-s", "-i", package }));

        var script = Path.Combine(AltaLocations.MelbevoPluginDirectory, "Tare", "tare.py");
        Assert.Equal("print('tare')", File.ReadAllText(script));
        var listed = Assert.Single(new InstalledPluginsViewModel().FindInstalledPlugins(new PluginManifestHelper()));
        Assert.Equal("Tare scale", listed.DisplayName);
        // The listed version shows three parts (1.2.0) for the manifest's 1.2.0.0.
        Assert.Equal("1.2.0", listed.VersionString);
        // A copy of the package is kept in the manifests folder under its own file name.
        Assert.True(File.Exists(Path.Combine(AltaLocations.MelbevoPluginManifests, "Tare-1.2.0.0.mpb")));

        Assert.Equal(0, Core.HandleSilentAppStart(new[] { "-s", "-u", package }));

        Assert.False(File.Exists(script));
        // Uninstall removes both the installed manifest and the stored package.
        Assert.Empty(PluginManifestHelper.GetInstalledManifests());
        Assert.Empty(Directory.GetFiles(AltaLocations.MelbevoPluginManifests));
    }

    [Fact]
    public void InstalledNewerVersionIsKeptAndAMissingDependencyStopsTheInstall()
    {
        // The 1.0 package is only built; 1.1 is the one installed.
        var older = Package(new Version(1, 0, 0, 0));
        Core.HandleSilentAppStart(new[] { "-s", "-i", Package(new Version(1, 1, 0, 0)) });

        // Installing an older version still returns 0, but the installed 1.1 manifest stays the
        // only one.
        Assert.Equal(0, Core.HandleSilentAppStart(new[] { "-s", "-i", older }));
        Assert.Equal(new Version(1, 1, 0, 0), Assert.Single(PluginManifestHelper.GetInstalledManifests()).PluginVersion);

        // The dependency has a random ComponentId, so no installed component can satisfy it.
        var dependent = Package(new Version(2, 0, 0, 0), "Trig", new ComponentDependency { ComponentId = Guid.NewGuid(), ComponentName = "Lights", MinimumComponentVersion = new Version(1, 0) });
        // This failure escapes as an exception and is not turned into an exit code.
        Assert.Throws<DependencyNotInstalledException>(() => Core.HandleSilentAppStart(new[] { "-s", "-i", dependent }));
        Assert.Single(PluginManifestHelper.GetInstalledManifests());
    }

    [Fact]
    public void AnInstallThatFailsPartwayKeepsThePackageFile()
    {
        var package = Package(new Version(1, 0, 0, 0));
        var pkg = new MelbevoPluginPackage(package);
        pkg.Open();
        // The handler throws on the first progress event, so the install fails partway through.
        pkg.InstallProgressChanged += (s, e) => throw new IOException("Disk full");

        Assert.Throws<IOException>(() => pkg.Install(CancellationToken.None));
        Assert.True(File.Exists(package));
    }

    [Fact]
    public void ValidateReportsAnUnlicensedPluginAsInvalid()
    {
        Core.HandleSilentAppStart(new[] { "-s", "-i", Package(new Version(1, 0, 0, 0)) });
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        try
        {
            // The path uses the plugin token that Package sets, the name upper-cased. The exit
            // code is still 0, and the verdict appears only on standard output.
            Assert.Equal(0, Core.HandleSilentAppStart(new[] { "-s", "-v", Path.Combine(AltaLocations.MelbevoPluginManifests, "TARE.json") }));
        }
        finally
        {
            // Restoring in finally keeps a failed assertion from leaving Console redirected for
            // later tests.
            Console.SetOut(console);
        }

        Assert.Equal("ERROR: Invalid license state - NotLicensed", output.ToString().Trim());
    }

    [Fact]
    public void SilentStartWithoutAUsableManifestReturnsItsExitCode()
    {
        File.WriteAllText(Path.Combine(_source, "broken.json"), "{ not json");

        // -i with no path gives InvalidManifest, and a missing file gives
        // ManifestFileDoesNotExist. Unparsable JSON gives FailedToLoadMpb, the same code as a
        // broken package.
        Assert.Equal(Core.InvalidManifest, Core.HandleSilentAppStart(new[] { "-s", "-i" }));
        Assert.Equal(Core.ManifestFileDoesNotExist, Core.HandleSilentAppStart(new[] { "-s", "-i", Path.Combine(_source, "none.mpb") }));
        Assert.Equal(Core.FailedToLoadMpb, Core.HandleSilentAppStart(new[] { "-s", "-i", Path.Combine(_source, "broken.json") }));
    }

    [Fact]
    public void SilentStartWithABrokenPackageReturnsFailedToLoadMpb()
    {
        var broken = Path.Combine(_source, "broken.mpb");
        File.WriteAllText(broken, "not a package");

        Assert.Equal(Core.FailedToLoadMpb, Core.HandleSilentAppStart(new[] { "-s", "-i", broken }));
    }

    [Fact]
    public void OneActionFlagIsAllowedAndValidateOverridesAnEarlierOne()
    {
        // A second action flag throws. -v after -i replaces it, but any flag after -v throws.
        Assert.Throws<InvalidOperationException>(() => new Arguments(new[] { "-i", "a.mpb", "-u" }));
        Assert.Equal(Arguments.StartupAction.Validate, new Arguments(new[] { "-i", "a.mpb", "-v" }).Action);
        Assert.Throws<InvalidOperationException>(() => new Arguments(new[] { "-v", "a.mpb", "-r" }));
        // With no flags the action defaults to Install. The words are joined by a space into one
        // path whose first part is made absolute.
        Assert.Equal(Arguments.StartupAction.Install, new Arguments(new[] { "My", "Plugin.mpb" }).Action);
        Assert.Equal(Path.GetFullPath("My") + " Plugin.mpb", new Arguments(new[] { "My", "Plugin.mpb" }).ManifestFile);
        Assert.Equal(Arguments.StartupAction.None, new Arguments(new[] { "-s" }).Action);
    }

    [Fact]
    public void UninstallingAPluginKeepsTheStoredPackageOfOneItsNamePrefixes()
    {
        var tare = Package(new Version(1, 0, 0, 0));
        Core.HandleSilentAppStart(new[] { "-s", "-i", tare });
        // Tare-Big starts with the same "Tare-" prefix as the Tare package's file name.
        Core.HandleSilentAppStart(new[] { "-s", "-i", Package(new Version(1, 0, 0, 0), "Tare-Big") });
        var kept = Path.Combine(AltaLocations.MelbevoPluginManifests, "Tare-Big-1.0.0.0.mpb");

        Core.HandleSilentAppStart(new[] { "-s", "-u", tare });
        Assert.True(File.Exists(kept));

        // The same check is repeated through MelbevoPluginPackage.Uninstall directly instead of
        // the silent path.
        Core.HandleSilentAppStart(new[] { "-s", "-i", tare });
        var pkg = new MelbevoPluginPackage(tare);
        pkg.Open();
        pkg.Uninstall();
        Assert.True(File.Exists(kept));
    }

    [Fact]
    public void AMultiBundleInstallsEachPackageItHolds()
    {
        var multi = Path.Combine(_source, "both.mpb");
        MelbevoPluginPackage.CreateMultiBundle(multi, new[] { Package(new Version(1, 0, 0, 0)), Package(new Version(1, 0, 0, 0), "Lamp") });

        Assert.Equal(0, Core.HandleSilentAppStart(new[] { "-s", "-i", multi }));
        Assert.Equal(2, PluginManifestHelper.GetInstalledManifests().Count);
    }

    [Fact]
    public void AManifestWithItsFilesInstallsIntoAFolderNotYetMade()
    {
        // Package is called here only for the Tare.json and tare.py it leaves in the source
        // folder.
        Package(new Version(1, 0, 0, 0));

        Assert.Equal(0, Core.HandleSilentAppStart(new[] { "-s", "-i", Path.Combine(_source, "Tare.json"), "-d", Path.Combine(_source, "tare.py") }));
        Assert.True(File.Exists(Path.Combine(AltaLocations.MelbevoPluginDirectory, "Tare", "tare.py")));
    }

    [Fact]
    public void AOneZipPackageSavesAfterAnEarlierSaveFailedValidation()
    {
        Package(new Version(1, 0, 0, 0));
        var manifest = PluginManifest.FromFile(Path.Combine(_source, "Tare.json"));
        var zip = Path.Combine(_source, "tare.zip");
        // The zip holds one empty entry named tare.py.
        using (var archive = System.IO.Compression.ZipFile.Open(zip, System.IO.Compression.ZipArchiveMode.Create))
            archive.CreateEntry("tare.py");
        // A Dll type does not match the Python script, so Save throws. After the type is set back,
        // the same package object saves.
        manifest.PluginFileType = PluginFileType.Dll;
        var pkg = new MelbevoPluginPackage(manifest, zip);
        var saved = Path.Combine(_source, "saved.mpb");
        Assert.Throws<InvalidOperationException>(() => pkg.Save(saved));

        manifest.PluginFileType = PluginFileType.Python;
        pkg.Save(saved);
        Assert.True(File.Exists(saved));
    }

    [Fact]
    public void AFileCanBeAddedToAPackageAfterItIsSaved()
    {
        Package(new Version(1, 0, 0, 0));
        var pkg = new MelbevoPluginPackage(PluginManifest.FromFile(Path.Combine(_source, "Tare.json")), Path.Combine(_source, "tare.py"));
        pkg.Save(Path.Combine(_source, "saved.mpb"));

        // After Save, AddFile still updates the manifest, which lists the bare file name.
        pkg.AddFile(Path.Combine(_source, "lamp.py"));
        Assert.Contains("lamp.py", pkg.Manifest.PluginDataFiles);
    }

    [Fact]
    public void ACancelledInstallLeavesThePluginUninstalled()
    {
        var pkg = new MelbevoPluginPackage(Package(new Version(1, 0, 0, 0)));
        pkg.Open();
        var cancel = new CancellationTokenSource();
        // The token is cancelled on the first progress event. ThrowsAny also accepts subclasses
        // such as TaskCanceledException.
        pkg.InstallProgressChanged += (s, e) => cancel.Cancel();

        Assert.ThrowsAny<OperationCanceledException>(() => pkg.Install(cancel.Token));
        Assert.Empty(PluginManifestHelper.GetInstalledManifests());
    }

    /// <summary>
    /// Packages a one-script plugin through the silent output action (-o) from a manifest and its data file (-d).
    /// </summary>
    private string Package(Version version, string name = "Tare", params ComponentDependency[] dependencies)
    {
        // Every call rewrites the same tare.py, whatever the plugin name.
        var script = Path.Combine(_source, "tare.py");
        File.WriteAllText(script, "print('tare')");
        var manifest = Path.Combine(_source, name + ".json");
        new PluginManifest
        {
            // Each call makes a new PluginId, even for the same name.
            PluginId = Guid.NewGuid(),
            PluginName = name,
            DisplayName = "Tare scale",
            PluginToken = name.ToUpperInvariant(),
            PluginFileType = PluginFileType.Python,
            PluginVersion = version,
            MinumumMelbevoVersion = new Version(4, 3),
            RelativeInstallPath = name,
            Dependencies = dependencies.Length > 0 ? dependencies : null
        }.Save(manifest);

        // -o gives the output folder, -m the manifest and -d the data file. Asserting 0 here fails
        // the calling test at the packaging step.
        Assert.Equal(0, Core.HandleSilentAppStart(new[] { "-s", "-o", _source, "-m", manifest, "-d", script }));
        return Path.Combine(_source, name + "-" + version + ".mpb");
    }
}
