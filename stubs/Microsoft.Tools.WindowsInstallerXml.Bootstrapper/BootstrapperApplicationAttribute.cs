// Stand-in for WiX 3 BootstrapperCore's BootstrapperApplicationAttribute: names the bootstrapper application class of an assembly.
using System;

namespace Microsoft.Tools.WindowsInstallerXml.Bootstrapper
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false)]
    public sealed class BootstrapperApplicationAttribute : Attribute
    {
        public BootstrapperApplicationAttribute(Type bootstrapperApplicationType)
        {
            BootstrapperApplicationType = bootstrapperApplicationType;
        }

        public Type BootstrapperApplicationType { get; }
    }
}
