/*
 * Runs the plugin manager without a UI. HandleSilentAppStart parses the arguments and loads a
 * plugin package, either from an .mpb file or from a manifest. It then installs, repairs,
 * uninstalls, saves or license-checks that package. It returns 0 on success, or one of the named
 * constants when the manifest path is empty, the file does not exist or the package cannot be
 * loaded. Logger is shared static state used here and by Arguments, so it has to be set before the
 * first call. The GetPropertyName overloads read a member name out of a lambda expression.
 */
using System;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using GalaSoft.MvvmLight.Messaging;
using ELBELIA.PluginManager.Properties;
using ELBELIA.Plugins;
using ELBELIA.Plugins.Hosting;
using JS.Common;
using JS.Common.Logging;

namespace ELBELIA.PluginManager
{
    public static class Core
    {
        /// <summary>
        /// These are the process exit codes returned by HandleSilentAppStart; 0 means the action
        /// completed.
        /// </summary>
        public const int InvalidManifest = 1;
        public const int ManifestFileDoesNotExist = 2;
        public const int FailedToLoadMpb = 3;

        public static ILogger Logger { get; set; }

        /// <summary>
        /// Works only for lambdas whose body is a plain member access such as () =&gt; obj.Name;
        /// any other body fails the cast with InvalidCastException. A null expression yields null.
        /// </summary>
        public static string GetPropertyName<T>(Expression<Func<T>> exp)
        {
            if (null == exp)
                return null;
            var body = (MemberExpression)exp.Body;
            return body.Member.Name;
        }

        public static string GetPropertyName<TObject, TResult>(Expression<Func<TObject, TResult>> exp)
        {
            if (null == exp)
                return null;

            var body = (MemberExpression)exp.Body;
            return body.Member.Name;
        }

        public static string GetPropertyName<TObject>(Expression<Func<TObject, object>> exp)
        {
            if (null == exp)
                return null;

            var body = (MemberExpression)exp.Body;
            return body.Member.Name;
        }

