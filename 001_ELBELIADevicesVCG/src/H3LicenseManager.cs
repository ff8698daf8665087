/*
 * Checks whether the H3 plugin is licensed by finding its installed manifest and running an
 * external plugin manager executable against it. Validate first looks for the manifest, then finds
 * the executable: next to this assembly, then in a source repository layout, then at a fixed
 * installed path. It runs the executable with the manifest path and counts the plugin as licensed
 * only when standard output reads exactly "valid". A success is cached in a static flag for the
 * life of the process; a failure is not cached, so the next call checks again.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace ELBELIA.Devices.VCG
{
    internal static class H3LicenseManager
    {
        internal const string PluginManagerExeName = "PluginManager.exe";
        internal const string PluginManagerInstalledLocation = @"C:\Program Files (x86)\HarvestMaster\Melbevo\PluginManager.exe";
        internal const string PluginDirectory = @"C:\AllaLix\Melbevo\Plugins\.plugins";
        internal const string H3PluginToken = "MPH3";

        /// <summary>
        /// Set only by Validate; once it is true, later calls return at once without running the
        /// executable.
        /// </summary>
        private static bool _isLicenseValidated;

        public static bool Validate(IDeviceLogger logger)
        {
            try
            {
                if (_isLicenseValidated)
                    return true;

                // Because of the short-circuit &&, the executable runs only when the manifest file
                // exists.
                _isLicenseValidated = TryGetInstalledManifestPath(logger, out var manifestPath) &&
                                      RunPluginManagerLicenseCheck(logger, manifestPath);

                return _isLicenseValidated;
            }
            catch (Exception e)
            {
                // Any exception, including the DirectoryNotFoundException from FindPluginManager,
                // is logged and reported as unlicensed without changing the cached flag.
                logger.Error("Error occurred while validating H3 license.", e);
                return false;
            }
        }

        /// <summary>
        /// Gets the installed `MPH3.json` file
        /// </summary>
        private static bool TryGetInstalledManifestPath(IDeviceLogger logger, out string manifestPath)
        {
            // The manifest name is the plugin token plus .json, inside the plugin directory.
            manifestPath = Path.Combine(PluginDirectory, $"{H3PluginToken}.json");

            if (!File.Exists(manifestPath))
            {
                logger.Warn($"H3 plugin is not installed at {manifestPath}");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks if the H3 PluginToken is within the token file using the PluginManager EXE
        /// </summary>
        private static bool RunPluginManagerLicenseCheck(IDeviceLogger logger, string manifestPath)
        {
            var pluginManagerPath = FindPluginManager(logger);

            var output = new StringBuilder();

            var process = new Process();
            process.StartInfo.FileName = pluginManagerPath;
            process.StartInfo.Arguments = $"-s -v {manifestPath}";
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.RedirectStandardOutput = true;
            // UseShellExecute must be false for the stream redirection set above to work.
            process.StartInfo.UseShellExecute = false;

            process.OutputDataReceived += (a, b) =>
            {
                // Lines are appended without separators; the final null Data at end of stream
                // appends nothing.
                output.Append(b.Data);
            };

            process.ErrorDataReceived += (a, b) =>
            {
                if (!string.IsNullOrEmpty(b.Data))
                    logger.Error($"CLI ERROR: {b.Data}");
            };

            logger.Info($"Validating H3 license with arguments: {process.StartInfo.Arguments}");
            // The asynchronous reads must begin after Start. The parameterless WaitForExit also
            // waits for the redirected streams to finish, so the output is complete when it is
            // read below.
            process.Start();
            process.BeginErrorReadLine();
            process.BeginOutputReadLine();
            process.WaitForExit();

            var responseOutput = output.ToString();
            logger.Debug($"Validation result: {responseOutput}");

            // Exact, case-sensitive match: output "valid" gives true, while "Valid" or any extra
            // text, such as a second line joined on, gives false.
            return responseOutput == "valid";
        }

        internal static string FindPluginManager(IDeviceLogger logger)
        {
            // Searching starts from the directory of the assembly that contains PlotCollector; a
            // null directory throws, and Validate catches it.
            var deviceCoreRoot = Path.GetDirectoryName(typeof(PlotCollector).Assembly.Location);

            if (deviceCoreRoot == null)
                throw new DirectoryNotFoundException("Failed to find PluginManager.exe");

            logger.Debug($"ELBELIA.DeviceCore root: {deviceCoreRoot}");

            // When not run within the Melbevo-Devicecore directory then default to the installed location
            var pluginManagerDll = Path.Combine(deviceCoreRoot, PluginManagerExeName);

            // Search order is next to that assembly, then the repository layout, then the
            // installed-location constant, which is returned without checking that it exists.
            if (File.Exists(pluginManagerDll))
                return pluginManagerDll;

            var pluginManager = FindPluginManagerInRepository(logger, deviceCoreRoot);
            return pluginManager ?? PluginManagerInstalledLocation;
        }

        /// <summary>
        /// Attempts to find the PluginManager.exe during development <para />
        /// Example first execution: 'Source' repository
        /// <code>PluginManager.exe -s -v MPH3.json</code>
        ///
        /// Example from Ramdisk: '.ramdisk' repository
        /// <code>PluginManager.exe -s -v C:\Allalix\Melbevo\Plugins\MPH3.json</code>
        /// <para>When not able to find the plugin manager, default to C:\Program Files (x86)\HarvestMaster\Melbevo\PluginManager.exe</para>
        /// </summary>
        private static string FindPluginManagerInRepository(IDeviceLogger logger, string deviceCoreRoot)
        {
            logger.Warn("Searching other directories for PluginManager.exe");

            string repositoryRootDirectory;
            // Example: a root of X:\work\Source\Bin\Debug splits to X:\work\ as the repository
            // root; a path without "Source" returns null, so the caller falls back.
            if (deviceCoreRoot.Contains("Source"))
                repositoryRootDirectory = deviceCoreRoot.Split(new[] { "Source" }, StringSplitOptions.RemoveEmptyEntries)[0];
            else
            {
                logger.Warn($"Could not determine repository root from {deviceCoreRoot}");
                return null;
            }

            logger.Debug($"Repository root {repositoryRootDirectory}");
            var pluginManagerDirectory = Path.Combine(repositoryRootDirectory, "Source", "Plugins", "PluginInstaller", "PluginInstaller");

            if (Directory.Exists(pluginManagerDirectory))
            {
                // Returns the first match of a recursive search; if several exist, enumeration
                // order decides which one.
                foreach (var fileName in Directory.EnumerateFiles(pluginManagerDirectory, PluginManagerExeName, SearchOption.AllDirectories))
                {
                    logger.Debug($"Found PluginManager.exe at {fileName}");
                    return fileName;
                }
            }

            logger.Warn($"Failed to find {PluginManagerExeName}. Falling back to installed location.");
            return null;
        }
    }
}
