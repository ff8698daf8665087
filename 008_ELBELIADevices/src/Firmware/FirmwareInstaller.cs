/*
 * Finds firmware files and installs them on a device's modules. FirmwareInstaller keeps a list of
 * search folders, and each new folder triggers a rescan that reads the version of every matching
 * file and replaces the version-to-file map; callers only ever receive copies of that map.
 * Subclasses supply version reading and installing, and call the protected raise methods to report
 * progress. MultiFirmwareInstaller presents several installers as one: it forwards their events as
 * its own, splits module lists among them and takes shared metadata from the first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace ELBELIA.Devices.Firmware
{
    /// <summary>Installs firmware on the modules of a device.</summary>
    public interface IFirmwareInstaller
    {
        IDevice ParentDevice { get; }

        FirmwareVersionRequirement VersionRequirement { get; }

        string FirmwareFileExtension { get; }

        string FirmwareFilePrefix { get; }

        string FirmwareName { get; }

        IList<IDeviceModule> ModulesWithFirmware { get; }

        IReadOnlyDictionary<FirmwareVersion, string> AvailableFirmware { get; }

        string GetModuleName(IDeviceModule module);

        FirmwareVersion GetFirmwareVersion(string firmwarePath);

        FirmwareVersion GetInstalledVersion(IDeviceModule module);

        void Install(FirmwareVersion version);

        void Install(FirmwareVersion version, IList<IDeviceModule> modules);

        void Install(string firmwarePath, IList<IDeviceModule> modules);

        void Install(string firmwarePath);

        bool ModuleHasVersion(IDeviceModule module, FirmwareVersion firmwareVersion);

        void ValidateFirmwareVersionRequirement(IList<IDeviceModule> modulesToIgnoreIfMissing, int timeout);

        void AddSearchPath(string path);

        event EventHandler<FirmwareUpdatingEventArgs> FirmwareUpdating;

        event EventHandler<CancelEventArgs> FirmwareUpdateStarting;

        event EventHandler FirmwareUpdateCompleted;
    }

    /// <summary>A device whose modules take firmware.</summary>
    public interface IFirmwareInstallable
    {
        IList<IFirmwareInstaller> FirmwareInstallers { get; }

        void AddFirmwareSearchPath(string path);
    }

    /// <summary>
    /// Base of firmware installers: finds the firmware files (prefix + version + extension) in its
    /// search paths and relays the progress of updates.
    /// </summary>
    public abstract class FirmwareInstaller : IFirmwareInstaller
    {
        /// <summary>
        /// Guarded by a lock on itself; SearchPaths hands out copies, so the scan can iterate
        /// without holding the lock.
        /// </summary>
        private readonly List<string> _searchPaths = new List<string>();
        /// <summary>
        /// Filled only by FindFirmware, which replaces the whole content under a lock on this
        /// dictionary; both read properties return copies, so callers never see a half-built map.
        /// </summary>
        private readonly Dictionary<FirmwareVersion, string> _firmwareVersions = new Dictionary<FirmwareVersion, string>();

        protected FirmwareInstaller(IDevice parentDevice, FirmwareVersionRequirement versionRequirement)
        {
            ParentDevice = parentDevice;
            VersionRequirement = versionRequirement;
        }

        public IDevice ParentDevice { get; }

        public FirmwareVersionRequirement VersionRequirement { get; protected set; }

        public abstract string FirmwareFileExtension { get; }

        public virtual string FirmwareFilePrefix => null;

        public abstract string FirmwareName { get; }

        /// <summary>
        /// The base has no modules and returns a new empty list on each call, so
        /// ValidateFirmwareVersionRequirement has nothing to check unless a subclass overrides
        /// this.
        /// </summary>
        public virtual IList<IDeviceModule> ModulesWithFirmware => new List<IDeviceModule>();

        public IList<string> SearchPaths
        {
            get
            {
                lock (_searchPaths)
                {
                    return _searchPaths.ToList();
                }
            }
        }

        /// <summary>The firmware files found, by version (the newest file of a version wins).</summary>
        protected IDictionary<FirmwareVersion, string> FirmwareVersions
        {
            get
            {
                lock (_firmwareVersions)
                {
                    return new Dictionary<FirmwareVersion, string>(_firmwareVersions);
                }
            }
        }

        public IReadOnlyDictionary<FirmwareVersion, string> AvailableFirmware
        {
            get
            {
                lock (_firmwareVersions)
                {
                    return new Dictionary<FirmwareVersion, string>(_firmwareVersions);
                }
            }
        }

        public event EventHandler<FirmwareUpdatingEventArgs> FirmwareUpdating;

        public event EventHandler<CancelEventArgs> FirmwareUpdateStarting;

        public event EventHandler FirmwareUpdateCompleted;

        public virtual string GetModuleName(IDeviceModule module) => module?.DisplayName;

        public abstract FirmwareVersion GetFirmwareVersion(string firmwarePath);

        public abstract FirmwareVersion GetInstalledVersion(IDeviceModule module);

        public abstract void Install(FirmwareVersion version);

        public abstract void Install(FirmwareVersion version, IList<IDeviceModule> modules);

        /// <summary>
        /// Installing a file on chosen modules is optional, and the base refuses it with
        /// NotSupportedException naming the firmware.
        /// </summary>
        public virtual void Install(string firmwarePath, IList<IDeviceModule> modules)
        {
            throw new NotSupportedException(string.Format(Properties.Resource.FirmwareInstallNotSupported, FirmwareName));
        }

        public abstract void Install(string firmwarePath);

        public abstract bool ModuleHasVersion(IDeviceModule module, FirmwareVersion firmwareVersion);

        /// <summary>
        /// Throws a <see cref="FirmwareUpdateRequiredException"/> naming the modules whose installed
        /// version does not meet the requirement (a missing module counts, unless ignored).
        /// </summary>
        public virtual void ValidateFirmwareVersionRequirement(IList<IDeviceModule> modulesToIgnoreIfMissing, int timeout)
        {
            var incompatible = new List<IDeviceModule>();
            foreach (var module in ModulesWithFirmware)
            {
                var installed = GetInstalledVersion(module);
                // A module is skipped only when it reports no version and the caller listed it. A
                // listed module that does report a version is still checked, and an unlisted
                // module with no version goes to the requirement as null.
                if (installed == null && modulesToIgnoreIfMissing != null && modulesToIgnoreIfMissing.Contains(module))
                {
                    continue;
                }

                if (!VersionRequirement.IsSatisfiedBy(installed))
                {
                    incompatible.Add(module);
                }
            }

            // Example: modules A and B. A reports no version and is in the ignore list, so it is
            // skipped; B reports a version the requirement rejects, so the exception lists only B.
            if (incompatible.Count > 0)
            {
                throw new FirmwareUpdateRequiredException(this, incompatible, VersionRequirement.RequiredVersion);
            }
        }

        public void AddSearchPath(string path)
        {
            lock (_searchPaths)
            {
                // Null, empty and already-known paths return before any rescan.
                if (string.IsNullOrEmpty(path) || _searchPaths.Contains(path))
                {
                    return;
                }

                _searchPaths.Add(path);
            }

            // Runs after the lock is released, and the rescan covers every search path, not only
            // the new one.
            FindFirmware();
        }

        /// <summary>Reads the versions of the firmware files in the search paths.</summary>
        protected void FindFirmware()
        {
            var found = new Dictionary<FirmwareVersion, string>();
            // Folders that do not exist are skipped, so a path can be added before it is created
            // and is picked up by the next rescan.
            foreach (var path in SearchPaths.Where(Directory.Exists))
            {
                // With prefix "FW" and extension ".bin" the pattern is "FW*.bin"; a null prefix
                // gives "*.bin".
                var pattern = (FirmwareFilePrefix ?? string.Empty) + "*" + FirmwareFileExtension;
                // Oldest first by last write time, so when two files in one folder read as the
                // same version, the newer one overwrites the older entry. Across folders, a later
                // search path overwrites an earlier one whatever the file times.
                foreach (var file in Directory.GetFiles(path, pattern).OrderBy(File.GetLastWriteTimeUtc))
                {
                    try
                    {
                        var version = GetFirmwareVersion(file);
                        if (version != null)
                        {
                            found[version] = file;
                        }
                    }
                    catch (Exception exception) when (exception is InvalidFirmwareException || exception is IOException)
                    {
                        ParentDevice?.Logger?.Warn($"Skipping firmware file {file}: {exception.Message}");
                    }
                }
            }

            // The scan runs without this lock and the result is swapped in at once, so readers get
            // either the old set or the new one.
            lock (_firmwareVersions)
            {
                _firmwareVersions.Clear();
                foreach (var pair in found)
                {
                    _firmwareVersions[pair.Key] = pair.Value;
                }
            }
        }

        protected void RaiseFirmwareUpdating(FirmwareUpdatingEventArgs e)
        {
            FirmwareUpdating?.Invoke(this, e);
        }

        protected void RaiseFirmwareUpdateStarting(CancelEventArgs e)
        {
            // Handlers run synchronously and may set Cancel on the arguments, which the caller can
            // read once this returns.
            FirmwareUpdateStarting?.Invoke(this, e);
        }

        protected void RaiseFirmwareUpdateCompleted()
        {
            FirmwareUpdateCompleted?.Invoke(this, EventArgs.Empty);
        }

        public override string ToString() => FirmwareName;
    }

    /// <summary>
    /// One installer over several installers of the same kind (for example the two gauges of a
    /// double gage): each call goes to all of them.
    /// </summary>
    public class MultiFirmwareInstaller<T> : IFirmwareInstaller where T : IFirmwareInstaller
    {
        /// <summary>
        /// Kept in the given order; the first installer supplies shared metadata and handles
        /// modules that none of them list.
        /// </summary>
        private readonly T[] _installers;

        public MultiFirmwareInstaller(params T[] installers)
        {
            // At least one installer is needed because First is read for shared values.
            if (installers == null || installers.Length == 0)
            {
                throw new ArgumentException(Properties.Resource.AtLeastOneInstallerIsRequired, nameof(installers));
            }

            _installers = installers;
            foreach (var installer in _installers)
            {
                // Each inner event is raised again with this object as sender, so subscribers see
                // one installer; the inner installers hold references to this object through these
                // handlers.
                installer.FirmwareUpdating += (sender, e) => FirmwareUpdating?.Invoke(this, e);
                installer.FirmwareUpdateStarting += (sender, e) => FirmwareUpdateStarting?.Invoke(this, e);
                installer.FirmwareUpdateCompleted += (sender, e) => FirmwareUpdateCompleted?.Invoke(this, e);
            }
        }

        public IReadOnlyList<T> Installers => _installers;

        private T First => _installers[0];

        public IDevice ParentDevice => First.ParentDevice;

        public FirmwareVersionRequirement VersionRequirement => First.VersionRequirement;

        public string FirmwareFileExtension => First.FirmwareFileExtension;

        public string FirmwareFilePrefix => First.FirmwareFilePrefix;

        public string FirmwareName => First.FirmwareName;

        /// <summary>
        /// Joins every installer's modules in order; a module listed by two installers appears
        /// twice.
        /// </summary>
        public IList<IDeviceModule> ModulesWithFirmware => _installers.SelectMany(i => i.ModulesWithFirmware).ToList();

        /// <summary>
        /// Only the first installer's firmware files are listed.
        /// </summary>
        public IReadOnlyDictionary<FirmwareVersion, string> AvailableFirmware => First.AvailableFirmware;

        public event EventHandler<FirmwareUpdatingEventArgs> FirmwareUpdating;

        public event EventHandler<CancelEventArgs> FirmwareUpdateStarting;

        public event EventHandler FirmwareUpdateCompleted;

        /// <summary>
        /// Picks the first installer that lists the module; an unknown module falls back to the
        /// first installer instead of failing.
        /// </summary>
        private T InstallerOf(IDeviceModule module) => _installers.FirstOrDefault(i => i.ModulesWithFirmware.Contains(module)) ?? First;

        public string GetModuleName(IDeviceModule module) => InstallerOf(module).GetModuleName(module);

        public FirmwareVersion GetFirmwareVersion(string firmwarePath) => First.GetFirmwareVersion(firmwarePath);

        public FirmwareVersion GetInstalledVersion(IDeviceModule module) => InstallerOf(module).GetInstalledVersion(module);

        public void Install(FirmwareVersion version)
        {
            // Installs on each installer in turn; an exception from one stops the rest.
            foreach (var installer in _installers)
            {
                installer.Install(version);
            }
        }

        public void Install(FirmwareVersion version, IList<IDeviceModule> modules)
        {
            foreach (var installer in _installers)
            {
                // Each installer gets only the modules it lists. Modules that no installer lists
                // are not installed, and installers with none of the given modules are skipped.
                var own = modules.Where(m => installer.ModulesWithFirmware.Contains(m)).ToList();
                if (own.Count > 0)
                {
                    installer.Install(version, own);
                }
            }
        }

        public void Install(string firmwarePath, IList<IDeviceModule> modules)
        {
            foreach (var installer in _installers)
            {
                var own = modules.Where(m => installer.ModulesWithFirmware.Contains(m)).ToList();
                if (own.Count > 0)
                {
                    installer.Install(firmwarePath, own);
                }
            }
        }

        public void Install(string firmwarePath)
        {
            foreach (var installer in _installers)
            {
                installer.Install(firmwarePath);
            }
        }

        public bool ModuleHasVersion(IDeviceModule module, FirmwareVersion firmwareVersion) => InstallerOf(module).ModuleHasVersion(module, firmwareVersion);

        public void ValidateFirmwareVersionRequirement(IList<IDeviceModule> modulesToIgnoreIfMissing, int timeout)
        {
            // Stops at the first installer that throws, so the exception names only that
            // installer's modules and later installers are not checked.
            foreach (var installer in _installers)
            {
                installer.ValidateFirmwareVersionRequirement(modulesToIgnoreIfMissing, timeout);
            }
        }

        public void AddSearchPath(string path)
        {
            // Each installer records the path and rescans its own search paths.
            foreach (var installer in _installers)
            {
                installer.AddSearchPath(path);
            }
        }
    }
}
