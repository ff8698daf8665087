using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading;
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.Firmware;
using ELBELIA.Devices.Properties;

namespace ELBELIA.Devices.HM800.Modules
{
    /// <summary>
    ///     Responsible for updating the firmware installed on the
    ///     <see cref="IH2Device" />.
    /// </summary>
    public class DspFirmwareInstaller : FirmwareInstaller
    {
        private const string DspFirmwareFileExtension = ".bin";
        private const string DspFirmwareFilePrefix = "DSP";
        private readonly IH2Device _h2Device;

        /// <summary>
        /// Initializes a new instance of the <see cref="DspFirmwareInstaller"/> class.
        /// </summary>
        /// <param name="device">The H2 device.</param>
        /// <param name="versionRequirement">The platform firmware version requirement.</param>
        public DspFirmwareInstaller(IH2Device device, FirmwareVersionRequirement versionRequirement)
            : base(device, versionRequirement)
        {
            // The event handlers are attached here and never detached in this class, so the device
            // keeps this installer alive for as long as the device lives.
            _h2Device = device;
            _h2Device.FirmwareUpdating += WhenFirmwareIsUpdating;
            _h2Device.FirmwareUpdateStarting += WhenFirmwareUpdateIsStarting;
            _h2Device.FirmwareUpdateCompleted += WhenFirmwareUpdateCompletes;
            // Runs last so the prefix and extension overrides are usable while the firmware files
            // are being found.
            FindFirmware();
        }

        /// <summary>
        ///     Gets the firmware file extension.
        /// </summary>
        public override string FirmwareFileExtension
        {
            get { return DspFirmwareFileExtension; }
        }

        /// <summary>
        ///     Gets the firmware file prefix.
        /// </summary>
        public override string FirmwareFilePrefix
        {
            get { return DspFirmwareFilePrefix; }
        }

        /// <inheritdoc />
        public override string GetModuleName(IDeviceModule module)
        {
            return Resource.DspFirmwareName;
        }

        /// <summary>
        ///     Gets the name of the firmware.
        /// </summary>
        public override string FirmwareName
        {
            get { return Resource.DspFirmwareInstaller_FirmwareName_Core_Firmware; }
        }

        /// <summary>
        ///     Gets the modules with firmware.
        /// </summary>
        /// <value>
        ///     The modules with firmware.
        /// </value>
        public override IList<IDeviceModule> ModulesWithFirmware
        {
            // A new list is built on every read, so changes made by a caller never reach the
            // installer.
            get { return new List<IDeviceModule> { _h2Device.DspModule }; }
        }

        /// <summary>
        ///     Gets the firmware version from a file.
        /// </summary>
        /// <param name="firmwarePath">The firmware path.</param>
        /// <returns>The firmware version.</returns>
        /// <exception cref="InvalidFirmwareException" />
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Code Contracts")]
        public override FirmwareVersion GetFirmwareVersion(string firmwarePath)
        {
            try
            {
                // A file that fails to parse is logged with its path and rethrown unchanged, so
                // callers still get the InvalidFirmwareException.
                var firmware = DspFirmware.FromFile(firmwarePath);
                return new FirmwareVersion(firmware.Version);
            }
            catch (InvalidFirmwareException exp)
            {
                ParentDevice.Logger.Error(
                    string.Format("File {0} contains invalid firmware: {1}", firmwarePath, exp.Message));
                throw;
            }
        }

        /// <summary>
        /// Gets the installed version.
        /// </summary>
        /// <param name="module">The module.</param>
        /// <returns>The version installed on the module.</returns>
        public override FirmwareVersion GetInstalledVersion(IDeviceModule module)
        {
            // A module that is not a DSP module yields null rather than an exception, unlike
            // ModuleHasVersion.
            var dspModule = module as IDspModule;
            if (dspModule == null)
            {
                return null;
            }

            return new FirmwareVersion(dspModule.DspFirmwareVersion);
        }

        /// <summary>
        /// Installs the specified firmware version on all modules.
        /// </summary>
        /// <param name="version">The firmware version to update to.</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Code Contracts")]
        public override void Install(FirmwareVersion version)
        {
            Install(version, ModulesWithFirmware);
        }

        /// <summary>
        /// Installs the specified firmware version on the supplied modules.
        /// </summary>
        /// <param name="version">The version.</param>
        /// <param name="modules">The modules to update.</param>
        public override void Install(FirmwareVersion version, IList<IDeviceModule> modules)
        {
            // This takes the first available file whose version is equal or newer and has the same
            // major number, in dictionary order, which need not be the lowest match. For example,
            // a request for 2.1.0 can pick 2.3.0 but never 3.0.0.
            var firmwareVersion = FirmwareVersions.Keys.FirstOrDefault(
                f => (f.Version == version.Version || f.Version > version.Version) && f.Version.Major == version.Version.Major);
            if (firmwareVersion == null)
            {
                throw new FileNotFoundException("The firmware version is not available.");
            }

            Install(FirmwareVersions[firmwareVersion], modules);
        }

