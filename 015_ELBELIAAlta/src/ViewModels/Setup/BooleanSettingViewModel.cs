/*
 * Binds a boolean device setting to the UI. The setting, its parent list, description provider and
 * logger are passed unchanged to the generic base class, and this class only adds the report that
 * its kind is SettingType.Boolean.
 */
using ELBELIA.Alta.Setup;
using ELBELIA.Devices.DeviceProperties;
using JS.Common.Logging;

namespace ELBELIA.Alta.ViewModels.Setup
{
    /// <summary>
    /// Manages the interaction between a boolean <see cref="IDeviceSetting"/> and the UI
    /// </summary>
    public class BooleanSettingViewModel : DeviceSettingViewModel<bool>
    {
        public BooleanSettingViewModel(IDeviceSetting setting, IPersistableSetupList parent, IDescriptionProvider descriptionProvider, ILogger logger)
            : base(setting, parent, descriptionProvider, logger)
        {
        }

        #region Overrides of SettingViewModelBase

        public override SettingType SettingType
        {
            get { return SettingType.Boolean; }
        }

        #endregion
    }
}
