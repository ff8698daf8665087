/*
 * Runs a WiX Burn bootstrapper application in quiet mode against BurnHost, which takes the
 * engine's place. BurnHost runs the application with a command line and records the package
 * states, feature states and bundle registration it ends with. Before each test the bundle
 * description is written next to the test assembly. QuietBootstrapper reads it, detects, lets the
 * test pick features, plans and applies through UnattendedInstaller, and quits with the result
 * code that Run returns. Tests cover install, uninstall, repair, a failing package, feature
 * selection, the custom planner and detector, and the installer's log4net configuration.
 */
using System.Xml;
using JS.Common.Logging;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using InstallerUI;
using SELVEREN.Installation;
using Xunit;

namespace ELBELIA.Tests.Installation;

/// <summary>
/// Unattended runs of a small bundle (a permanent prerequisite, a USB driver, a sync runtime, an
/// MSI with a required and two optional features, and a tool package) through 011's detector,
/// planner and unattended installer on the stand-in Burn engine.
/// </summary>
public class UnattendedInstallTests
{
    /// <summary>
    /// Five packages: the first is permanent and named as the prerequisite. The main MSI has three
    /// top-level features, where Core differs from Docs and Samples in its Attributes value; the
    /// tests expect Core installed while the other two follow the selection.
    /// </summary>
    private const string BundleData = """
        <BootstrapperApplicationData xmlns="http://schemas.microsoft.com/wix/2010/BootstrapperApplicationData">
          <WixBundleProperties DisplayName="Melbevo" Compressed="yes" PerMachine="yes" Id="{6A0E6F5C-3C1B-4B0E-9E2F-1D3A5B7C9E01}" UpgradeCode="{0B1C2D3E-4F50-6172-8394-A5B6C7D8E9F0}" />
          <WixPackageProperties Package="Runtime" DisplayName="Runtime" Vital="yes" Permanent="yes" Compressed="yes" DownloadSize="10" PackageSize="10" InstalledSize="20" PackageType="Exe" />
          <WixPackageProperties Package="FTDI64" DisplayName="USB driver" Vital="yes" Permanent="no" Compressed="yes" DownloadSize="2" PackageSize="2" InstalledSize="4" PackageType="Msi" />
          <WixPackageProperties Package="SyncCore86" DisplayName="Sync runtime" Vital="yes" Permanent="no" Compressed="yes" DownloadSize="3" PackageSize="3" InstalledSize="6" PackageType="Msi" />
          <WixPackageProperties Package="Main" DisplayName="Melbevo" Vital="yes" Permanent="no" Compressed="yes" DownloadSize="30" PackageSize="30" InstalledSize="90" PackageType="Msi" />
          <WixPackageProperties Package="Tools" DisplayName="Tools" Vital="yes" Permanent="no" Compressed="yes" DownloadSize="5" PackageSize="5" InstalledSize="9" PackageType="Msi" />
          <WixPackageFeatureInfo Package="Main" Feature="Core" Title="Core" Description="" Parent="" Size="60" Attributes="16" />
          <WixPackageFeatureInfo Package="Main" Feature="Docs" Title="Docs" Description="" Parent="" Size="20" Attributes="0" />
          <WixPackageFeatureInfo Package="Main" Feature="Samples" Title="Samples" Description="" Parent="" Size="10" Attributes="0" />
          <WixMbaPrereqInformation PackageId="Runtime" />
        </BootstrapperApplicationData>
        """;

    /// <summary>
    /// Package ids in bundle order, used to check every package's planned and final state.
    /// </summary>
    private static readonly string[] Packages = { "Runtime", "FTDI64", "SyncCore86", "Main", "Tools" };

