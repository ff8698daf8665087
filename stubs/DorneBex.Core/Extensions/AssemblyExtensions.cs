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
    }
}
