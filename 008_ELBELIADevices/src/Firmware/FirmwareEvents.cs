/*
 * Carries the results of firmware updates and the errors they raise.
 * FirmwareUpdateStatusChangedEventArgs holds one module's progress and status, and
 * FirmwareUpdatingEventArgs holds an overall status with a map from each module to those
 * per-module arguments. The exception types cover a file that cannot be read, an update that
 * fails, and modules that fall short of a required version. FirmwareUpdateRequiredException turns
 * its module list into IncompatibleFirmwareModule entries by asking the installer for each
 * installed version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace ELBELIA.Devices.Firmware
{
    /// <summary>Where a firmware update of a module stands.</summary>
    public enum FirmwareUpdateStatus
    {
        None,
        Idle,
        NotStarted,
        Pending,
        Waiting,
        Connecting,
        StartingUpdate,
        Resetting,
        JumpingToApplication,
        Updating,
        InProgress,
        Sending,
        SendingFrames,
        CompletingUpdate,
        Activating,
        Ending,
        Finished,
        Complete,
        Completed,
        Successful,
        Aborted,
        Failed,
        FailedMatchingModuleVersionNotFound
    }

    /// <summary>Progress (0 to 100) and status of one module's update, or its error.</summary>
    public class FirmwareUpdateStatusChangedEventArgs : EventArgs
    {
        public FirmwareUpdateStatusChangedEventArgs(double progress, FirmwareUpdateStatus status)
        {
            Progress = progress;
            Status = status;
        }

        /// <summary>
        /// An error alone marks the module as Failed; Progress stays at 0 because it is not set.
        /// </summary>
        public FirmwareUpdateStatusChangedEventArgs(Exception error)
        {
            Error = error;
            Status = FirmwareUpdateStatus.Failed;
        }

        public double Progress { get; }

        public FirmwareUpdateStatus Status { get; }

        public Exception Error { get; }

        /// <summary>
        /// Exception and Error return the same object under two names.
        /// </summary>
        public Exception Exception => Error;
    }

    /// <summary>The overall status of an update and the status of each module.</summary>
    public class FirmwareUpdatingEventArgs : EventArgs
    {
        public FirmwareUpdatingEventArgs(FirmwareUpdateStatus overallStatus, Dictionary<IDeviceModule, FirmwareUpdateStatusChangedEventArgs> moduleStatus)
        {
            OverallStatus = overallStatus;
            ModuleStatus = moduleStatus;
        }

        /// <summary>
        /// Chains to the status constructor with Failed and then adds the error; moduleStatus may
        /// stay null, so readers of ModuleStatus must allow for that.
        /// </summary>
        public FirmwareUpdatingEventArgs(Exception error, Dictionary<IDeviceModule, FirmwareUpdateStatusChangedEventArgs> moduleStatus = null)
            : this(FirmwareUpdateStatus.Failed, moduleStatus)
        {
            Error = error;
        }

        public FirmwareUpdateStatus OverallStatus { get; }

        /// <summary>
        /// The same value as OverallStatus under a second name.
        /// </summary>
        public FirmwareUpdateStatus Status => OverallStatus;

        public Exception Error { get; }

        public Exception Exception => Error;

        public Dictionary<IDeviceModule, FirmwareUpdateStatusChangedEventArgs> ModuleStatus { get; }
    }

    /// <summary>Runs a firmware update.</summary>
    public interface IFirmwareUpdater
    {
        void StartUpdate();
    }

    /// <summary>Thrown when a firmware file cannot be read.</summary>
    [Serializable]
    public class InvalidFirmwareException : Exception
    {
        public InvalidFirmwareException(string message)
            : base(message)
        {
        }

        public InvalidFirmwareException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>Thrown when a firmware update fails.</summary>
    [Serializable]
    public class FirmwareUpdateException : Exception
    {
        public FirmwareUpdateException(string message)
            : base(message)
        {
        }

        public FirmwareUpdateException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>Thrown when a module's firmware does not fit the device.</summary>
    [Serializable]
    public class IncompatibleFirmwareException : Exception
    {
        public IncompatibleFirmwareException(string message)
            : base(message)
        {
        }

        public IncompatibleFirmwareException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>A module whose firmware does not meet the requirement, with the version found.</summary>
    public class IncompatibleFirmwareModule
    {
        public IncompatibleFirmwareModule(IDeviceModule module, FirmwareVersion detectedVersion)
        {
            Module = module;
            // A module whose version could not be read still gets a version object: 0.0 with
            // release type Unavailable. DetectedVersion is therefore never null, and ToString
            // always has a version to print.
            DetectedVersion = detectedVersion ?? new FirmwareVersion(new Version(), FirmwareReleaseType.Unavailable);
        }

        public IDeviceModule Module { get; }

        public FirmwareVersion DetectedVersion { get; }

        /// <summary>
        /// A null module leaves only the version, after a leading space.
        /// </summary>
        public override string ToString() => $"{Module?.DisplayName} {DetectedVersion}";
    }

    /// <summary>
    /// Thrown when modules need a firmware update before the device can be used.
    /// </summary>
    [Serializable]
    public class FirmwareUpdateRequiredException : Exception
    {
        /// <summary>
        /// The message is the resource format filled in with the required version.
        /// </summary>
        public FirmwareUpdateRequiredException(IFirmwareInstaller installer, IList<IDeviceModule> incompatibleModules, FirmwareVersion requiredVersion)
            : this(installer, incompatibleModules, requiredVersion, string.Format(Properties.Resource.FirmwareUpdateRequiredFormat, requiredVersion))
        {
        }

        public FirmwareUpdateRequiredException(IFirmwareInstaller installer, IList<IDeviceModule> incompatibleModules, FirmwareVersion requiredVersion, string message)
            : this(installer, incompatibleModules, requiredVersion, message, null)
        {
        }

        public FirmwareUpdateRequiredException(IFirmwareInstaller installer, IList<IDeviceModule> incompatibleModules, FirmwareVersion requiredVersion, string message, Exception innerException)
            : base(message, innerException)
        {
            Installer = installer;
            RequiredVersion = requiredVersion;
            // A null module list becomes empty, so Modules and IncompatibleModules are never null
            // after these constructors.
            Modules = incompatibleModules ?? new List<IDeviceModule>();
            // Asks the installer once per module for its installed version while building the
            // exception; a failed or missing answer becomes the placeholder version in
            // IncompatibleFirmwareModule.
            IncompatibleModules = Modules.Select(m => new IncompatibleFirmwareModule(m, GetInstalledVersion(installer, m))).ToList();
        }

        protected FirmwareUpdateRequiredException(SerializationInfo info, StreamingContext context)
        {
        }

        public IFirmwareInstaller Installer { get; }

        public FirmwareVersion RequiredVersion { get; }

        /// <summary>The modules that need the update.</summary>
        public IList<IDeviceModule> Modules { get; }

        public IList<IncompatibleFirmwareModule> IncompatibleModules { get; }

        private static FirmwareVersion GetInstalledVersion(IFirmwareInstaller installer, IDeviceModule module)
        {
            // A null installer or any exception from the query yields null, so building the
            // exception never fails because a module could not be read.
            try
            {
                return installer?.GetInstalledVersion(module);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
