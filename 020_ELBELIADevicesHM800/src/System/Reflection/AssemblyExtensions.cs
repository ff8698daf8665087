using System;
using System.IO;
using System.Reflection;
using System.Linq;

namespace System.Reflection
{
    /// <summary>
    /// Provides a container for static extentions to the Assembly class.
    /// </summary>
    internal static class AssemblyExtensions
    {
        /// <summary>
        /// Given an assembly this function will attempt to convert its code base directory to the physical address.
        /// </summary>
        /// <param name="assembly">The assembly.</param>
        /// <returns>Physical address of the assembly's directory.</returns>
        internal static string RunningDirectory(this Assembly assembly)
        {
            if (assembly == null) throw new ArgumentNullException("assembly");
            // CodeBase is a file URI, so the directory part still has the "file:" form, for
            // example file:\C:\app, until converted below.
            string path = Path.GetDirectoryName(assembly.CodeBase);
            if (String.IsNullOrEmpty(path) == false)
            {
                //Convert from URI format to actual path
                Uri uri = new Uri(path);
                // LocalPath turns the URI into a plain path, for example C:\app.
                return uri.LocalPath;
            }
            // Empty string, not null, when there is no directory part.
            return String.Empty;
        }
    }
}
