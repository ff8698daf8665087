/*
 * Leaf node of the settings panel for a device's moisture curves. It is visible only while the
 * plug-in reports that it is enabled, and it has no children. On request it gets the moisture
 * curve setup screen from the view factory and gives it a new list view model over the
 * configurable device as its data context.
 */
using System.Collections.Generic;
using ELBELIA.Alta.Setup;
using ELBELIA.Alta.Views;
using ELBELIA.Alta.Views.Setup;
using ELBELIA.Devices;
using JS.Common.Logging;

namespace ELBELIA.Alta.ViewModels.Setup
{
    /// <summary>
    /// Settings panel entry that lists the moisture curves of a device while the device is enabled.
    /// </summary>
    public class MoistureCurveSetupItem : SettingPanelItem
    {
        private readonly IMoistureCurveConfigurable _moistureCurveConfigurable;
        private readonly IEnableable _pluginInterface;

        public MoistureCurveSetupItem(IMoistureCurveConfigurable moistureCurveConfigurable, IEnableable pluginInterface, IViewFactory viewFactory, ILogger logger) : base(viewFactory, logger)
        {
            _moistureCurveConfigurable = moistureCurveConfigurable;
            _pluginInterface = pluginInterface;
        }

        /// <summary>
        /// Not cached: each read asks the plug-in again.
        /// </summary>
        public override bool IsVisible => _pluginInterface.IsEnabled;

        public override bool HasChildren => false;

        public override string DisplayName => Properties.Resource.MoistureCurves;

        protected override IList<ISettingPanelItem> GetChildren()
        {
            // Returns null rather than an empty list, in line with HasChildren being false.
            return null;
        }

        protected override object OnCreateView()
        {
            var setupScreen = ViewFactory.GetView<MoistureCurveSetupScreen>();
            setupScreen.DataContext = new MoistureCurveListViewModel(_moistureCurveConfigurable);
            return setupScreen;
        }
    }
}
