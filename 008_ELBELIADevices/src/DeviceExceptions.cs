using System;
using System.Collections.Generic;

namespace ELBELIA.Devices
{
    /// <summary>
    /// Thrown when a device cannot be enabled; every enable failure is funnelled into it.
    /// </summary>
    public class DeviceEnableException : Exception
    {
        public DeviceEnableException()
        {
        }

        public DeviceEnableException(string message)
            : base(message)
        {
        }

        public DeviceEnableException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Thrown when a device cannot be set up for collection.
    /// </summary>
    public class CollectionSetupException : Exception
    {
        public CollectionSetupException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Thrown when modules did not answer while the device was being enabled.
    /// </summary>
    public class ModuleCommunicationFailedException : DeviceEnableException
    {
        public ModuleCommunicationFailedException(string message, params DeviceModule[] failedModules)
            : base(message)
        {
            FailedModules = failedModules ?? Array.Empty<DeviceModule>();
        }

        public IReadOnlyList<DeviceModule> FailedModules { get; }

        /// <summary>Modules that failed but were allowed to be missing.</summary>
        public IList<DeviceModule> FailedButNotRequired { get; set; }
    }

    /// <summary>
    /// Thrown when a grain gage is configured in a way it cannot work.
    /// </summary>
    public class InvalidGrainGageException : Exception
    {
        public InvalidGrainGageException(string message)
            : base(message)
        {
        }

        public InvalidGrainGageException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