    /// <summary>
    /// xUnit builds the class once per test, so the file is rewritten before each test. Every test
    /// reads the same file from the test output folder.
    /// </summary>
    public UnattendedInstallTests()
    {
        File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "BootstrapperApplicationData.xml"), BundleData);
    }

    [Fact]
    public void InstallPlansAndAppliesEveryPackageAndQuitsWithSuccess()
    {
        var host = new BurnHost(new Version(4, 2));
        var application = new QuietBootstrapper();

        var exitCode = Run(host, application, "-quiet");

        Assert.Equal((int)ActionResult.Success, exitCode);
        // Install plans each package Present, and the host ends with all of them present and the
        // bundle installed.
        Assert.All(Packages, p => Assert.Equal(RequestState.Present, application.Planned[p]));
        Assert.All(Packages, p => Assert.Equal(PackageState.Present, host.PackageStates[p]));
        Assert.True(host.BundleInstalled);
    }

    [Fact]
    public void UninstallPlansEachPackageAbsentAndKeepsThePrerequisite()
    {
        // Starts from an installed bundle with every package present. Uninstall plans Main and
        // Tools Absent, but the permanent Runtime stays Present, and the detected bundle still
        // reads as installed.
        var host = new BurnHost(new Version(4, 2)) { BundleInstalled = true };
        foreach (var package in Packages)
        {
            host.PackageStates[package] = PackageState.Present;
        }

        var application = new QuietBootstrapper();

        var exitCode = Run(host, application, "-quiet", "-uninstall");

        Assert.Equal((int)ActionResult.Success, exitCode);
        Assert.Equal(RequestState.Absent, application.Planned["Main"]);
        Assert.Equal(RequestState.Absent, application.Planned["Tools"]);
        Assert.Equal(RequestState.Present, application.Planned["Runtime"]);
        Assert.Equal(PackageState.Absent, host.PackageStates["Main"]);
        Assert.Equal(PackageState.Absent, host.PackageStates["Tools"]);
        Assert.True(application.Bundle.Installed);
    }

    [Fact]
    public void PackageFailingInApplyEndsWithTheFailureCode()
    {
        var host = new BurnHost(new Version(4, 2));
        // Makes the Tools package fail with code 1603 during apply. The run returns Failure and
        // the bundle is not recorded as installed.
        host.PackageErrors["Tools"] = 1603;

        var exitCode = Run(host, new QuietBootstrapper(), "-quiet");

        Assert.Equal((int)ActionResult.Failure, exitCode);
        Assert.False(host.BundleInstalled);
    }

    [Fact]
    public void OptionalFeatureThatIsNotSelectedStaysAbsent()
    {
        var host = new BurnHost(new Version(4, 2));
        // The select callback runs after detection and before planning. Samples is requested local
        // and Docs absent, while Core, left untouched, still ends up local.
        var application = new QuietBootstrapper(bundle =>
        {
            bundle.FindFeature("Samples").RequestedInstallState = FeatureState.Local;
            bundle.FindFeature("Docs").RequestedInstallState = FeatureState.Absent;
        });

        Assert.Equal((int)ActionResult.Success, Run(host, application, "-quiet"));

        Assert.Equal(FeatureState.Absent, host.FeatureStates[("Main", "Docs")]);
        Assert.Equal(FeatureState.Local, host.FeatureStates[("Main", "Samples")]);
        Assert.Equal(FeatureState.Local, host.FeatureStates[("Main", "Core")]);
    }

    [Fact]
    public void MelbevoUninstallLeavesTheUsbDriverAndSyncRuntimeInstalled()
    {
        var host = new BurnHost(new Version(4, 2)) { BundleInstalled = true };
        foreach (var package in Packages)
        {
            host.PackageStates[package] = PackageState.Present;
        }

        // With the custom planner, uninstall removes Main but keeps the USB driver and sync
        // runtime packages present.
        var application = new QuietBootstrapper(planner: (ba, bundle) => new MelbevoPlanner(ba, bundle, LogManager.GetLogger("MelbevoPlanner")));

        Assert.Equal((int)ActionResult.Success, Run(host, application, "-quiet", "-uninstall"));

        Assert.Equal(PackageState.Present, host.PackageStates["FTDI64"]);
        Assert.Equal(PackageState.Present, host.PackageStates["SyncCore86"]);
        Assert.Equal(PackageState.Absent, host.PackageStates["Main"]);
    }

    [Fact]
    public void InstallersDetectorAndPlannerRepairTheProductButOnlyKeepTheDriversPresent()
    {
        var host = new BurnHost(new Version(4, 2)) { BundleInstalled = true };
        foreach (var package in Packages)
        {
            host.PackageStates[package] = PackageState.Present;
        }

        // With the custom detector and planner together, repair plans Main as Repair and the two
        // driver packages as Present. Every package is still present afterwards.
        var application = new QuietBootstrapper(
            planner: (ba, bundle) => new MelbevoPlanner(ba, bundle, LogManager.GetLogger("MelbevoPlanner")),
            detector: (ba, bundle) => new MelbevoInstallDetector(ba, bundle, LogManager.GetLogger("MelbevoInstallDetector")));

        Assert.Equal((int)ActionResult.Success, Run(host, application, "-quiet", "-repair"));

        Assert.True(application.Bundle.Installed);
        Assert.Equal(RequestState.Repair, application.Planned["Main"]);
        Assert.Equal(RequestState.Present, application.Planned["FTDI64"]);
        Assert.Equal(RequestState.Present, application.Planned["SyncCore86"]);
        Assert.All(Packages, p => Assert.Equal(PackageState.Present, host.PackageStates[p]));
    }

    [Fact]
    public void InstallerLogConfigurationIsLog4NetXmlWritingThroughTheInstallerLogFile()
    {
        var configuration = new XmlDocument();
        // The embedded LogConfig resource must parse with log4net as its root element. The file
        // appender's converter type name must resolve to InstallerLogFilePatternConverter.
        configuration.LoadXml(InstallerUI.Properties.Resources.LogConfig);

        Assert.Equal("log4net", configuration.DocumentElement.Name);
        Assert.Equal(typeof(InstallerLogFilePatternConverter), Type.GetType(configuration.SelectSingleNode("//file/converter/type/@value").Value));
    }

    /// <summary>
    /// host.Run blocks until the application quits, so it runs on a task. The test fails if no quit
    /// comes within 20 seconds, and the task's result is the code passed to Engine.Quit.
    /// </summary>
    private static int Run(BurnHost host, BootstrapperApplication application, params string[] commandLine)
    {
        var run = Task.Run(() => host.Run(application, commandLine));
        Assert.True(run.Wait(TimeSpan.FromSeconds(20)), "The bundle did not quit.");
        return run.Result;
    }

    /// <summary>
    /// The quiet path of InstallationBootstrapper.Run without its WPF parts: read the bundle data
    /// from the application's folder, detect, let the caller select features, install unattended
    /// and quit with the result.
    /// </summary>
    private sealed class QuietBootstrapper(Action<Bundle> select = null, Func<BootstrapperApplication, Bundle, Planner> planner = null, Func<BootstrapperApplication, Bundle, Detector> detector = null) : BootstrapperApplication
    {
        public Dictionary<string, RequestState> Planned { get; } = new();

        public Bundle Bundle { get; private set; }

        protected override void Run()
        {
            // Reads the bundle file from the assembly's folder, where the constructor wrote it,
            // with the same engine version 4.2 that the host uses.
            var folder = Path.GetDirectoryName(GetType().Assembly.Location);
            Bundle = new Bundle(File.ReadAllText(Path.Combine(folder, "BootstrapperApplicationData.xml")), new Version(4, 2));
            (detector?.Invoke(this, Bundle) ?? new Detector(this, Bundle)).Detect();
            // The caller's selection runs after detection and before planning, so it sets the
            // requested feature states that planning uses.
            select?.Invoke(Bundle);
            // Subscribed before planning starts, so every package's requested state is recorded as
            // the planner reports it.
            PlanPackageComplete += (_, e) => Planned[e.PackageId] = e.Requested;
            // Falls back to the default Planner when the test supplies none. Command.Action is the
            // install, uninstall or repair action given on the command line.
            var result = new UnattendedInstaller(this, planner?.Invoke(this, Bundle) ?? new Planner(this, Bundle), LogManager.GetLogger("UnattendedInstallTests")).PlanAndApply(Command.Action);
            // Quitting with the result ends host.Run, and the result becomes the exit code the
            // test reads.
            Engine.Quit((int)result);
        }
    }
}
