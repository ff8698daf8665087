using ELBELIA.Alta.Views;
using ELBELIA.Devices.DeviceProperties;
using JS.Common.Logging;

namespace ELBELIA.Alta.Setup
{
    /// <summary>
    /// Creates the nodes and view models of one provider's settings tree.
    /// </summary>
    public interface ISettingsBuilder
    {
        ILogger Logger { get; }

        ISettingPanelProvider Provider { get; }

        IViewFactory ViewFactory { get; }

        IPersistableSettingsProviderItem CreateSettingCategory(CategorizedPropertyContainer<IDeviceSetting> category, IPersistableSetupList parent);

        IPersistableSettingsProviderItem CreateSettingPropertyGroup(DevicePropertyGroup<IDeviceSetting> propertyGroup, IPersistableSetupList parent);

        IPersistableSetupItem CreateSettingPropertyGroupViewModel(DevicePropertyGroup<IDeviceSetting> devicePropertyGroup, IPersistableSetupList parent);

        IPersistableSetupItem CreateSettingViewModel(IDeviceSetting setting, IPersistableSetupList parent);

        string GetDescription(string settingName, string languageCode);
    }

    /// <summary>
    /// A settings tree node built by an <see cref="ISettingsBuilder"/>.
    /// </summary>
    public interface IPersistableSettingsProviderItem : IPersistableSetupItem, ISettingPanelItem
    {
        ISettingsBuilder Builder { get; }
    }
}
