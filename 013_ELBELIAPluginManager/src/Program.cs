/*
 * Entry point that installs an assembly resolver before starting the WPF App. Assemblies the
 * runtime cannot find are then loaded from resources embedded in this executable.
 */
using System;
using System.Reflection;
using System.Globalization;
using System.IO;

namespace ELBELIA.PluginManager
{
    internal class Program
    {
        [STAThread]
        public static void Main()
        {
            // The handler must be attached before App.Main runs, so that dependencies needed by
            // App can be satisfied from the embedded resources.
            AppDomain.CurrentDomain.AssemblyResolve += OnResolveAssembly;
            try { App.Main(); }
            catch (Exception ex)
            {
               Console.WriteLine(ex.Message, ex);
            }

        }

        private static Assembly OnResolveAssembly(object sender, ResolveEventArgs args)
        {
            Assembly curAssem = Assembly.GetExecutingAssembly();
            AssemblyName assName = new AssemblyName(args.Name);

            string path = assName.Name + ".dll";
            // A non-neutral culture puts the culture folder first: assembly Foo with culture "de"
            // is looked up as resource "de\Foo.dll", while a neutral one is just "Foo.dll".
            if (!assName.CultureInfo.Equals(CultureInfo.InvariantCulture))
                path = string.Format("{0}\\{1}", assName.CultureInfo, path);

            using (Stream stream = curAssem.GetManifestResourceStream(path))
            {
                // Returning null lets the runtime continue its normal failure for assemblies not
                // embedded here.
                if (stream == null)
                    return null;

                byte[] assemblyRawBytes = new byte[stream.Length];
                stream.Read(assemblyRawBytes, 0, assemblyRawBytes.Length);

                // The assembly is loaded from the in-memory bytes rather than from a file path.
                return Assembly.Load(assemblyRawBytes);
            }
        }
    }
}
