/*
 * Creates the nodes and view models of the setup tree: categories, property groups, group view
 * models and per-setting view models. It passes itself to each of them as their builder, so they
 * share its view factory, logger and application settings provider. It also serves setting
 * descriptions from the description provider of the panel provider's SettingsProvider, captured
 * once in the constructor.
 */
using System;
using ELBELIA.Alta.Setup;
using ELBELIA.Alta.Views;
using ELBELIA.Devices.DeviceProperties;
using JS.Common.Logging;
using Ninject;

namespace ELBELIA.Alta.ViewModels.Setup
{
    public class SettingsBuilder : ISettingsBuilder, IDescriptionProvider
    {
        private readonly IDescriptionProvider _descriptionProvider;
        private readonly IApplicationSettingsProvider _applicationSettingsProvider;

        public SettingsBuilder(ISettingPanelProvider settingPanelProvider, IViewFactory viewFactory, ILogger logger, IApplicationSettingsProvider applicationSettingsProvider)
        {
            // The panel provider, view factory and logger are required. The application settings
            // provider may be null, and its users check for that before reading developer mode.
            if (settingPanelProvider == null)
                throw new ArgumentNullException("settingPanelProvider");

            if (viewFactory == null)
                throw new ArgumentNullException("viewFactory");

            if (logger == null)
                throw new ArgumentNullException("logger");

            ViewFactory = viewFactory;
            Logger = logger;

            Provider = settingPanelProvider;
            _applicationSettingsProvider = applicationSettingsProvider;


            // Without a SettingsProvider, no description provider is kept and GetDescription
            // returns null for every name.
            if (Provider.SettingsProvider != null)
                _descriptionProvider = Provider.SettingsProvider.DescriptionProvider;
        }

        public ILogger Logger { get; private set; }
        public ISettingPanelProvider Provider { get; private set; }
        public IViewFactory ViewFactory { get; private set; }

        public IPersistableSettingsProviderItem CreateSettingCategory(CategorizedPropertyContainer<IDeviceSetting> category, IPersistableSetupList parent)
        {
            return new SettingCategory(category, this, parent, _applicationSettingsProvider);
        }

        public IPersistableSettingsProviderItem CreateSettingPropertyGroup(DevicePropertyGroup<IDeviceSetting> propertyGroup, IPersistableSetupList parent)
        {
            return new SettingPropertyGroup(propertyGroup, parent, this);
        }

        public IPersistableSetupItem CreateSettingPropertyGroupViewModel(DevicePropertyGroup<IDeviceSetting> devicePropertyGroup, IPersistableSetupList parent)
        {
            // The group view model gets the shared application settings provider so it can apply
            // the developer-mode filter to Advanced settings.
            return new SettingPropertyGroupViewModel(devicePropertyGroup, parent, this, _applicationSettingsProvider);
        }

        public IPersistableSetupItem CreateSettingViewModel(IDeviceSetting setting, IPersistableSetupList parent)
        {
            // The view model for a setting is chosen by DeviceSettingViewModel.GetViewModel, which
            // gets this builder and its logger.
            return DeviceSettingViewModel.GetViewModel(setting, parent, this, Logger);
        }

        public string GetDescription(string settingName, string languageCode)
        {
            if (_descriptionProvider == null)
                return null;

            return _descriptionProvider.GetDescription(settingName, languageCode);
        }
    }
}
