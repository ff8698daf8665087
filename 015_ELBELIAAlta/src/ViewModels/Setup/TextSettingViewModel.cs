/*
 * Wraps a device setting whose type is text; construction is handed entirely to
 * DeviceSettingViewModel, and the only change is that SettingType always reports Text.
 */
using ELBELIA.Alta.Setup;
using ELBELIA.Devices.DeviceProperties;
using JS.Common.Logging;

namespace ELBELIA.Alta.ViewModels.Setup
{
    public class TextSettingViewModel : DeviceSettingViewModel
    {
        public TextSettingViewModel(IDeviceSetting setting, IPersistableSetupList parent, IDescriptionProvider descriptionProvider, ILogger logger) : base(setting, parent, descriptionProvider, logger)
        {
        }

        public override SettingType SettingType
        {
            get { return SettingType.Text; }
        }
    }
}
