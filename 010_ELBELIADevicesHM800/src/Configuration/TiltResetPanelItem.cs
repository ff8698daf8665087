/*
 * Shows a launch button, only while the wrapped DSP tilt settings module is enabled, that opens a
 * lightbox wizard driven by TiltResetCalibrator. Each created view builds its own calibrator
 * around the same module, and the item has no children.
 */
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Setup;
using ELBELIA.Alta.Views;
using ELBELIA.Alta.ViewModels;
using ELBELIA.Alta.ViewModels.Setup;
using ELBELIA.Devices.Calibration;
using ELBELIA.Devices.HM800.Modules;
using JS.Common.Logging;
using System;
using System.Collections.Generic;

namespace ELBELIA.Devices.HM800.Configuration
{
    /// <summary>
    /// Represents a <see cref="SettingPanelItem"/> that lets users reset their tilt sensor calibration.
    /// </summary>
    public class TiltResetPanelItem : SettingPanelItem
    {
        /// <summary>
        /// The module to wrap.
        /// </summary>
        private readonly DspTiltSettingsModule _module;

        /// <summary>
        /// A null module throws ArgumentNullException; the factory and logger go to the base class.
        /// </summary>
        public TiltResetPanelItem(DspTiltSettingsModule module, IViewFactory factory, ILogger logger)
            : base(factory, logger)
        {
            if (module == null)
            {
                throw new ArgumentNullException("module");
            }
            _module = module;
        }

        public override Boolean IsVisible
        {
            // Read on each access, so the item hides whenever the module is disabled.
            get { return _module.IsEnabled; }
        }

        public override String DisplayName
        {
            get { return Resource.TiltCalibrationReset_TiltResetPanelItem_DisplayName; }
        }

        public override Boolean HasChildren
        {
            get { return false; }
        }

        protected override IList<ISettingPanelItem> GetChildren()
        {
            return null;
        }

        protected override Object OnCreateView()
        {
            var view = ViewFactory.GetView<ELBELIA.Alta.Views.Controls.ToolboxLaunchButton>();
            // The module itself is passed where FactoryResetPanelItem passes the device.
            var message = CalibratorViewModel.GetLightboxMessage(new TiltResetCalibrator(_module), _module);
            // Only the title is tilt-specific; the description and button text reuse the factory
            // reset resources.
            var vm = new LightboxLaunchViewModel(DisplayName, Resource.FactoryResetDescription, Resource.OpenFactoryResetWizard,
                message, ButtonIcons.Delete);
            view.DataContext = vm;
            return view;
        }
    }
}
