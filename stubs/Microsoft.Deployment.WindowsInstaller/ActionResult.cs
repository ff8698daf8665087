// Stand-in for Microsoft.Deployment.WindowsInstaller.ActionResult (WiX DTF): the Windows Installer result codes.
namespace Microsoft.Deployment.WindowsInstaller
{
    public enum ActionResult
    {
        Success = 0,
        UserExit = 1602,
        Failure = 1603,
        NotExecuted = 1626
    }
}
