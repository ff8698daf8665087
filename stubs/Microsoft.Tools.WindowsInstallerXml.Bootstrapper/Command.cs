// Stand-in for WiX 3 BootstrapperCore's Command: the command line Burn was started with.
namespace Microsoft.Tools.WindowsInstallerXml.Bootstrapper
{
    public struct Command
    {
        internal Command(LaunchAction action, Display display, Restart restart, ResumeType resume)
        {
            Action = action;
            Display = display;
            Restart = restart;
            Resume = resume;
        }

        public LaunchAction Action { get; }

        public Display Display { get; }

        public Restart Restart { get; }

        public ResumeType Resume { get; }
    }
}