        public static int HandleSilentAppStart(string[] args)
        {
            var startup = new Arguments(args);

            if (string.IsNullOrEmpty(startup.ManifestFile))
                return InvalidManifest;

            if (!File.Exists(startup.ManifestFile))
            {
                return ManifestFileDoesNotExist;
            }
            // The extension comparison is case-sensitive, so "Plugin.MPB" is handled as a manifest
            // file rather than a package.
            var isMpb = Path.GetExtension(startup.ManifestFile) == ".mpb";
            Logger.Info(string.Format("Slient CLI execute: {0} - {1}", startup.Action, startup.ManifestFile));
            MelbevoPluginPackage pkg;
            PluginManifest manifest;
            if (isMpb)
            {
                // A package that fails to open returns FailedToLoadMpb.
                try
                {
                    pkg = new MelbevoPluginPackage(startup.ManifestFile);
                    pkg.Open();
                    manifest = pkg.Manifest;
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.Message, ex);
                    Console.WriteLine("ERROR: Failed to load plugin package. See log file for more info.");
                    return FailedToLoadMpb;
                }
            }
            else
            {
                try
                {
                    manifest = PluginManifest.FromFile(startup.ManifestFile);

                    var installedPackageLocation = MelbevoPluginPackage.GetInstalledPackagePath(manifest);

                    // The installed package is reused unless its location is empty or missing, or
                    // unless -d was given. In those cases a package is built from the manifest
                    // plus the listed data files.
                    if (string.IsNullOrEmpty(installedPackageLocation) || !File.Exists(installedPackageLocation) || startup.Flags.Contains(Arguments.ArgumentFlag.DataDirectory))
                    {
                        pkg = new MelbevoPluginPackage(manifest, startup.DataFiles.ToArray());
                    }
                    else
                    {
                        pkg = new MelbevoPluginPackage(installedPackageLocation);
                        pkg.Open();
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.Message, ex);
                    Console.WriteLine("ERROR: Failed to load plugin package. See log file for more info.");
                    return FailedToLoadMpb;
                }
            }
            switch (startup.Action)
            {
                case Arguments.StartupAction.Install:
                    pkg.Install(CancellationToken.None);
                    break;
                case Arguments.StartupAction.Uninstall:
                    // Uninstall goes through the manifest helper when a manifest was loaded, and
                    // falls back to the package's own Uninstall otherwise.
                    if (manifest != null)
                        PluginManifestHelper.Uninstall(manifest);
                    else
                        pkg.Uninstall(true);
                    break;
                // Repair performs the same Install call as the install action.
                case Arguments.StartupAction.Repair:
                    pkg.Install(CancellationToken.None);
                    break;
                case Arguments.StartupAction.Output:
                    // The parent folder of the output path is created first, so the save below has
                    // a folder to write into.
                    var dir = Path.GetDirectoryName(startup.OutputPath);
                    if (!Directory.Exists(dir))
                        Directory.CreateDirectory(dir);
                    string path;
                    try
                    {
                        // An existing directory gets a generated file name: output "C:\out" for
                        // plugin Foo version 1.2 saves to C:\out\Foo-1.2.mpb. GetAttributes throws
                        // for a path that does not exist yet, and the catch then uses the path
                        // itself as the file name.
                        if ((File.GetAttributes(startup.OutputPath) & FileAttributes.Directory) ==
                            FileAttributes.Directory)
                            path = Path.Combine(startup.OutputPath, pkg.Manifest.PluginName + "-" + pkg.Manifest.PluginVersion + ".mpb");
                        else
                            path = startup.OutputPath;
                    }
                    catch
                    {
                        path = startup.OutputPath;
                    }
                    Console.WriteLine("Saving manifest to: {0}", path);
                    pkg.Save(path);
                    break;
                case Arguments.StartupAction.Validate:
                    ValidateLicense(manifest, pkg);
                    break;
                // None and Active (from -a) end here. The message is printed, and
                // ArgumentOutOfRangeException propagates to the caller instead of an exit code.
                default:
                    Console.WriteLine(string.Format("ERROR: unexpected startup action {0}", startup.Action));
                    throw new ArgumentOutOfRangeException();
            }
            return 0;
        }

        /// <summary>
        /// Prints "valid" or an error line to the console and the log. The result does not change
        /// the exit code, which stays 0.
        /// </summary>
        private static void ValidateLicense(PluginManifest manifest, MelbevoPluginPackage pkg)
        {
            const string isValidMessage = "valid";

            // A manifest whose developer key equals this literal is reported valid without reading
            // any stored license.
            if (manifest.DeveloperKey == "<developer-key>")
            {
                Logger.Info(manifest.PluginName + " is valid because it's using the developer key");
                Console.WriteLine(isValidMessage);
                return;
            }

            Logger.Debug("Validating license for " + manifest.PluginName + ": " + pkg.InstalledPackageLocation);
            // The license is looked up in the folder that holds the installed package file.
            var pluginDir = Path.GetDirectoryName(pkg.InstalledPackageLocation);
            var lp = PluginLoader.GetLicenseProvider(manifest, pluginDir).GetStoredLicenseProvision(false);
            if (lp.LicenseState == JS.Common.Licensing.LicenseState.Valid)
            {
                Logger.Info(manifest.PluginName + " has a valid license");
                Console.WriteLine(isValidMessage);
                return;
            }

            var message = string.Format("ERROR: Invalid license state - {0}", lp.LicenseState);
            Logger.Error(message);
            Console.WriteLine(message);
        }
    }

    /// <summary>
    /// Carries only a message, which it passes to the base Exception.
    /// </summary>
    public class DependencyNotInstalledException : Exception
    {
        public DependencyNotInstalledException(string msg)
            : base(msg)
        {

        }
    }
}
