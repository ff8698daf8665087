// Stand-in for JS.Common.AssemblyExtensions: where an assembly runs from.
using System.IO;
using System.Reflection;

namespace JS.Common
{
    public static class AssemblyExtensions
    {
        /// <summary>
        /// The folder the assembly's file lies in.
        /// </summary>
        public static string RunningDirectory(this Assembly assembly)
        {
            return Path.GetDirectoryName(assembly.Location);
        }
    }
}
