// Stand-in for Microsoft.Deployment.WindowsInstaller.InstallerException (WiX DTF).
using System;

namespace Microsoft.Deployment.WindowsInstaller
{
    public class InstallerException : SystemException
    {
        public InstallerException(string msg)
            : base(msg)
        {
        }
    }
}
