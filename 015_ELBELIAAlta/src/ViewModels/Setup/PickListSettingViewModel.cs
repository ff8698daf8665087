using System.Collections.Generic;
using ELBELIA.Alta.Setup;
using ELBELIA.Devices.DeviceProperties;
using JS.Common.Logging;

namespace ELBELIA.Alta.ViewModels.Setup
{
    /// <summary>
    /// Manages the interaction between an <see cref="IDeviceSetting"/> chosen from a pick list and the UI
    /// </summary>
    public class PickListSettingViewModel : DeviceSettingViewModel
    {
        private readonly PickListValueFormatter _formatter;

        public PickListSettingViewModel(IDeviceSetting setting, IPersistableSetupList parent, IDescriptionProvider descriptionProvider, ILogger logger)
            : base(setting, parent, descriptionProvider, logger)
        {
            _formatter = (PickListValueFormatter)setting.Formatter;
        }

        public override SettingType SettingType => SettingType.PickList;

        public IList<string> PickListValues => _formatter.PickListValues;

        /// <summary>
        /// The pick-list text of the value; setting it chooses the value that text stands for.
        /// </summary>
        public string SelectedValue
        {
            get { return _formatter.GetValueAsString(Value, DevicePropertyFormatter.DisplayUnits); }
            set { Value = _formatter.GetValueFromString(value); }
        }

        protected override void OnValueChanged(object newValue, object oldValue)
        {
            base.OnValueChanged(newValue, oldValue);
            RaisePropertyChanged(() => SelectedValue);
        }
    }
}
