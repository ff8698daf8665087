// Stand-in for the enumerations of WiX 3 BootstrapperCore (Microsoft.Tools.WindowsInstallerXml.Bootstrapper).
namespace Microsoft.Tools.WindowsInstallerXml.Bootstrapper
{
    public enum LaunchAction { Unknown, Help, Layout, Uninstall, Cache, Install, Modify, Repair, UpdateReplace, UpdateReplaceEmbedded }

    public enum Display { Unknown, Embedded, None, Passive, Full }

    public enum Restart { Unknown, Never, Prompt, Automatic, Always }

    public enum ResumeType { None, Invalid, Interrupted, RebootPending, Reboot, Suspend, Arp }

    public enum RelatedOperation { None, Downgrade, MinorUpdate, MajorUpgrade, Remove, Install, Repair }

    public enum RelationType { None, Detect, Upgrade, Addon, Patch, Dependent, Update }

    public enum FeatureState { Unknown, Absent, Advertised, Local, Source }

    public enum RequestState { None, ForceAbsent, Absent, Cache, Present, Repair }

    public enum PackageState { Unknown, Obsolete, Absent, Cached, Present, Superseded }

    public enum ActionState { None, Uninstall, Install, AdminInstall, Modify, Repair, MinorUpgrade, MajorUpgrade, Patch }

    public enum ApplyRestart { None, RestartRequired, RestartInitiated }

    public enum CacheOperation { Copy, Download, Extract }

    public enum LogLevel { None, Standard, Verbose, Debug, Error }

    public enum Result { Error = -1, None, Ok, Cancel, Abort, Retry, Ignore, Yes, No, Close, Help, TryAgain, Continue, Restart = 14, Suspend, Reload }

    public enum ErrorType { Elevation, Msi, Exe, HttpServerAuthentication, HttpProxyAuthentication, Apply }

    public enum InstallMessage { FatalExit, Error = 0x01000000, Warning = 0x02000000, User = 0x03000000, Info = 0x04000000, ActionStart = 0x08000000, ActionData = 0x09000000, Progress = 0x0A000000 }
}
