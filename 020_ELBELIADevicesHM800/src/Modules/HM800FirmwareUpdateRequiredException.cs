using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ELBELIA.Devices.Firmware;

namespace ELBELIA.Devices.HM800.Modules
{
    /// <summary>
    /// Exception that is raised when the devices platform requires a firmware update.
    /// </summary>
    [Serializable]
    public class HM800FirmwareUpdateRequiredException : FirmwareUpdateRequiredException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HM800FirmwareUpdateRequiredException"/> class.
        /// </summary>
        /// <param name="installer">The installer.</param>
        /// <param name="incompatibleModules">The modules with firmware not compatible with the
        /// <paramref name="requiredVersion"/>.</param>
        /// <param name="requiredVersion">The required version.</param>
        public HM800FirmwareUpdateRequiredException(HM800PlatformFirmwareInstaller installer,
            IList<IDeviceModule> incompatibleModules, FirmwareVersion requiredVersion)
            : base(installer, incompatibleModules, requiredVersion)
        {
            // Keeps the installer under its concrete type, hiding the base property of the same
            // name.
            Installer = installer;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HM800FirmwareUpdateRequiredException"/> class.
        /// </summary>
        /// <param name="installer">The installer.</param>
        /// <param name="incompatibleModules">The modules with firmware not compatible with the
        /// <paramref name="requiredVersion"/>.</param>
        /// <param name="requiredVersion">The required version.</param>
        /// <param name="message">The message.</param>
        public HM800FirmwareUpdateRequiredException(HM800PlatformFirmwareInstaller installer,
            IList<IDeviceModule> incompatibleModules, FirmwareVersion requiredVersion, string message)
            : base(installer, incompatibleModules, requiredVersion, message)
        {
            // The base property is hidden rather than overridden, so code holding the base type
            // reads the base value.
            Installer = installer;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HM800FirmwareUpdateRequiredException"/> class.
        /// </summary>
        /// <param name="installer">The installer.</param>
        /// <param name="incompatibleModules">The modules with firmware not compatible with the
        /// <paramref name="requiredVersion"/>.</param>
        /// <param name="requiredVersion">The required version.</param>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        public HM800FirmwareUpdateRequiredException(HM800PlatformFirmwareInstaller installer,
            IList<IDeviceModule> incompatibleModules, FirmwareVersion requiredVersion, string message,
            Exception innerException)
            : base(installer, incompatibleModules, requiredVersion, message, innerException)
        {
            // Both properties are set from the same installer, so they agree on a newly built
            // exception.
            Installer = installer;
        }

        /// <summary>
        ///   Initializes a new instance of the <see cref="HM800FirmwareUpdateRequiredException" /> class.
        /// </summary>
        /// <param name="info">The data for serializing or deserializing the object.</param>
        /// <param name="context">The source and destination of the serialized stream associated with the object.</param>
        protected HM800FirmwareUpdateRequiredException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Gets the installer.
        /// </summary>
        public new HM800PlatformFirmwareInstaller Installer { get; private set; }
    }
}
