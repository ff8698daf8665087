using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Diagnostics;
using ELBELIA.Devices.Firmware;
using ELBELIA.Devices.Properties;

namespace ELBELIA.Devices.HM800.Modules
{
    /// <summary>
    /// Provides installation, retrieval, and comparison methods for HM800 firmware
    /// </summary>
    /// 
    public abstract class HM800PlatformFirmwareInstaller : FirmwareInstaller
    {
        #region Constants

        /// <summary>
        /// The file extension of the legacy H800 firmware.
        /// </summary>
        protected const string HM800FirmwareFileExtension = ".enc";

        /// <summary>
        /// The prefix of the file name for firmware on H800 devices
        /// </summary>
        protected const string HM800FirmwareFilePrefix = "HM800";

        #endregion Constants

        #region Constructors

        /// <summary>
        /// Instantiates a new instance of the <see cref="HM800PlatformFirmwareInstaller"/>
        /// </summary>
        /// <param name="device">An <see cref="IDevice" /> the firmware installer will be installing firmware on</param>
        /// <param name="versionRequirement">The possible firmware versions that can be installed</param>
        protected HM800PlatformFirmwareInstaller(IDevice device, FirmwareVersionRequirement versionRequirement)
            : base(device, versionRequirement)
        {
        }

        #endregion Constructors

        #region Properties

        public override string FirmwareFileExtension { get { return HM800FirmwareFileExtension; } }

        public override string FirmwareName { get { return Resource.HM800FirmwareDisplayName; } }

        /// <summary>
        /// Retrieves the firmware version for the specified firmware file.
        /// </summary>
        /// <param name="firmwarePath">The path to the firmware file.</param>
        /// <returns>A <see cref="FirmwareVersion" /> indicating the version of the firmware.</returns>
        public override FirmwareVersion GetFirmwareVersion(string firmwarePath)
        {
            // Invalid firmware is logged with the file path and then rethrown unchanged.
            try
            {
                var firmware = HM800Firmware.FromFile(firmwarePath);
                return new FirmwareVersion(firmware.Version, firmware.BuildType.ToReleaseType());
            }
            catch (InvalidFirmwareException e)
            {
                ParentDevice.Logger.Error(string.Format("File {0} contains invalid firmware: {1}", firmwarePath, e.Message));
                throw;
            }
        }

        /// <summary>
        /// Retrieves the currently installed firmware version of a particular <see cref="IDeviceModule" />
        /// </summary>
        /// <param name="module">The <see cref="IDeviceModule" /> to retrieve the firmware for</param>
        /// <returns>A <see cref="FirmwareVersion" /> instance indicating the version of the module's firmware</returns>
        public override FirmwareVersion GetInstalledVersion(IDeviceModule module)
        {
            var hm800Module = module as HM800Module;
            if (hm800Module != null)
            {
                return new FirmwareVersion(hm800Module.BuildVersion, hm800Module.BuildType.ToReleaseType());
            }

            // Modules that are not HM800 modules report no version.
            return null;
        }

        /// <summary>
        /// Convert firmware build type to fleet and device release type
        /// </summary>
        public static FirmwareReleaseType FirmwareBuildTypeToReleaseType(BuildType buildType)
        {
            // Debug and NonRelease both map to Debug, and ReleaseToManufacturing and
            // ReleaseCandidate both map to Release, so converting back is lossy.
            switch (buildType)
            {
                case BuildType.None:
                    return FirmwareReleaseType.Unknown;
                case BuildType.ReleaseToManufacturing:
                    return FirmwareReleaseType.Release;
                case BuildType.Debug:
                    return FirmwareReleaseType.Debug;
                case BuildType.NonRelease:
                    return FirmwareReleaseType.Debug;
                case BuildType.AlphaTest:
                    return FirmwareReleaseType.Alpha;
                case BuildType.BetaTest:
                    return FirmwareReleaseType.Beta;
                case BuildType.ReleaseCandidate:
                    return FirmwareReleaseType.Release;
                default:
                    throw new ArgumentOutOfRangeException("buildType", buildType, null);
            }
        }

        /// <summary>
        /// Debug and Unknown both map to NonRelease; a round trip through this and
        /// FirmwareBuildTypeToReleaseType yields Debug.
        /// </summary>
        public static BuildType FirmwareReleaseTypeToBuildType(FirmwareReleaseType releaseType)
        {
            switch (releaseType)
            {
                case FirmwareReleaseType.Alpha:
                    return BuildType.AlphaTest;
                case FirmwareReleaseType.Beta:
                    return BuildType.BetaTest;
                case FirmwareReleaseType.Release:
                    return BuildType.ReleaseToManufacturing;
                case FirmwareReleaseType.Unknown:
                    return BuildType.NonRelease;
                case FirmwareReleaseType.Debug:
                default:
                    return BuildType.NonRelease;
            }
        }

        public override void Install(FirmwareVersion version)
        {
            this.Install(version, ModulesWithFirmware);
        }

        public override void Install(FirmwareVersion version, IList<IDeviceModule> modules)
        {
            // Picks the first available version with the same major number that is at least the
            // requested one; this follows key order, not the lowest match. E.g. asking for 2.3 can
            // install 2.5 but never 3.0.
            var matchingVersion = FirmwareVersions.Keys.FirstOrDefault(f => (f.Version == version.Version || f.Version > version.Version) && f.Version.Major == version.Version.Major);
            if (matchingVersion == null)
            {
                throw new FileNotFoundException("The firmware version is not available.");
            }

            this.Install(FirmwareVersions[matchingVersion], modules);
        }

        public override void Install(string firmwarePath)
        {
            this.Install(firmwarePath, ModulesWithFirmware);
        }

        /// <summary>
        /// Indicates whether the specified module has firmware of the specified version.
        /// </summary>
        /// <param name="module">The module in question.</param>
        /// <param name="firmwareVersion">The firmware version to compare the module against.</param>
        public override bool ModuleHasVersion(IDeviceModule module, FirmwareVersion firmwareVersion)
        {
            // Throws for any module not of the HM800 firmware type; only the version is compared,
            // not the release type.
            var hm800FirmwareModule = module as HM800FirmwareModule;
            if (!(module is HM800FirmwareModule))
            {
                throw new InvalidOperationException("The module does not contain firmware from this installer.");
            }

            return hm800FirmwareModule.BuildVersion == firmwareVersion.Version;
        }

        /// <summary>
        /// Overrides the version requirement with different require
        /// </summary>
        /// <param name="versionRequirement"></param>
        public void OverrideVersionRequirement(FirmwareVersionRequirement versionRequirement)
        {
            // Replaces the requirement given at construction for all later checks.
            VersionRequirement = versionRequirement;
        }

        protected void WhenFirmwareIsUpdating(object sender, FirmwareUpdatingEventArgs e)
        {
            RaiseFirmwareUpdating(e);
        }

        protected void WhenFirmwareUpdateIsStarting(object sender, System.ComponentModel.CancelEventArgs e)
        {
            RaiseFirmwareUpdateStarting(e);
        }

        protected void WhenFirmwareUpdateCompletes(object sender, EventArgs e)
        {
            RaiseFirmwareUpdateCompleted();
        }

        #endregion Properties
    }
}
