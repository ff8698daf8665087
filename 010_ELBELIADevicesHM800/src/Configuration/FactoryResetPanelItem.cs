using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Setup;
using ELBELIA.Alta.ViewModels;
using ELBELIA.Alta.ViewModels.Setup;
using ELBELIA.Alta.Views;
using ELBELIA.Devices.Calibration;
using JS.Common.Logging;
using System;
using System.Collections.Generic;

namespace ELBELIA.Devices.HM800.Configuration
{
    /// <summary>
    /// Represents a <see cref="ISettingPanelItem"/> that will allow users to restore the settings of the device to factory if need be.
    /// </summary>
    public class FactoryResetPanelItem : SettingPanelItem
    {
        /// <summary>
        /// The device to encapsulate.
        /// </summary>
        private readonly IHMGrainGage _device;

        /// <summary>
        /// The settings manager passed to the calibrator.
        /// </summary>
        private readonly HM800SettingsManager _settingsManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="FactoryResetPanelItem"/> class.
        /// </summary>
        /// <param name="device">The <see cref="IDevice"/> we encapsulate.</param>
        /// <param name="settingsManager">The <see cref="HM800SettingsManager"/> passed to the calibrator.</param>
        /// <param name="factory">The view factory used to...generate views.</param>
        /// <param name="logger">The logger to log messages to.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="device"/> is null.</exception>
        public FactoryResetPanelItem(IHMGrainGage device, HM800SettingsManager settingsManager, IViewFactory factory, ILogger logger)
            : base(factory, logger)
        {
            // Both arguments are required because the factory reset calibrator is built from them
            // each time the view is created.
            if (device == null)
            {
                throw new ArgumentNullException("device");
            }

            if (settingsManager == null)
            {
                throw new ArgumentNullException("settingsManager");
            }

            _device = device;
            _settingsManager = settingsManager;
        }

        /// <summary>
        /// When true the panel item is visible.
        /// </summary>
        public override Boolean IsVisible
        {
            // The item is shown only while the device is enabled.
            get { return _device.IsEnabled; }
        }

        /// <summary>
        /// Gets the display name of this item.
        /// </summary>
        public override String DisplayName
        {
            get { return Resource.FactoryReset; }
        }

        /// <summary>
        /// When true, the panel item has children panel items.
        /// </summary>
        public override Boolean HasChildren
        {
            get { return false; }
        }

        /// <summary>
        /// This setting item has no children, so no children are returned.
        /// </summary>
        /// <returns><c>null</c>.</returns>
        protected override IList<ISettingPanelItem> GetChildren()
        {
            return null;
        }

        /// <summary>
        /// Constructs the view for this viewmodel.
        /// </summary>
        /// <returns>The button view that launches the factory reset wizard.</returns>
        protected override Object OnCreateView()
        {
            // The button's view model carries the lightbox message. A new FactoryResetCalibrator
            // is built every time the view is created, so each wizard run starts at ResetState.
            var view = ViewFactory.GetView<ELBELIA.Alta.Views.Controls.ToolboxLaunchButton>();
            // The device is passed together with the calibrator to build the message, the same way
            // the tilt reset item passes its module.
            var message = CalibratorViewModel.GetLightboxMessage(new FactoryResetCalibrator(_device, _settingsManager),
                _device);
            var vm = new LightboxLaunchViewModel(DisplayName, Resource.FactoryResetDescription, Resource.OpenFactoryResetWizard,
                message, ButtonIcons.Delete);
            view.DataContext = vm;
            return view;
        }
    }
}
