/*
 * Defines the exception for a failed device command and a subtype for a command that got no reply
 * in time, so a catch of DeviceCommandException also catches timeouts.
 */
using System;

namespace ELBELIA.Devices
{
    /// <summary>
    /// A device command failed.
    /// </summary>
    public class DeviceCommandException : Exception
    {
        public DeviceCommandException()
            : base("The device command failed.")
        {
        }

        public DeviceCommandException(string message)
            : base(message)
        {
        }

        public DeviceCommandException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// A device command got no reply in time.
    /// </summary>
    public class DeviceCommandTimedOutException : DeviceCommandException
    {
        /// <summary>
        /// Passes its own fixed text up to the base, so a timeout without a message never shows the
        /// parent's generic text.
        /// </summary>
        public DeviceCommandTimedOutException()
            : base("The device command timed out.")
        {
        }

        public DeviceCommandTimedOutException(string message)
            : base(message)
        {
        }

        public DeviceCommandTimedOutException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
