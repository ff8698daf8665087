using JS.Common.Logging;
using ELBELIA.Alta.Setup;
using ELBELIA.Devices.DeviceProperties;

namespace ELBELIA.Alta.ViewModels.Setup
{
    /// <summary>
    /// View model for displaying and editing generic settings
    /// </summary>
    public class GenericSettingViewModel : DeviceSettingViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GenericSettingViewModel" /> class.
        /// </summary>
        /// <param name="setting">The device to associate with the setting.</param>
        /// <param name="parent">The parent.</param>
        /// <param name="descriptionProvider">The description provider.</param>
        /// <param name="logger">The logger.</param>
        public GenericSettingViewModel(IDeviceSetting setting, IPersistableSetupList parent, IDescriptionProvider descriptionProvider, ILogger logger) : base(setting, parent, descriptionProvider, logger)
        {
        }

        /// <inheritdoc />
        public override SettingType SettingType => SettingType.Generic;
    }
}
