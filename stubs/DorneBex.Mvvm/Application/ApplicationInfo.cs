// Stands in for DorneBex.Mvvm.ApplicationInfo of the maker's MVVM library: name and version of the running program.
using System;
using System.Reflection;

namespace DorneBex.Mvvm
{
    public sealed class ApplicationInfo
    {
        public ApplicationInfo(Assembly assembly)
        {
            var name = assembly.GetName();
            Name = name.Name ?? string.Empty;
            Version = name.Version ?? new Version(0, 0);
        }

        public string Name { get; }

        public Version Version { get; }

        /// <summary>"major.minor", e.g. "5.2".</summary>
        public string VersionMajorMinor => Version.ToString(2);
    }
}
