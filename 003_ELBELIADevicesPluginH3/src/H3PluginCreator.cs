/*
 * Builds the H3 grain gage plugin on top of the H2 creator. It marks its configuration with the H3
 * subgroup, finds its icon, and refuses to create a device unless the license check passes. It
 * also supplies H3 settings. Each time the device is enabled, it checks the SCiO license expiry in
 * the background. That check warns the user at most once per creator instance and shares its state
 * through _hasReportedScioLicenseExpiration.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ELBELIA.Devices.Plugin.H2;
using ELBELIA.Devices.Properties;
using ELBELIA.Devices.VCG;
using ELBELIA.Devices.VCG.Commands;
using ELBELIA.Plugins;
using Mvvm.Overlay.Notification;

namespace ELBELIA.Devices.Plugin.H3
{
    public class H3PluginCreator : H2GrainGageDeviceCreator
    {
        private const string IconFileName = "H3GrainGage.png";
        /// <summary>
        /// Set only after a warning is shown, so a failed model update or a license with 30 or more
        /// days left leaves it false and the next enable checks again.
        /// </summary>
        private bool _hasReportedScioLicenseExpiration;

        public H3PluginCreator()
        {
            InternalConfigurationData = new Dictionary<string, object>
            {
                {"subgroup", ReservedPluginSubGroups.H3}
            };
        }

        public H3GrainGage H3Device
        {
            // The cast throws InvalidCastException if H2Device holds an H2GrainGage that is not an
            // H3GrainGage.
            get { return (H3GrainGage)H2Device; }
        }

        protected override string FindImage()
        {
            // The plugin folder takes precedence; otherwise the first resource root containing the
            // icon is used, and null is returned when none has it.
            var path = Path.Combine(Configuration.PluginRoot, IconFileName);
            if (File.Exists(path))
            {
                return path;
            }

            return Configuration.ResourceRoots
                .Select(root => Path.Combine(root, IconFileName))
                .FirstOrDefault(File.Exists);
        }

        protected override H2GrainGage CreateDevice(PluginConfiguration configuration, IDeviceLoggerProvider loggerProvider)
        {
            // The license is checked before construction; on failure the exception stops device
            // creation entirely.
            if (!H3LicenseManager.Validate(loggerProvider.GetDeviceLogger(nameof(H3LicenseManager))))
            {
                throw new PluginNotLicensedException("H3 GrainGage is not licensed");
            }
            return new H3GrainGage(Configuration.ConfigurationRoot, Configuration.PluginRoot, loggerProvider);
        }

        protected override void OnDeviceEnabled(object sender, EnabledEventArgs e)
        {
            base.OnDeviceEnabled(sender, e);
            // Fire-and-forget, so enabling does not wait for the SCiO model update; errors from
            // that update are caught and logged inside ShowScioLicenseWarnings.
            Task.Run(() => ShowScioLicenseWarnings());
        }

        protected override H2SettingsProvider CreateSettingsProvider(PluginConfiguration configuration)
        {
            return new H3SettingsProvider(H3Device, configuration);
        }

        private async Task ShowScioLicenseWarnings()
        {
            var scio = H3Device.ScioModule;
            // Returns without warning when there is no SCiO module or the reported moisture sensor
            // is not SCIO.
            if (scio == null || H2Device.Commands.SystemInfo.MoistureSensorType != MoistureSensorType.SCIO)
            {
                Configuration.Logger.Warn("SCIO module not currently used on H3 GrainGage");
                return;
            }

            if (_hasReportedScioLicenseExpiration) return;

            try
            {
                await H3Device.ScioModule.UpdateModelInfo();
            }
            catch (Exception ex)
            {
                H2Device.Logger.Error("Failed to update SCiO model info.", ex);
                return;
            }

            var expirationDate = H3Device.ScioModule.LicenseExpiration;
            // This is negative once the license has expired, which falls into the under-7-day
            // branch. For example, 5 days left gives a UserNotification, 20 days gives a toast,
            // and 45 days shows nothing.
            var daysLeft = expirationDate.Subtract(DateTime.Now);

            if (daysLeft.TotalDays < 7)
            {
                UserNotification.SendWarning(
                    Resource.TheActiveSCiOLicenseWillExpireOn_Date_Part1 +
                    expirationDate.ToString("D", CultureInfo.CurrentCulture) + ". " +
                    Resource.TheActiveSCiOLicenseWillExpireOn_Date_Part2,
                    Resource.ScioLicenseExpiration);

                _hasReportedScioLicenseExpiration = true;
            }

            else if (daysLeft.TotalDays < 30)
            {
                ToastNotification.SendWarning(
                    Resource.TheActiveSCiOLicenseWillExpireOn_Date_Part1 +
                    expirationDate.ToString("D", CultureInfo.CurrentCulture) + ". " +
                    Resource.TheActiveSCiOLicenseWillExpireOn_Date_Part2,
                    Resource.ScioLicenseExpiration);

                _hasReportedScioLicenseExpiration = true;
            }
        }
    }
}
