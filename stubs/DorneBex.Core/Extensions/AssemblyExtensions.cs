// Stands in for the assembly helpers of the maker's core library.
using System.Reflection;

namespace DorneBex.Core
{
    public static class AssemblyExtensions
    {
        /// <summary>The AssemblyInformationalVersion, or the assembly version when there is none.</summary>
        public static string GetInformationalVersion(this Assembly assembly)
            => assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
               ?? assembly.GetName().Version?.ToString()
               ?? string.Empty;

        /// <summary>The assembly version cut to major.minor.patch.</summary>
        public static System.Version GetMajorMinorPatchVersion(this Assembly assembly)
        {
            var version = assembly.GetName().Version ?? new System.Version(0, 0, 0);
            return new System.Version(version.Major, version.Minor, System.Math.Max(version.Build, 0));
        }
    }
}
