using System.Collections.Generic;
using System.Linq;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Setup;
using ELBELIA.Alta.Views;
using ELBELIA.Alta.Views.Controls;
using ELBELIA.Alta.Views.Setup;
using ELBELIA.Devices;
using ELBELIA.Devices.Calibration;
using ELBELIA.Devices.DeviceProperties;
using JS.Common.Logging;
using Mvvm.Overlay.Lightboxes;

namespace ELBELIA.Alta.ViewModels.Setup
{
    /// <summary>
    /// The setup group for calibration settings
    /// </summary>
    public class CalibrationSetupGroup : SettingPanelItem
    {
        /// <summary>
        /// Calibrators come from this provider each time the children are built, so the list
        /// reflects the calibrators present when the panel asks for them.
        /// </summary>
        private readonly ICalibratorProvider _calibrationProvider;
        private readonly IEnableable _pluginInterface;
        private readonly IDescriptionProvider _descriptions;
        private readonly IApplicationSettingsProvider _applicationSettingsProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="CalibrationSetupGroup"/> class.
        /// </summary>
        /// <param name="calibrationProvider">The calibration provider.</param>
        /// <param name="pluginInterface">The calibration plugin interface.</param>
        /// <param name="descriptions">The descriptions.</param>
        /// <param name="viewFactory">The view factory.</param>
        /// <param name="logger">The logger.</param>
        public CalibrationSetupGroup(ICalibratorProvider calibrationProvider, IEnableable pluginInterface, IDescriptionProvider descriptions, IViewFactory viewFactory, ILogger logger, IApplicationSettingsProvider applicationSettingsProvider = null) : base(viewFactory, logger)
        {
            _calibrationProvider = calibrationProvider;
            _pluginInterface = pluginInterface;
            _descriptions = descriptions;
            // May be null; when it is, advanced calibrators are never listed.
            _applicationSettingsProvider = applicationSettingsProvider;
        }

        /// <inheritdoc />
        public override bool IsVisible => _pluginInterface.IsEnabled && GetChildren().Any();

        /// <inheritdoc />
        public override bool HasChildren => true;

        /// <inheritdoc />
        public override string DisplayName => Resource.Calibration;

        /// <summary>
        /// Gets the children.
        /// </summary>
        /// <returns>The children</returns>
        protected override IList<ISettingPanelItem> GetChildren()
        {
            // A new list item is built for every calibrator on each call, so items carry no state
            // between calls.
            return _calibrationProvider.Calibrators.Where(ShouldIncludeCalibrator).Select(calibrator => new CalibratorListItem(calibrator, _pluginInterface, ViewFactory, Logger)).Cast<ISettingPanelItem>().ToList();
        }

        /// <summary>
        /// Ordinary calibrators are always listed; advanced ones only when a settings provider
        /// exists and developer mode is on in it.
        /// </summary>
        private bool ShouldIncludeCalibrator(ICalibrator calibrator)
        {
            if (!calibrator.Advanced)
            {
                return true;
            }

            var applicationSettingsProvider = _applicationSettingsProvider;

            return applicationSettingsProvider != null && ReservedApplicationSettings.GetDeveloperModeEnabled(applicationSettingsProvider);
        }

        /// <summary>
        /// Called when creating a view for the setup item.
        /// </summary>
        /// <returns></returns>
        protected override object OnCreateView()
        {
            string description = null;
            if (_descriptions != null)
            {
                // The description is looked up by the localized display name and the current
                // two-letter language code, so a missing translation yields a null description.
                description = _descriptions.GetDescription(DisplayName, AltaInstanceManager.CurrentApplicationTwoLetterIsoLanguageName);
            }

            return CreateGenericDescriptionView(DisplayName, description);
        }
    }

    /// <summary>
    /// A wizard that can run a calibration
    /// </summary>
    public class CalibratorListItem : SettingPanelItem
    {
        private readonly ICalibrator _calibrator;
        /// <summary>
        /// Held as a plain object because it is only passed through to the lightbox message.
        /// </summary>
        private readonly object _pluginInterface;

        /// <summary>
        /// Initializes a new instance of the <see cref="CalibratorListItem"/> class.
        /// </summary>
        /// <param name="calibrator">The calibration.</param>
        /// <param name="pluginInterface">The calibration plugin interface.</param>
        /// <param name="viewFactory">The view factory.</param>
        /// <param name="logger">The logger.</param>
        public CalibratorListItem(ICalibrator calibrator, object pluginInterface, IViewFactory viewFactory, ILogger logger) : base(viewFactory, logger)
        {
            _calibrator = calibrator;
            _pluginInterface = pluginInterface;
        }

        /// <summary>
        /// Gets a value indicating whether this instance has children.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has children; otherwise, <c>false</c>.
        /// </value>
        public override bool HasChildren => false;

        /// <summary>
        /// Gets the name to use when displaying the wizard.
        /// </summary>
        /// <value>
        /// The name of the setup table.
        /// </value>
        public override string DisplayName => _calibrator.Name;

        /// <summary>
        /// Gets the sub title.
        /// </summary>
        /// <value>
        /// The sub title.
        /// </value>
        public override string SubTitle => (_calibrator as IDescriptor)?.Description;

        /// <summary>
        /// Gets the children.
        /// </summary>
        /// <returns>The children</returns>
        protected override IList<ISettingPanelItem> GetChildren()
        {
            // A calibrator is a leaf in the setup tree and has no children.
            return null;
        }

        /// <summary>
        /// Called when creating a view for the setup item.
        /// </summary>
        /// <returns></returns>
        protected override object OnCreateView()
        {
            var setupScreen = ViewFactory.GetView<ToolboxLaunchButton>();

            // The lightbox message is built once per view, so every press of the launch button
            // opens the same wizard for this calibrator.
            LightboxMessage lightboxMessage = CalibratorViewModel.GetLightboxMessage(_calibrator, _pluginInterface, null);
            var lightboxLaunchViewModel = new LightboxLaunchViewModel(DisplayName, string.Format(Resource.CalibratorListItemDescriptionFormat, DisplayName), Resource.Open_Calibration_Wizard, lightboxMessage, ButtonIcons.WrenchForward);
            setupScreen.DataContext = lightboxLaunchViewModel;
            return setupScreen;
        }
    }
}
