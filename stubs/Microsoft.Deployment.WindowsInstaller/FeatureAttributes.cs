// Stand-in for Microsoft.Deployment.WindowsInstaller.FeatureAttributes (WiX DTF): the Feature table's Attributes bits.
using System;

namespace Microsoft.Deployment.WindowsInstaller
{
    [Flags]
    public enum FeatureAttributes
    {
        None = 0,
        UIDisallowAbsent = 0x10
    }
}
