/*
 * Adds a settings panel entry for actuator configuration on an HM800 device. The entry is shown
 * only while the device is enabled and has no child panels. Its view is a toolbox launch button
 * bound to a view model that opens the actuator configurator wizard for this device.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using ELBELIA.Alta.ViewModels;
using ELBELIA.Alta.ViewModels.Setup;
using ELBELIA.Alta.Views;
using ELBELIA.Alta.Views.Controls;
using JS.Common.Logging;

namespace ELBELIA.Devices.HM800
{
    public class ActuatorModuleConfigurator : SettingPanelItem
    {
        #region Fields

        private readonly HM800Device _device;

        #endregion

        #region Constructors

        public ActuatorModuleConfigurator(HM800Device device, IViewFactory viewFactory, ILogger logger)
            : base(viewFactory, logger)
        {
            // The device is required because both visibility and the wizard message read it later.
            if (device == null) throw new ArgumentNullException("device");
            _device = device;
        }
        #endregion

        #region Implementation of ISettingsPanelItem

        public override bool IsVisible
        {
            get { return _device.IsEnabled; }
        }

        public override string DisplayName
        {
            get { return Alta.Properties.Resource.ActuatorModuleConfigurator; }
        }

        protected override IList<Alta.Setup.ISettingPanelItem> GetChildren()
        {
            return null;
        }

        /// <summary>
        /// A new button and view model pair is made on each call, with the title, description and
        /// button text taken from resources.
        /// </summary>
        protected override object OnCreateView()
        {
            var button = ViewFactory.GetView<ToolboxLaunchButton>();

            LightboxLaunchViewModel ivm = new LightboxLaunchViewModel(Alta.Properties.Resource.ActuatorConfigurator, 
                Alta.Properties.Resource.ActuatorConfiguratorDescription, Alta.Properties.Resource.ActuatorConfiguratorLaunchButton, 
                new ActuatorConfiguratorWizard.LightboxMessage(_device), ButtonIcons.Actuator);

            button.DataContext = ivm;

            return button;
        }

        public override bool HasChildren
        {
            get { return false; }
        }
        #endregion
    }
}