        /// <summary>
        /// Installs the firmware on the device.
        /// </summary>
        /// <param name="firmwarePath">Path to the firmware to install.</param>
        /// <param name="modules">The modules.</param>
        /// <exception cref="ELBELIA.Devices.Common.FirmwareUpdateException">If an error occurs while sending the firmware to the unit.</exception>
        /// <exception cref="ArgumentNullException" >Thrown if <paramref name="firmwarePath" /> is <c>null</c>.</exception>
        /// <exception cref="FileNotFoundException"/>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0",
            Justification = "Validated using Code Contracts")]
        public override void Install(string firmwarePath, IList<IDeviceModule> modules)
        {
            // The module list is not used; the DSP update always goes to the device's own DSP
            // module.
            _h2Device.UpdateDspFirmware(firmwarePath);
        }

        /// <summary>
        /// Installs the firmware on the device.
        /// </summary>
        /// <param name="firmware">The firmware class.</param>
        /// <exception cref="ELBELIA.Devices.Common.FirmwareUpdateException">If an error occurs while sending the firmware to the unit.</exception>
        /// <exception cref="ArgumentNullException" >Thrown if <paramref name="firmware" /> is <c>null</c>.</exception>
        /// <exception cref="FileNotFoundException"/>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0",
            Justification = "Validated using Code Contracts")]
        public void Install(DspFirmware firmware)
        {
            _h2Device.UpdateDspFirmware(firmware);
        }

        /// <summary>
        /// Installs the specified firmware version on all supported modules.
        /// </summary>
        /// <param name="firmwarePath">The firmware path.</param>
        /// <exception cref="FileNotFoundException">Thrown if <paramref name="firmwarePath" /> is not found.</exception>
        /// <exception cref="ArgumentException">Thrown if <paramref name="firmwarePath" /> is empty or whitespace.</exception>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0",
            Justification = "Validated using Code Contracts.")]
        public override void Install(string firmwarePath)
        {
            Install(firmwarePath, ModulesWithFirmware);
        }

        /// <summary>
        /// Determines if a module has a particular firmware version.
        /// </summary>
        /// <param name="module">The module.</param>
        /// <param name="firmwareVersion">The firmware version.</param>
        /// <returns>
        ///   <c>true</c> if the module has the specified version; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="InvalidOperationException">
        /// Thrown if <paramref name="module"/> doesn't contain firmware managed by this
        /// <see cref="IFirmwareInstaller"/>.
        /// </exception>
        public override bool ModuleHasVersion(IDeviceModule module, FirmwareVersion firmwareVersion)
        {
            // This casts to the concrete DspModule, while GetInstalledVersion casts to IDspModule,
            // so another IDspModule implementation throws here.
            var dspModule = module as DspModule;
            if (dspModule == null)
            {
                throw new InvalidOperationException("The module does not contain firmware from this installer.");
            }

            // This is an exact match, so a newer installed version still returns false.
            return dspModule.DspFirmwareVersion == firmwareVersion.Version;
        }

        /// <summary>
        /// Validates the firmware version requirement.
        /// </summary>
        /// <param name="modulesToIgnoreIfMissing">The modules to ignore if missing.</param>
        /// <param name="timeout">The timeout to wait.</param>
        public override void ValidateFirmwareVersionRequirement(IList<IDeviceModule> modulesToIgnoreIfMissing, int timeout)
        {
            var retries = 0;

            // There are at most four attempts with a 500 ms pause before each, so the pauses alone
            // add up to two seconds before the timeouts.
            while (retries < 4)
            {
                Thread.Sleep(500);

                var result = CommandHandler.WaitOnResult(_h2Device.DspModule.RetrieveDspFirmwareVersion(null), false, timeout);

                retries++;

                // A command that does not complete fails at once, without using up the remaining
                // attempts.
                if (result != CommandHandlerWaitResult.Completed)
                {
                    ParentDevice.Logger.Error("Failed to retrieve DSP Core firmware version.");
                    throw new DspFirmwareUpdateRequiredException(this, new List<IDeviceModule> { _h2Device.DspModule }, VersionRequirement.RequiredVersion);
                }

                if (VersionRequirement.IsSatisfiedBy(_h2Device.DspModule.DspFirmwareVersion))
                {
                    break;
                }

                // A version above 0.0.0 is a real reply that misses the requirement. A version of
                // 0.0.0 means the module has not reported yet, so the loop tries again.
                if (_h2Device.DspModule.DspFirmwareVersion > new Version(0, 0, 0))
                {
                    throw new DspFirmwareUpdateRequiredException(this, new List<IDeviceModule> { _h2Device.DspModule }, VersionRequirement.RequiredVersion);
                }

                // If all four attempts read 0.0.0, the version cannot be verified and the method throws.
                if (retries >= 4)
                {
                    ParentDevice.Logger.Error("DSP Core firmware version was not reported.");
                    throw new DspFirmwareUpdateRequiredException(this, new List<IDeviceModule> { _h2Device.DspModule }, VersionRequirement.RequiredVersion);
                }

                ParentDevice.Logger.InfoFormatted("DSP firmware version not yet available.  Attempt {0}", retries);
            }
        }

        /// <summary>
        ///     Updates the firmware status text.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Validated using code contract")]
        private void WhenFirmwareIsUpdating(object sender, FirmwareUpdatingEventArgs e)
        {
            RaiseFirmwareUpdating(e);
        }

        /// <summary>
        /// When the firmware update is starting.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Validated using code contract")]
        private void WhenFirmwareUpdateIsStarting(object sender, CancelEventArgs e)
        {
            RaiseFirmwareUpdateStarting(e);
        }

        /// <summary>
        /// When the firmware update completes.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void WhenFirmwareUpdateCompletes(object sender, EventArgs e)
        {
            RaiseFirmwareUpdateCompleted();
        }
    }
}
