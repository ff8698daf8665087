using ELBELIA.Alta.Views;
using ELBELIA.Alta.Views.Setup;
using ELBELIA.Devices;
using ELBELIA.Devices.Firmware;
using JS.Common.Logging;
using System.Collections.Generic;
using ELBELIA.Alta.Setup;

namespace ELBELIA.Alta.ViewModels.Setup
{
    /// <summary>
    /// A wizard for starting a firmware update
    /// </summary>
    public class FirmwareListItem : SettingPanelItem
    {
        /// <summary>
        /// The provider is handed on to each new firmware view model.
        /// </summary>
        private readonly IFirmwareInstallable _firwareProvider;
        private readonly IEnableable _pluginInterface;

        /// <summary>
        /// Initializes a new instance of the <see cref="FirmwareListItem"/> class.
        /// </summary>
        /// <param name="firmwareProvider">The firmware provider.</param>
        /// <param name="pluginInterface">The calibration plugin interface.</param>
        /// <param name="viewFactory">The view factory.</param>
        /// <param name="logger">The logger.</param>
        public FirmwareListItem(IFirmwareInstallable firmwareProvider, IEnableable pluginInterface, IViewFactory viewFactory, ILogger logger) : base(viewFactory, logger)
        {
            _firwareProvider = firmwareProvider;
            _pluginInterface = pluginInterface;
        }

        /// <inheritdoc />
        public override bool IsVisible => _pluginInterface.IsEnabled;

        /// <inheritdoc />
        public override bool HasChildren => false;

        /// <inheritdoc />
        public override string DisplayName => Properties.Resource.Firmware;

        /// <summary>
        /// Gets the children.
        /// </summary>
        /// <returns>The children</returns>
        protected override IList<ISettingPanelItem> GetChildren()
        {
            // The firmware item is a leaf with no children.
            return null;
        }

        /// <summary>
        /// Called when creating a view for the setup item.
        /// </summary>
        /// <returns></returns>
        protected override object OnCreateView()
        {
            Logger.Debug("Creating firmware setup screen");
            var setupScreen = ViewFactory.GetView<FirmwareUpdateSetupScreen>();
            // A new view model is created each time the view is built.
            setupScreen.DataContext = new FirmwareSetupViewModel(_firwareProvider);
            return setupScreen;
        }
    }
}
