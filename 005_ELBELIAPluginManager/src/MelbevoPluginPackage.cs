/*
 * Reads, writes, installs and uninstalls plugin packages stored as zip archives with the .mpb
 * extension. A Single package holds a manifest.json and a plugin.zip at its root, and a Multi
 * package holds nested .mpb files. An instance is either built in memory from a manifest and
 * source file paths, or from an existing archive. For an archive, the package type is read at
 * construction and the manifests are loaded by Open, which Install calls when no manifest is
 * loaded yet. Install extracts or copies the files under the plugin directory, writes the
 * manifest, raises progress and completion events, and stores a copy of the package so
 * UninstallSingle can later find it by name. Multi packages are installed in repeated passes, each
 * one installing only the packages whose dependencies are already met.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ELBELIA.Alta;
using ELBELIA.PluginManager.Properties;
using ELBELIA.Plugins;
using Ionic.Zip;

namespace ELBELIA.PluginManager
{
    /// <summary>
    /// An instance is file-backed when _existingFilePath is set, and in-memory otherwise.
    /// InstallSingle and Open both branch on that, and SaveSingle turns an in-memory instance into
    /// a file-backed one.
    /// </summary>
    public class MelbevoPluginPackage
    {
        /// <summary>
        /// Besides naming saved packages, this extension is how nested bundles are recognised
        /// inside a Multi archive, and how stored copies are matched in the manifests folder.
        /// </summary>
        public const string Extension = ".mpb";

        /// <summary>
        /// Holds one manifest for a Single package and one per nested bundle for a Multi package.
        /// It stays null for an archive-based instance until Open succeeds; Manifest exposes only
        /// the first element.
        /// </summary>
        private PluginManifest[] _manifests;
        private readonly BundleType _type;
        /// <summary>
        /// Keyed by manifest. For in-memory packages the values are the source paths given to the
        /// constructor or AddFile. After Open, each value is that manifest's own PluginDataFiles
        /// list, which holds file names rather than paths.
        /// </summary>
        private Dictionary<PluginManifest, IList<string>> _pluginFiles;
        /// <summary>
        /// Null for packages built from a manifest and files. It is set for archive-based packages
        /// and by SaveSingle, and InstallSingle uses it to choose between extracting plugin.zip and
        /// copying loose files.
        /// </summary>
        private string _existingFilePath;
        /// <summary>
        /// Lazily filled cache of installed manifests, used only by the instance overload of
        /// EnsureDependencyInstalled.
        /// </summary>
        private IList<PluginManifest> _installedPlugins;

        /// <summary>
        /// Builds an in-memory Single package. Each source path is kept in full, and only its file
        /// name is added to the manifest's PluginDataFiles, once per name. For example,
        /// "C:\a\x.dll" and "C:\b\x.dll" both stay in the file list, but PluginDataFiles gets
        /// "x.dll" only once.
        /// </summary>
        public MelbevoPluginPackage(PluginManifest pluginManifest, params string[] pluginFiles)
        {
            _pluginFiles = new Dictionary<PluginManifest, IList<string>>();
            if (pluginFiles != null)
            {
                _pluginFiles.Add(pluginManifest, pluginFiles.ToList());
            }
            _manifests = new PluginManifest[] { pluginManifest };
            // The manifest's list is swapped for a new List copy, so the names added below go to a
            // list owned here and not to the collection the caller had assigned.
            pluginManifest.PluginDataFiles = pluginManifest.PluginDataFiles == null ? new List<string>() : new List<string>(pluginManifest.PluginDataFiles);
            if (pluginFiles != null)
            {
                foreach (var file in pluginFiles)
                {
                    var filename = Path.GetFileName(file);
                    if (!pluginManifest.PluginDataFiles.Contains(filename))
                    {
                        pluginManifest.PluginDataFiles.Add(filename);
                    }
                }
            }
            _type = BundleType.Single;
        }

        /// <summary>
        /// Only classifies the archive here; no manifest is read until Open runs. An archive with
        /// neither a manifest.json entry nor any .mpb entry is rejected with
        /// InvalidOperationException.
        /// </summary>
        public MelbevoPluginPackage(string mppFilePath)
        {
            _pluginFiles = new Dictionary<PluginManifest, IList<string>>();
            _existingFilePath = mppFilePath;
            var type = GetBundleType(mppFilePath);
            if (type == BundleType.None)
            {
                throw new InvalidOperationException(string.Format(Resources.MelbevoPluginPackage_MelbevoPluginPackage_PluginPackage_is_missing_manifest_or_is_misformed____0__, Path.GetFileName(mppFilePath)));
            }
            else
            {
                _type = type;
            }
        }
        /// <summary>
        /// Returns false without reading anything when there is no backing file, which is always
        /// the case for in-memory packages. Otherwise the result of the type-specific open is
        /// returned.
        /// </summary>
        public bool Open()
        {
            if (string.IsNullOrEmpty(_existingFilePath) || !File.Exists(_existingFilePath))
                return false;
            switch (Type)
            {
                case BundleType.Single:
                    return OpenSingle();
                case BundleType.Multi:
                    return OpenMulti();
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        /// <summary>
        /// Extracts each nested .mpb into the temp MultiBundle folder and opens it only to read its
        /// manifest. A nested bundle whose Manifest stays null is logged and skipped rather than
        /// failing the whole open.
        /// </summary>
        private bool OpenMulti()
        {
            var destFolder = Path.Combine(Path.GetTempPath(), "MultiBundle");
            var needsToBeCreated = false;
            // The temp folder is wiped only when it already exists and its path does not contain
            // the archive's directory. For example, an archive in a downloads folder outside the
            // temp path causes a leftover MultiBundle folder to be cleared.
            if (Directory.Exists(destFolder))
            {
                var path = Path.GetDirectoryName(_existingFilePath);
                if (string.IsNullOrEmpty(path) || !destFolder.Contains(path))
                {
                    Directory.Delete(destFolder, true);
                    needsToBeCreated = true;
                }
            }
            if (needsToBeCreated)
            {
                Directory.CreateDirectory(destFolder);
            }
            var manifests = new List<PluginManifest>();
            using (var zip = new ZipFile(_existingFilePath))
            {
                foreach (var entry in zip)
                {
                    if (Path.GetExtension(entry.FileName) == Extension)
                    {
                        // The subfolder is named after the outer archive, so all nested bundles
                        // land together. For example, set.mpb holding a.mpb and b.mpb gives
                        // MultiBundle\set\a.mpb and MultiBundle\set\b.mpb. The entry name, and
                        // then four characters of a new GUID, are used only when the name is
                        // empty.
                        var folderpath = Path.GetFileNameWithoutExtension(_existingFilePath);
                        if (string.IsNullOrEmpty(folderpath))
                        {
                            folderpath = Path.GetFileNameWithoutExtension(entry.FileName);
                            if (string.IsNullOrEmpty(folderpath))
                            {
                                folderpath = Guid.NewGuid().ToString().Substring(0, 4);
                            }
                        }
                        var filepath = Path.Combine(destFolder, folderpath, entry.FileName);
                        entry.Extract(Path.Combine(destFolder, folderpath), ExtractExistingFileAction.OverwriteSilently);
                        // The nested path goes through the same classification, so a nested bundle
                        // that is itself Multi is opened recursively.
                        var mpb = new MelbevoPluginPackage(filepath);
                        mpb.Open();
                        if (mpb.Manifest == null)
                        {
                            Core.Logger.WarnFormatted("Failed to find manifest inside of {0}", entry.FileName);
                            continue;
                        }
                        manifests.Add(mpb.Manifest);
                    }
                }
            }
            // The manifests are replaced only after the whole archive is read, and each manifest
            // is mapped to its own PluginDataFiles list.
            _manifests = manifests.ToArray();
            _pluginFiles = new Dictionary<PluginManifest, IList<string>>();
            foreach (var m in manifests)
            {
                _pluginFiles.Add(m, m.PluginDataFiles);
            }
            return true;
        }
        /// <summary>
        /// Extracts manifest.json into the temp root, parses it and deletes the temporary copy. It
        /// returns false when the archive has no entry with exactly that name.
        /// </summary>
        private bool OpenSingle()
        {
            var dest = Path.GetTempPath();
            using (var zip = new ZipFile(_existingFilePath))
            {
                foreach (var entry in zip)
                {
                    if (entry.FileName == "manifest.json")
                    {
                        entry.Extract(dest, ExtractExistingFileAction.OverwriteSilently);
                        var json = Path.Combine(dest, "manifest.json");
                        var manifest = PluginManifest.FromFile(json);
                        _manifests = new[] { manifest };//just a single bundle type file... has 1 manifest
                        _pluginFiles = new Dictionary<PluginManifest, IList<string>>() { { manifest, manifest.PluginDataFiles } };
                        File.Delete(json);
                        return true;
                    }
                }
            }
            return false;//If made it here, not a valid .mpb
        }

        /// <summary>
        /// Same result as the static overload; it also logs how many milliseconds the archive scan
        /// took.
        /// </summary>
        public BundleType GetBundleType()
        {
            var start = DateTime.Now;
            var bundleType = GetBundleType(_existingFilePath);
            var delta = DateTime.Now - start;
            Core.Logger.DebugFormatted("Time to determine bundletype: {0} ms", delta.TotalMilliseconds);
            return bundleType;
        }

        /// <summary>
        /// Entries are scanned in archive order. A manifest.json seen before a second .mpb means
        /// Single, and a second .mpb means Multi at once. For example, [a.mpb, manifest.json] gives
        /// Single, while [a.mpb, b.mpb, manifest.json] gives Multi.
        /// </summary>
        public static BundleType GetBundleType(string mppFilePath)
        {
            var melbevoBundles = 0;
            using (var zip = new ZipFile(mppFilePath))
            {
                foreach (var entry in zip)
                {
                    if (entry.FileName == "manifest.json")
                    {
                        return BundleType.Single;
                    }
                    if (Path.GetExtension(entry.FileName) == Extension)
                    {
                        melbevoBundles += 1;
                        if (melbevoBundles > 1)
                        {
                            return BundleType.Multi;
                        }
                    }
                }
            }
            // Exactly one .mpb and no manifest.json still counts as Multi; no match at all gives
            // None.
            if (melbevoBundles > 0)
            {
                return BundleType.Multi;
            }
            return BundleType.None;
        }

        /// <summary>
        /// Rejects a null or empty path list and replaces any file already at the target. The
        /// result is built through the path constructor, so it throws when none of the added files
        /// is recognised as an .mpb or manifest.json entry.
        /// </summary>
        public static MelbevoPluginPackage CreateMultiBundle(string filepath, IEnumerable<string> bundlePaths)
        {
            var paths = bundlePaths?.ToArray();
            if (bundlePaths == null || paths.Length == 0)
            {
                throw new InvalidOperationException("At least 1 bundle must be included in a multi bundle");
            }
            
            if (File.Exists(filepath))
            {
                Core.Logger.WarnFormatted("Overwritting existing file {0}", filepath);
                File.Delete(filepath);
            }
            using (var multi = new ZipFile(filepath))
            {
                multi.AddFiles(paths);
                multi.Save(filepath);
            }

            return new MelbevoPluginPackage(filepath);
        }        
        public string FilePath
        {
            get { return _existingFilePath; }
        }

        /// <summary>
        /// Path.Combine returns the second argument unchanged when it is rooted, and GetFullPath
        /// resolves ".." segments. Either can move the result outside MelbevoPluginDirectory, which
        /// is why InstallSingle and ValidateManifest check the final path. This requires Manifest
        /// to be non-null.
        /// </summary>
        private string ExtractionLocation
        {
            get { return Path.GetFullPath(Path.Combine(Locations.MelbevoPluginDirectory, Manifest.RelativeInstallPath)); }
        }
        public PluginManifest Manifest
        {
            // Null when nothing is loaded; for Multi packages only the first nested manifest is
            // returned.
            get { return _manifests != null && _manifests.Length > 0 ? _manifests[0] : null; }
        }
        public PluginManifest[] Manifests
        {
            get { return _manifests; }
        }
        public BundleType Type
        {
            get { return _type; }
        }
        /// <summary>
        /// Single packages only. The full path goes into the first file list when that exact string
        /// is not already there, and the bare file name goes into PluginDataFiles when missing.
        /// </summary>
        public void AddFile(string filepath)
        {
            if (Type != BundleType.Single)
                throw new InvalidOperationException("AddFile(string) can only be called on single bundle types");
            var first = _pluginFiles.First();
            var files = first.Value;
            if (!files.Contains(filepath))
                files.Add(filepath);
            //next check if it has been added to the plguin data files
            if (Manifest.PluginDataFiles == null)
            {
                Manifest.PluginDataFiles = new List<string>();
            }
            var filename = Path.GetFileName(filepath);
            if (!Manifest.PluginDataFiles.Contains(filename))
            {
                Manifest.PluginDataFiles.Add(filename);
            }
        }
        /// <summary>
        /// Only the path is removed; the file name stays in PluginDataFiles. SaveSingle rebuilds
        /// that list from the zip it creates, so a saved package lists only the files actually
        /// packed.
        /// </summary>
        public void RemoveFile(string filepath)
        {
            if (Type != BundleType.Single)
                throw new InvalidOperationException("RemoveFile(string) can only be called on MelbevoPluginBundles of type Single");
            _pluginFiles.First().Value.Remove(filepath);
        }        
        public RunWorkerCompletedEventArgs Uninstall()
        {
            // The default also deletes the package file and its stored copies.
            return Uninstall(true);
        }
        /// <summary>
        /// Only Single packages are acted on. The returned args always carry no error and no
        /// cancellation, including for Multi packages.
        /// </summary>
        public RunWorkerCompletedEventArgs Uninstall(bool removeBundle)
        {
            if (Type == BundleType.Single)
            {
                UninstallSingle(this, removeBundle);
            }
            return new RunWorkerCompletedEventArgs(null, null, false);
        }
        /// <summary>
        /// Deletes the installed manifest. It then removes every file under the extraction location
        /// whose relative name matches an entry of the package's plugin.zip, and deletes
        /// directories only when they end up empty. Files placed there from elsewhere are left
        /// alone. This needs the backing archive to be readable.
        /// </summary>
        private static void UninstallSingle(MelbevoPluginPackage singleBundle, bool removeBundle)
        {
            if (singleBundle.Type != BundleType.Single)
            {
                throw new InvalidOperationException("UninstallSingle can only be called on bundles of type Single");
            }
            var manifest = singleBundle.Manifest;
            var existingFilePath = singleBundle._existingFilePath;
            var extractionLocation = singleBundle.ExtractionLocation;
            if (manifest == null)
                return;
            Core.Logger.Info("Beginning uninstall of plugin " + manifest.PluginId);
            var manifestInstallLocation = PluginManifestHelper.GetInstallPath(manifest);
            if (File.Exists(manifestInstallLocation))
                File.Delete(manifestInstallLocation);
            using (var zip = new ZipFile(existingFilePath))
            {

                foreach (var entry in zip)
                {
                    if (entry.FileName != "plugin.zip")
                        continue;
                    entry.Extract(Path.GetTempPath(), ExtractExistingFileAction.OverwriteSilently);
                    var pluginzip = Path.Combine(Path.GetTempPath(), "plugin.zip");
                    var folders = new List<string>();
                    using (var pluginZipFile = new ZipFile(pluginzip))
                    {
                        foreach (var e in pluginZipFile)
                        {
                            var localdest = Path.Combine(extractionLocation, e.FileName);
                            // Directories are only collected here and handled after all files are
                            // gone. A file that cannot be deleted is logged, and the loop carries
                            // on with the remaining entries.
                            if (File.Exists(localdest) || Directory.Exists(localdest))
                            {
                                if (File.GetAttributes(localdest).HasFlag(FileAttributes.Directory))
                                {
                                    folders.Add(localdest);
                                }
                                else
                                {
                                    if (File.Exists(localdest))
                                    {
                                        try
                                        {
                                            File.Delete(localdest);
                                        }
                                        catch (Exception ex)
                                        {

                                            Core.Logger.Error(ex.Message, ex);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Deepest paths go first, so children are emptied before their parents are
                    // tested. For example, ext\a\b with three separators is checked before ext\a
                    // with two.
                    foreach (var folder in folders.OrderByDescending(p => p.Count(c => c == Path.DirectorySeparatorChar || c == Path.AltDirectorySeparatorChar)))
                    {
                        if (!Directory.EnumerateFileSystemEntries(folder).Any())
                        {
                            Directory.Delete(folder);
                        }
                    }
                    File.Delete(pluginzip);
                    // The install folder itself is removed only when nothing else remains in it.
                    if (!Directory.EnumerateFileSystemEntries(extractionLocation).Any())
                    {
                        Directory.Delete(extractionLocation);
                    }
                }
            }
            if (removeBundle)
            {
                //Delete the file
                if (File.Exists(existingFilePath))
                    File.Delete(existingFilePath);

                // Stored copies follow the "<PluginName>-<version>.mpb" naming of
                // GetInstalledPackagePath. The Version.TryParse filter keeps other plugins that
                // share the prefix. For PluginName "Foo", "Foo-1.2.0.mpb" is deleted, but
                // "Foo-bar-1.0.mpb" is kept because "bar-1.0" does not parse as a version.
                foreach (var file in Directory.GetFiles(Locations.MelbevoPluginManifests, string.Format("{0}-*{1}", manifest.PluginName, Extension)).Where(f => Version.TryParse(Path.GetFileNameWithoutExtension(f).Substring(manifest.PluginName.Length + 1), out _)))
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch (Exception ex)
                    {
                        Core.Logger.Error(ex.Message, ex);
                    }
                }
            }
        }
        /// <summary>
        /// Opens the archive only when no manifest is loaded, so in-memory packages skip Open. It
        /// throws when opening fails or still yields no manifest.
        /// </summary>
        public RunWorkerCompletedEventArgs Install(CancellationToken token)
        {
            if (Manifest == null && (!Open() || Manifest == null))
            {
                throw new InvalidOperationException(Resources.MelbevoPluginPackage_Install_Failed_to_open_mpb_file_for_installation);
            }
            if (Type == BundleType.Single)
            {
                return InstallSingle(token);
            }
            else
            {
                return InstallMulti(token);
            }
        }
        /// <summary>
        /// Clears and refills the temp MultiBundle folder, then opens every .mpb found at any
        /// depth. The first half of the progress range tracks files scanned; with four files, the
        /// second gives (2/4*100)/2 = 25. Nested packages raise progress on their own events, which
        /// are not subscribed here, so the next report from this instance is the final 100.
        /// </summary>
        private RunWorkerCompletedEventArgs InstallMulti(CancellationToken token)
        {
            IList<MelbevoPluginPackage> packagesToInstall = new List<MelbevoPluginPackage>();
            var destFolder = Path.Combine(Path.GetTempPath(), "MultiBundle");
            //clear the multibundle folder if it exists...
            if (Directory.Exists(destFolder))
            {
                Directory.Delete(destFolder, true);
            }
            Directory.CreateDirectory(destFolder);
            //Extract the zip
            using (var multiBundle = new ZipFile(_existingFilePath))
            {
                multiBundle.ExtractAll(destFolder);
            }
            //We've extracted the contents now lets get the actual .mpb in the folder, and make sure that sucessful.
            var filesInFolder = Directory.GetFiles(destFolder, "*", SearchOption.AllDirectories);
            var progress = 0;
            foreach (var filePath in filesInFolder)
            {
                if (Path.GetExtension(filePath) == Extension)
                {
                    var plugin = new MelbevoPluginPackage(filePath);
                    plugin.Open();
                    packagesToInstall.Add(plugin);
                }
                progress += 1;
                ReportInstallProgress((int)(((double)progress / filesInFolder.Length) * 100) / 2);
            }
            // Cancellation is checked once between extraction and the install passes.
            token.ThrowIfCancellationRequested();
            var result = InstallPackages(packagesToInstall, token);
            ReportInstallProgress(100);
            return result;
        }
        /// <summary>
        /// Installs a collection of plugins
        /// </summary>
        public static void InstallPackages(ICollection<MelbevoPluginPackage> packagesToInstall)
        {
            InstallPackages(packagesToInstall, CancellationToken.None);
        }
        /// <summary>
        /// Each pass installs the packages whose dependencies are met by the installed manifests,
        /// re-read for every dependency, then recurses on the rest. With [A, B], where A needs B, A
        /// is skipped and B installed in pass one, and A installs in pass two. With [B, A], both
        /// install in one pass. The result is that of the last Install call.
        /// </summary>
        private static RunWorkerCompletedEventArgs InstallPackages(ICollection<MelbevoPluginPackage> packagesToInstall, CancellationToken token)
        {
            RunWorkerCompletedEventArgs result = null;
            var numInQueue = packagesToInstall.Count;
            //First, we call install on each package if it's dependencies are already installed
            IList<MelbevoPluginPackage> installed = new List<MelbevoPluginPackage>();
            foreach (var melbevoBundle in packagesToInstall)
            {
                // A package with a null Dependencies array is always installed in the first pass,
                // so every package left over later has a non-null array.
                var depsInstalled = true;
                if (melbevoBundle.Manifest.Dependencies != null)
                {
                    if (
                        melbevoBundle.Manifest.Dependencies.Any(
                            dependency =>
                                !EnsureDependencyInstalled(dependency,
                                    PluginManifestHelper.GetInstalledManifests())))
                    {
                        depsInstalled = false;
                    }
                }
                if (depsInstalled)
                {
                    // An exception from one package's Install propagates at once, and the
                    // remaining packages in the pass are not attempted.
                    result = melbevoBundle.Install(token);
                    installed.Add(melbevoBundle);
                }
            }
            //then, remove all the installed from packagesbundles..
            foreach (var installedBundle in installed)
            {
                packagesToInstall.Remove(installedBundle);
            }
            //Check for any isues where it doesn't match because we werent able to install
            //any of the dependencies
            if (packagesToInstall.Count == numInQueue)
            {
                //Dependencies arent resolveable. throw an error if thats the case
                foreach (var fail in packagesToInstall)
                {
                    Core.Logger.ErrorFormatted("Failed to install {0}:{1} because dependencies were not installed", fail.Manifest.PluginName, fail.Manifest.PluginId);
                    foreach (var dependency in fail.Manifest.Dependencies)
                    {
                        if (!EnsureDependencyInstalled(dependency, PluginManifestHelper.GetInstalledManifests()))
                        {
                            Core.Logger.ErrorFormatted("Required dependency {2}:{3}:{4} was not installed.  Plugin {0}:{1} will not be installed",
                                fail.Manifest.PluginName, fail.Manifest.PluginVersion, dependency.ComponentName, dependency.MinimumComponentVersion,
                                dependency.ComponentId);
                        }
                    }
                }
                throw new DependencyNotInstalledException(string.Format(Resources.MelbevoPluginPackage_InstallPackages_Failed_to_install__0__packages_because_the_required_dependencies_could_not_be_found, packagesToInstall.Count));
            }
            if (packagesToInstall.Count > 0)
            {
                result = InstallPackages(packagesToInstall, token);
            }
            return result;
        }
        /// <summary>
        /// Validates first: the type, the manifest, an extraction path containing AllaLixRoot, an
        /// existing AllaLixRoot folder, and met dependencies. Then it replaces any earlier install,
        /// writes the manifest, places the files, reports completion and keeps a copy of the
        /// package in the manifests folder.
        /// </summary>
        private RunWorkerCompletedEventArgs InstallSingle(CancellationToken token)
        {
            if (Type != BundleType.Single)
            {
                throw new InvalidOperationException("InstallSingle should only be called on bundle types Single");
            }
            if (Manifest == null)
            {
                throw new InvalidOperationException("Cannot install without manifest");
            }
            // This is a substring test on the resolved full path, so the root may appear anywhere
            // in it.
            if (ExtractionLocation.Contains(Alta.Locations.AllaLixRoot) == false)
            {
                var error = string.Format(Resources.MelbevoPluginPackage_InstallSingle_Invalid_install_path__0____Plugin_installer_will_only_install_to__1_, ExtractionLocation, Alta.Locations.AllaLixRoot);
                Core.Logger.Error(error);
                throw new InvalidOperationException(error);
            }
            if (!Directory.Exists(Alta.Locations.AllaLixRoot))
            {
                var error = Resources.MelbevoPluginPackage_InstallSingle_Melbevo_must_be_installed_before_plugins_can_be_installed;
                Core.Logger.Error(error);
                throw new InvalidOperationException(error);
            }
            if (Manifest == null)
            {
                throw new NullReferenceException(Resources.MelbevoPluginPackage_InstallSingle_Plugin_package_must_have_a_manifest_in_order_to_install);
            }
            if (Manifest.Dependencies != null && Manifest.Dependencies.Length > 0)
            {
                // Uses the instance cache, which is loaded once and not refreshed as other
                // packages install, unlike the static check in InstallPackages.
                foreach (var pluginDependency in Manifest.Dependencies)
                {
                    if (!EnsureDependencyInstalled(pluginDependency))
                    {
                        var error = string.Format(Resources.MelbevoPluginPackage_InstallSingle_Plugin_requires_dependency__0___1__which_is_not_installed, pluginDependency.ComponentName, pluginDependency.MinimumComponentVersion);
                        Core.Logger.Error(error);
                        throw new DependencyNotInstalledException(error);
                    }
                }
            }
            // An existing manifest means a reinstall. Only a strictly newer installed version
            // stops it; an equal version is uninstalled and installed again.
            var manifestPath = PluginManifestHelper.GetInstallPath(Manifest);
            if (File.Exists(manifestPath))
            {
                //This plugin was previously installed... we should just do an upgrade?
                Core.Logger.InfoFormatted("{0} was previously installed, Checking version for upgrade.", Manifest.PluginToken);
                try
                {
                    var alreadyInstalledManifest = PluginManifest.FromFile(manifestPath);
                    if (alreadyInstalledManifest.PluginVersion > Manifest.PluginVersion)
                    {
                        Core.Logger.Info("Version installed is greater. Skipping install of this version.");
                        return new RunWorkerCompletedEventArgs(null, null, false);
                    }
                    // A disabled state is carried over to the new manifest before the old install
                    // is removed.
                    if (alreadyInstalledManifest.Disabled)
                    {
                        Manifest.Disabled = alreadyInstalledManifest.Disabled;
                        Core.Logger.InfoFormatted("Updating disabled state for {0} to {1} because existing install had it disabled", Manifest.PluginName, Manifest.Disabled);
                    }
                    PluginManifestHelper.Uninstall(alreadyInstalledManifest);
                }
                catch (Exception ex)
                {
                    Core.Logger.ErrorFormatted("Error uninstalling plugin {0}", Manifest.PluginToken);
                    Core.Logger.Error(ex.Message, ex);
                    return new RunWorkerCompletedEventArgs(null, ex, false);
                }
            }
            try
            {
                // A manifest marked for uninstall installs nothing and is not stored. It still
                // reports 100 and raises completion so listeners see it finish.
                if (Manifest.PluginUninstall)
                {
                    Core.Logger.Info("Skipping install of plugin " + Manifest.DisplayName + ", manifest marked as uninstall.");
                    //report everything as completed, otherwise theres no point adding this manifest to the plugins collection
                    ReportInstallProgress(100);
                    var e = new RunWorkerCompletedEventArgs(null, null, false);
                    ReportInstallCompleted(e);
                    return e;
                }
                var extractedFilenames = new List<string>();
                Core.Logger.Info("Beginning package install to " + ExtractionLocation);
                // When cancellation is seen before any file is written, listeners get a cancelled
                // completion, and then OperationCanceledException is thrown.
                if (token.IsCancellationRequested)
                {
                    var e = new RunWorkerCompletedEventArgs(null, null, true);
                    ReportInstallCompleted(e);
                    token.ThrowIfCancellationRequested();//throw
                    return e;
                }
                //We need to write the manifest.json to the install folder now that it's installed...
                Manifest.Save(PluginManifestHelper.GetInstallPath(Manifest));
                //If this is an existing path...
                if (_existingFilePath != null)
                {
                    if (!Directory.Exists(ExtractionLocation))
                    {
                        Directory.CreateDirectory(ExtractionLocation);
                    }
                    using (var zip = new ZipFile(_existingFilePath))
                    {
                        ReportInstallProgress(0);
                        foreach (var entry in zip)
                        {
                            if (entry.FileName != "plugin.zip")
                                continue;
                            var completed = 0;
                            // Extract takes a directory, so plugin.zip is written inside a new
                            // random temp folder, and its path is that folder plus "plugin.zip".
                            var pluginZip = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                            entry.Extract(pluginZip, ExtractExistingFileAction.OverwriteSilently);
                            var pluginZipPath = Path.Combine(pluginZip, "plugin.zip");
                            var cancelled = false;
                            using (var pluginZipFile = new ZipFile(pluginZipPath))
                            {
                                // A fresh random folder is made the outer archive's TempFileFolder
                                // for the extraction, and it is removed afterwards in the finally
                                // block.
                                var extractionDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                                if (Directory.Exists(extractionDir))
                                    Directory.Delete(extractionDir);
                                Directory.CreateDirectory(extractionDir);
                                zip.TempFileFolder = extractionDir;
                                try
                                {
                                    foreach (var e in pluginZipFile)
                                    {
                                        try
                                        {
                                            e.Extract(ExtractionLocation, ExtractExistingFileAction.OverwriteSilently);
                                        }
                                        catch (Exception ex)
                                        {
                                            Core.Logger.Error(ex.Message, ex);
                                        }
                                        // The target path is recorded even when extraction failed,
                                        // so cancellation cleanup covers every entry it reached.
                                        extractedFilenames.Add(Path.Combine(ExtractionLocation, e.FileName));
                                        if (token.IsCancellationRequested)
                                        {
                                            Core.Logger.Info("Cleaning install files up after cancellation requested");
                                            foreach (var file in extractedFilenames)
                                            {
                                                File.Delete(file);
                                            }
                                            cancelled = true;
                                            break;
                                        }
                                        completed += 1;
                                        // The divisor is the entry count plus one, which keeps
                                        // extraction below 100 until the final report. For
                                        // example, three entries give 25, 50 and 75, then 100
                                        // after the try block.
                                        ReportInstallProgress((int)(((float)completed / (pluginZipFile.Count + 1)) * 100));
                                    }
                                }
                                finally
                                {
                                    if (Directory.Exists(extractionDir))
                                    {
                                        Directory.Delete(extractionDir);
                                    }
                                }
                            }
                            // After a cancelled extraction, the temp plugin.zip and the installed
                            // manifest are deleted, a cancelled completion is raised, and the
                            // cancellation is thrown.
                            if (cancelled)
                            {
                                File.Delete(pluginZipPath);
                                File.Delete(PluginManifestHelper.GetInstallPath(Manifest));
                                var e = new RunWorkerCompletedEventArgs(null, null, true);
                                ReportInstallCompleted(e);
                                token.ThrowIfCancellationRequested();
                                return e;
                            }
                        }
                    }
                }
                else//A hybrid type...
                {
                    // In-memory packages copy the source files flat into the install folder by
                    // file name. Two sources named x.dll in different folders end as one file, the
                    // later copy overwriting the earlier.
                    if (_pluginFiles == null || _pluginFiles.Count == 0)
                    {
                        throw new InvalidOperationException(Resources.MelbevoPluginPackage_InstallSingle_No_plugin_files_found_to_install);
                    }
                    var filesCopied = 0;
                    if (Manifest.PluginDataFiles == null)
                    {
                        Manifest.PluginDataFiles = new List<string>();
                    }
                    if (!Directory.Exists(ExtractionLocation))
                        Directory.CreateDirectory(ExtractionLocation);
                    foreach (var file in _pluginFiles.First().Value)
                    {
                        var filename = Path.GetFileName(file);
                        // GetFileName returns null only for a null path; an empty name leaves the
                        // install folder itself as the destination.
                        var dest = Path.Combine(ExtractionLocation, filename ?? string.Empty);
                        File.Copy(file, dest, true);
                        filesCopied += 1;
                        extractedFilenames.Add(dest);
                        if (!Manifest.PluginDataFiles.Contains(filename))
                        {
                            Manifest.PluginDataFiles.Add(filename);
                        }
                        // Integer percentage: with three files it reports 33, 66 and 100.
                        ReportInstallProgress(filesCopied * 100 / _pluginFiles.First().Value.Count);
                        if (token.IsCancellationRequested)
                        {
                            Core.Logger.Info("Cleaning install files up after cancellation requested");
                            foreach (var del in extractedFilenames)
                            {
                                File.Delete(del);
                            }
                            File.Delete(PluginManifestHelper.GetInstallPath(Manifest));
                            token.ThrowIfCancellationRequested();//force cancellation, also false positives from RunWorkerCompletedEventArgs.cs
                            return new RunWorkerCompletedEventArgs(null, null, token.IsCancellationRequested);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Cancellation passes through untouched, because its cleanup was already done
                // where it was detected.
                if (ex is OperationCanceledException)
                {
                    throw;
                }
                Core.Logger.Error(ex.Message, ex);
                Core.Logger.Info("Uninstalling failed install");
                // Any other failure rolls back the files and manifest through Uninstall(false),
                // raises completion with the error, and rethrows.
                Uninstall(false);//clean up a failed install, keeping the package file it came from
                var e = new RunWorkerCompletedEventArgs(null, ex, token.IsCancellationRequested);
                ReportInstallCompleted(e);
                throw;
            }
            // On success the completion event fires before the package copy below is stored.
            ReportInstallProgress(100);
            var args = new RunWorkerCompletedEventArgs(null, null, token.IsCancellationRequested);
            ReportInstallCompleted(args);
            //Copy the mpb file to a folder that we know for convenient uninstalling later

            //if it has existing file path, then it IS a .mpb file and we need to copy the file
            if (!string.IsNullOrEmpty(_existingFilePath))
            {
                // A file-backed package is stored by copying its archive, and only when nothing
                // exists yet at the stored name for that plugin name and version.
                if (!File.Exists(InstalledPackageLocation))
                    File.Copy(_existingFilePath, InstalledPackageLocation, true);
            }
            else//otherwise we have all the file detail necessecary and would save normally
            {
                if (!File.Exists(InstalledPackageLocation))
                {
                    // An in-memory package is built into a new .mpb at the stored location; Save
                    // also makes this instance file-backed from then on.
                    Save(InstalledPackageLocation);
                }
            }
            return args;
        }
        /// <summary>
        /// The cache is reloaded whenever it is null or empty, so an empty install list is fetched
        /// again on each call.
        /// </summary>
        private bool EnsureDependencyInstalled(ComponentDependency dependency)
        {
            if (_installedPlugins == null || _installedPlugins.Count == 0)
            {
                _installedPlugins = PluginManifestHelper.GetInstalledManifests();
            }
            return EnsureDependencyInstalled(dependency, _installedPlugins);
        }
        /// <summary>
        /// A dependency is met when any installed manifest with the same id has a version at least
        /// the minimum. For example, minimum 1.2 is met by 1.3 and not by 1.1. A null list always
        /// gives false.
        /// </summary>
        public static bool EnsureDependencyInstalled(ComponentDependency dependency, IEnumerable<PluginManifest> installedPlugins)
        {
            if (installedPlugins == null)
                return false;
            return installedPlugins.Where(manifest => manifest.PluginId == dependency.ComponentId).Any(manifest => manifest.PluginVersion >= dependency.MinimumComponentVersion);
        }
        public string InstalledPackageLocation
        {
            get { return GetInstalledPackagePath(Manifest); }
        }
        
        /// <summary>
        /// Builds "&lt;PluginName&gt;-&lt;PluginVersion&gt;.mpb" inside MelbevoPluginManifests; for
        /// example, "Foo" at 1.2.0 maps to Foo-1.2.0.mpb. UninstallSingle matches this same
        /// pattern.
        /// </summary>
        public static string GetInstalledPackagePath(PluginManifest manifest)
        {
            var filename = manifest.PluginName + "-" + manifest.PluginVersion + Extension;
            return Path.Combine(Locations.MelbevoPluginManifests, filename);
        }
        private void ReportInstallCompleted(RunWorkerCompletedEventArgs args)
        {
            InstallCompleted?.Invoke(this, args);
        }
        public Task<RunWorkerCompletedEventArgs> UninstallAsync(CancellationToken token, bool removeBundle)
        {
            // The folder for stored package copies is created hidden on first use, before the work
            // moves to the thread pool.
            if (!Directory.Exists(Locations.MelbevoPluginManifests))
                Directory.CreateDirectory(Locations.MelbevoPluginManifests).Attributes = FileAttributes.Directory | FileAttributes.Hidden;
            return Task.Run(() => Uninstall(removeBundle));
        }
        public Task<RunWorkerCompletedEventArgs> InstallAsync(CancellationToken token)
        {
            // Uses the same hidden-folder setup as UninstallAsync. Install runs on the thread
            // pool, so its exceptions, cancellation included, surface through the returned Task.
            if (!Directory.Exists(Locations.MelbevoPluginManifests))
                Directory.CreateDirectory(Locations.MelbevoPluginManifests).Attributes = FileAttributes.Directory | FileAttributes.Hidden;
            return Task.Run(() => Install(token));
        }
        public Task<RunWorkerCompletedEventArgs> InstallAsync()
        {
            return InstallAsync(CancellationToken.None);
        }
        /// <summary>
        /// Both events are raised on whichever thread runs the install, which is a thread-pool
        /// thread when InstallAsync is used.
        /// </summary>
        public event EventHandler<ProgressChangedEventArgs> InstallProgressChanged;
        public event RunWorkerCompletedEventHandler InstallCompleted;
        private void ReportInstallProgress(int percentage)
        {
            InstallProgressChanged?.Invoke(this, new ProgressChangedEventArgs(percentage, null));
        }
        /// <summary>
        /// Only Single packages can be written; Multi packages throw NotSupportedException.
        /// </summary>
        public void Save(string filepath)
        {
            if (string.IsNullOrEmpty(filepath))
                throw new ArgumentNullException("filepath");
            if (Type == BundleType.Single)
            {
                SaveSingle(filepath);
            }
            else
            {
                throw new NotSupportedException("Only single bundles can be saved");
            }
        }
        /// <summary>
        /// The order matters. The plugin.zip is built first, PluginDataFiles is replaced with the
        /// zip's non-directory entry names, and validation then checks those names. The package is
        /// written only when validation passes.
        /// </summary>
        private void SaveSingle(string filepath)
        {
            if (Type != BundleType.Single)
            {
                throw new InvalidOperationException("SaveSingle can only be called on Single type bundles");
            }
            var packagedFiles = CreatePluginZip(this);
            var filenames = new List<string>();
            using (var packagedFilesZip = new ZipFile(packagedFiles))
            {
                filenames.AddRange(
                    packagedFilesZip.Entries.Where(entry => !entry.IsDirectory)
                        .Select(entry => entry.FileName)
                );
            }

            Manifest.PluginDataFiles = filenames;
            ValidateManifest();
            SavePackageFile(filepath, packagedFiles);
            // From here on the instance is file-backed, so a later install extracts from this
            // archive instead of copying source files.
            _existingFilePath = filepath;
        }
        private void SavePackageFile(string filepath, string zippedPluginFiles)
        {
            //extension always gets changed to .mpb
            var savepath = Path.ChangeExtension(filepath, Extension);
            if (File.Exists(savepath))
            {
                Core.Logger.InfoFormatted("Overwritting {0}", savepath);
                File.Delete(savepath);
            }
            // Any file already at the target was removed above, so the archive is created new.
            var zip = new ZipFile(savepath);
            // Both files are placed at the archive root, under the exact names "plugin.zip" and
            // "manifest.json" that GetBundleType, OpenSingle, InstallSingle and UninstallSingle
            // look for.
            zip.AddFile(zippedPluginFiles, string.Empty);
            var manifestPath = Path.Combine(Path.GetTempPath(), "manifest.json");
            Manifest.Save(manifestPath);
            zip.AddFile(manifestPath, string.Empty);
            zip.Save();
            // The temporary manifest and plugin.zip are deleted once the archive has been saved.
            File.Delete(manifestPath);
            File.Delete(zippedPluginFiles);
        }
        /// <summary>
        /// When the only source is a .zip file, in any letter case, it is copied as-is to
        /// plugin.zip in the temp folder. Otherwise, directories are added with their contents at
        /// the archive root and files are added at the root. This needs an entry keyed by Manifest,
        /// or the dictionary lookup throws.
        /// </summary>
        private static string CreatePluginZip(MelbevoPluginPackage bundle)
        {
            if (bundle.Manifest.PluginDataFiles == null)
            {
                bundle.Manifest.PluginDataFiles = new List<string>();
            }
            var tempZipPath = Path.Combine(Path.GetTempPath(), "plugin.zip");
            if (bundle._pluginFiles[bundle.Manifest].Count == 1)//check if it's already a zip... and make sure it's NOT a directory
            {
                var ext = Path.GetExtension(bundle._pluginFiles[bundle.Manifest][0]);
                if (!string.IsNullOrEmpty(ext))
                {
                    ext = ext.ToLower();
                    if (ext == ".zip")
                    {
                        File.Copy(bundle._pluginFiles[bundle.Manifest][0], tempZipPath, true);
                        return tempZipPath;
                    }
                }
            }
            using (var zip = new ZipFile())
            {
                foreach (var file in bundle._pluginFiles[bundle.Manifest])
                {
                    if (File.GetAttributes(file).HasFlag(FileAttributes.Directory))
                    {
                        // An empty archive path puts the directory's contents at the root. For
                        // example, a source folder "bin" holding app.dll yields an entry "app.dll"
                        // and not "bin/app.dll".
                        zip.AddDirectory(file, string.Empty);
                    }
                    else
                    {
                        // UpdateFile replaces any entry of the same name, so of two sources named
                        // alike only the later one is kept.
                        zip.UpdateFile(file, String.Empty);
                    }
                }
                if (File.Exists(tempZipPath))
                    File.Delete(tempZipPath);
                zip.Save(tempZipPath);
            }
            return tempZipPath;
        }
        private void ValidateManifest()
        {
            ValidateManifest(Manifest);
        }
        /// <summary>
        /// The checks run in order and throw on the first field that is missing. The resolved
        /// install path must then contain AllaLixRoot. Finally the data files are scanned, and the
        /// manifest's PluginFileType must match what was found.
        /// </summary>
        public static void ValidateManifest(PluginManifest manifest)
        {
            if (manifest.PluginId == Guid.Empty)
            {
                ThrowInvalidManifest("PluginId");
                return;
            }
            if (manifest.PluginVersion == null)
            {
                ThrowInvalidManifest("PluginVersion");
                return;
            }
            if (manifest.MinumumMelbevoVersion == null)
            {
                ThrowInvalidManifest("MinimumMelbevoVersion");
                return;
            }
            if (manifest.RelativeInstallPath == null)
            {
                ThrowInvalidManifest("RelativeInstallPath");
                return;
            }
            if (string.IsNullOrEmpty(manifest.PluginToken))
            {
                ThrowInvalidManifest("PluginToken");
                return;
            }
            if (manifest.PluginDataFiles == null || manifest.PluginDataFiles.Count == 0)
            {
                ThrowInvalidManifest("PluginDataFiles");
                return;
            }
            // The same resolution as ExtractionLocation, but taken from the given manifest, so
            // this static overload also works without an instance.
            var install = Path.GetFullPath(Path.Combine(Locations.MelbevoPluginDirectory, manifest.RelativeInstallPath));
            if (install.Contains(Alta.Locations.AllaLixRoot) == false)
            {
                ThrowInvalidManifest("RelativeInstallPath");
            }
            var hasDLLs = false;
            var hasPython = false;
            var numFiles = 0;
            foreach (var pluginDataFile in manifest.PluginDataFiles)
            {
                var extension = Path.GetExtension(pluginDataFile);
                if (extension != null)
                {
                    extension = extension.ToLower();
                    if (extension == ".py")
                    {
                        hasPython = true;
                    }
                    else if (extension == ".dll")
                    {
                        hasDLLs = true;
                    }
                    else if (extension == ".zip")
                    {
                        // A .zip data file is opened at the path as listed, so a bare file name
                        // resolves against the current directory.
                        var zip = new ZipFile(pluginDataFile);
                        foreach (var fileentry in zip)
                        {
                            extension = Path.GetExtension(fileentry.FileName);
                            if (!string.IsNullOrEmpty(extension))
                            {
                                extension = extension.ToLower();
                                if (extension == ".py")
                                {
                                    hasPython = true;
                                    // The scan stops at the first .py or .dll inside a zip. A zip
                                    // with entries [a.dll, b.py] sets only hasDLLs.
                                    break;
                                }
                                else if (extension == ".dll")
                                {
                                    hasDLLs = true;
                                    break;
                                }
                            }
                        }
                    }
                }
                numFiles += 1;
            }
            if (numFiles == 0)
            {
                throw new InvalidOperationException(Resources.MelbevoPluginPackage_ValidateManifest_Invalid_plugin_files___A_directory_is_not_a_valid_plugin_file);
            }
            // Any PluginFileType other than Python or Dll is rejected with
            // ArgumentOutOfRangeException.
            switch (manifest.PluginFileType)
            {
                case PluginFileType.Python:
                    if (!hasPython)
                    {
                        throw new InvalidOperationException(string.Format("Plugin Manifest states the plugin package is a {0} plugin but no file of type {1} was found in the package", PluginFileType.Python, ".py"));
                    }
                    break;
                case PluginFileType.Dll:
                    // A Dll plugin with no .dll file passes only when its PluginType is
                    // GlobalPlugin.
                    if (!hasDLLs && manifest.PluginType != PluginType.GlobalPlugin)//if it's a global plugin, unique case where it won't have dlls...
                    {
                        throw new InvalidOperationException(string.Format("Plugin Manifest states the plugin package is a {0} plugin but no file of type {1} was found in the package", PluginFileType.Dll, ".dll"));
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        /// <summary>
        /// Always throws, naming the offending manifest property in the message.
        /// </summary>
        private static void ThrowInvalidManifest(string propertyName)
        {
            throw new InvalidOperationException(string.Format(Resources.MelbevoPluginPackage_ThrowInvalidManifest_Invalid_Plugin_Manifest___0__is_not_valid, propertyName));
        }
        /// <summary>
        /// None is only ever a classification result; the path constructor rejects it, so a
        /// constructed package is always Single or Multi.
        /// </summary>
        public enum BundleType
        {
            None,
            Single,
            Multi
        }
    }
}
