using System;
using JS.Common.Logging;
using ELBELIA.Alta.Setup;
using ELBELIA.Devices.DeviceProperties;

namespace ELBELIA.Alta.ViewModels.Setup
{
    /// <summary>
    /// View model for displaying and editing date settings
    /// </summary>
    public class DateSettingViewModel : DeviceSettingViewModel<DateTime>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DateSettingViewModel"/> class.
        /// </summary>
        /// <param name="setting">The device to associate with the setting.</param>
        /// <param name="parent">The parent.</param>
        /// <param name="descriptionProvider">The description provider.</param>
        /// <param name="logger">The logger.</param>
        public DateSettingViewModel(IDeviceSetting setting, IPersistableSetupList parent, IDescriptionProvider descriptionProvider, ILogger logger) : base(setting, parent, descriptionProvider, logger)
        {
        }

        /// <inheritdoc />
        public override SettingType SettingType => SettingType.Date;
    }
}
