/*
 * An exception saying why a plugin may not run, through either a general LicenseState or a
 * PluginLicenseState, depending on which constructor was used.
 */
using System;
using System.Runtime.Serialization;
using ELBELIA.Alta.Plugins.Licensing;
using JS.Common.Licensing;

namespace ELBELIA.Plugins
{
    public class PluginNotLicensedException : Exception
    {
        /// <summary>
        /// With no arguments the state is Unlicensed and the message is null, so the base
        /// Exception's default message is used.
        /// </summary>
        public PluginNotLicensedException(string message = null)
            : this(LicenseState.Unlicensed, message)
        {
        }

        public PluginNotLicensedException(LicenseState licenseState)
        {
            LicenseState = licenseState;
        }

        public PluginNotLicensedException(LicenseState licenseState, string message)
            : base(message)
        {
            LicenseState = licenseState;
        }

        /// <summary>
        /// Only this constructor sets PluginLicenseState, and it leaves LicenseState at its default
        /// value.
        /// </summary>
        public PluginNotLicensedException(PluginLicenseState pluginLicenseState, string message)
            : base(message)
        {
            PluginLicenseState = pluginLicenseState;
        }

        public PluginNotLicensedException(LicenseState licenseState, string message, Exception innerException)
            : base(message, innerException)
        {
            LicenseState = licenseState;
        }

        protected PluginNotLicensedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public LicenseState LicenseState { get; private set; }

        public PluginLicenseState PluginLicenseState { get; private set; }
    }
}
