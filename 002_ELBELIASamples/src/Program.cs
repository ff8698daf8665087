/*
 * The entry point shows a splash screen, hooks assembly resolution, then runs the WPF App. A
 * missing assembly is first looked up as an embedded resource named after it, with a culture
 * folder prefix for satellite assemblies. If no resource matches, it is loaded from the Binaries
 * folder under the configured devices folder. A static list of in-progress paths keeps
 * FindAssembly from re-entering itself for the same path.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace ELBELIA.Samples
{
    class Program
    {
        /// <summary>
        /// Used to prevent infinite recursion when an assembly is not found, which can happen with the standard resolution along with WPF UI.
        /// </summary>
        private static readonly List<string> SearchingAssemblies = new List<string>();
        /// <summary>
        /// Loaded on first use by FindAssembly and then reused for later lookups.
        /// </summary>
        private static AppSettings _settings;
        
        /// <summary>
        /// WPF requires the UI thread to be single-threaded apartment.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            var splashscreen = new SplashScreen("Resources/HM_Logo_Reversed_V.png");
            // Passing true lets the splash screen close itself once the application has finished
            // loading.
            splashscreen.Show(true);
            
            // Hooked before App.Main so that assemblies needed during startup can also be resolved
            // here.
            AppDomain.CurrentDomain.AssemblyResolve += OnResolveAssembly;
            
            App.Main();
        }
        private static Assembly OnResolveAssembly(object sender, ResolveEventArgs args)
        {
            Assembly exec = Assembly.GetExecutingAssembly();
            var assemblyName = new AssemblyName(args.Name);
            var path = assemblyName.Name + ".dll";
            // For example, "Foo.resources, Culture=de" maps to "de\Foo.resources.dll", while a
            // neutral-culture name maps to "Foo.resources.dll".
            if (assemblyName.CultureInfo != null && !assemblyName.CultureInfo.Equals(CultureInfo.InvariantCulture))
            {
                path = string.Format("{0}\\{1}", assemblyName.CultureInfo, path);
            }

            using (Stream stream = exec.GetManifestResourceStream(path))
            {
                if (stream == null)
                {
                    // When, for some reason, the runtime is unable to resolve the assembly we'll manually
                    // check the devices folder on disk for a match and load that.
                    return FindAssembly(assemblyName, path);
                }
                var assemblyRawBytes = new byte[stream.Length];
                stream.Read(assemblyRawBytes, 0, assemblyRawBytes.Length);
                // The assembly is loaded from the resource's raw bytes, not from a file on disk.
                return Assembly.Load(assemblyRawBytes);
            }
        }

        public static Assembly FindAssembly(AssemblyName assemblyName, string path)
        {
            // Returning null for a path already being searched lets the runtime fail that nested
            // lookup instead of recursing.
            if (SearchingAssemblies.Contains(path))
            {
                return null;
            }

            try
            {
                SearchingAssemblies.Add(path);
                // Loading settings can itself require resolving assemblies, and the guard above
                // covers that case.
                if (_settings == null)
                {
                    _settings = AppSettings.Load();
                }

                var devicesFolder = _settings.DevicesFolder;

                if (Directory.Exists(devicesFolder))
                {
                    var binaries = Path.Combine(devicesFolder, Locations.DeviceBinaries);

                    if (Directory.Exists(binaries))
                    {
                        // The expected file is <DevicesFolder>\Binaries\<path>, for example
                        // ...\Binaries\Foo.dll.
                        var expectedAssembly = Path.Combine(binaries, path);

                        if (File.Exists(expectedAssembly))
                        {
                            // Resolve full path to the assmebly.
                            expectedAssembly = Path.GetFullPath(expectedAssembly);
                            return Assembly.LoadFile(expectedAssembly);
                        }
                    }
                }

                // Returning null leaves the load failure to the runtime.
                return null;
            }
            finally
            {
                // The path is removed in finally so a later request for the same assembly can
                // search again, even after an exception.
                SearchingAssemblies.Remove(path);
            }
        }
    }
}
