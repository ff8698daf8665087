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
    public class M2FirmwareUpdateRequiredException : FirmwareUpdateRequiredException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="M2FirmwareUpdateRequiredException"/> class.
        /// </summary>
        /// <param name="installer">The installer.</param>
        /// <param name="incompatibleModules">The modules with firmware not compatible with the
        /// <paramref name="requiredVersion"/>.</param>
        /// <param name="requiredVersion">The required version.</param>
        public M2FirmwareUpdateRequiredException(M2FirmwareInstaller installer,
            IList<IDeviceModule> incompatibleModules, FirmwareVersion requiredVersion)
            : base(installer, incompatibleModules, requiredVersion)
        {
            Installer = installer;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="M2FirmwareUpdateRequiredException"/> class.
        /// </summary>
        /// <param name="installer">The installer.</param>
        /// <param name="incompatibleModules">The modules with firmware not compatible with the
        /// <paramref name="requiredVersion"/>.</param>
        /// <param name="requiredVersion">The required version.</param>
        /// <param name="message">The message.</param>
        public M2FirmwareUpdateRequiredException(M2FirmwareInstaller installer,
            IList<IDeviceModule> incompatibleModules, FirmwareVersion requiredVersion, string message)
            : base(installer, incompatibleModules, requiredVersion, message)
        {
            Installer = installer;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="M2FirmwareUpdateRequiredException"/> class.
        /// </summary>
        /// <param name="installer">The installer.</param>
        /// <param name="incompatibleModules">The modules with firmware not compatible with the
        /// <paramref name="requiredVersion"/>.</param>
        /// <param name="requiredVersion">The required version.</param>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        public M2FirmwareUpdateRequiredException(M2FirmwareInstaller installer,
            IList<IDeviceModule> incompatibleModules, FirmwareVersion requiredVersion, string message,
            Exception innerException)
            : base(installer, incompatibleModules, requiredVersion, message, innerException)
        {
            Installer = installer;
        }

        /// <summary>
        ///   Initializes a new instance of the <see cref="M2FirmwareUpdateRequiredException" /> class.
        /// </summary>
        /// <param name="info">The data for serializing or deserializing the object.</param>
        /// <param name="context">The source and destination of the serialized stream associated with the object.</param>
        protected M2FirmwareUpdateRequiredException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Gets the installer.
        /// </summary>
        public new M2FirmwareInstaller Installer { get; private set; }
    }
}
