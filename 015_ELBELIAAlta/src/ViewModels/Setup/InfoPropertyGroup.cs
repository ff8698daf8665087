using ELBELIA.Alta.Views;
using ELBELIA.Alta.Views.Setup;
using ELBELIA.Devices.DeviceProperties;
using JS.Common.Logging;
using System.Collections.Generic;
using ELBELIA.Alta.Setup;
using ELBELIA.Alta.ViewModels.Setup;

namespace ELBELIA.Alta.ViewModels.Setup
{
    /// <summary>
    /// The setup group for information settings
    /// </summary>
    public class InfoPropertyGroup : SettingPanelItem
    {
        private readonly DevicePropertyGroup<IDeviceProperty> _propertyGroup;
        private readonly IDescriptionProvider _descriptions;

        /// <summary>
        /// Initializes a new instance of the <see cref="InfoPropertyGroup"/> class.
        /// </summary>
        /// <param name="propertyGroup">The property group.</param>
        /// <param name="descriptions">The descriptions.</param>
        /// <param name="viewFactory">The view factory.</param>
        /// <param name="logger">The logger.</param>
        public InfoPropertyGroup(DevicePropertyGroup<IDeviceProperty> propertyGroup, IDescriptionProvider descriptions, IViewFactory viewFactory, ILogger logger) : base(viewFactory, logger)
        {
            _propertyGroup = propertyGroup;
            _descriptions = descriptions;
        }

        /// <summary>
        /// Gets the order.
        /// </summary>
        /// <value>
        /// The order.
        /// </value>
        public override int? Order => _propertyGroup.SortOrder;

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
        public override string DisplayName => _propertyGroup.GroupDisplayName ?? _propertyGroup.GroupName;

        /// <summary>
        /// Gets the children.
        /// </summary>
        /// <returns>The children</returns>
        protected override IList<ISettingPanelItem> GetChildren()
        {
            return null;
        }

        /// <summary>
        /// Called when creating a view for the setup item.
        /// </summary>
        /// <returns></returns>
        protected override object OnCreateView()
        {
            var setupScreen = ViewFactory.GetView<InfoPropertyGroupView>();
            // Each view gets a new view model over the same property group.
            setupScreen.DataContext = new InfoPropertyGroupViewModel(_propertyGroup, _descriptions, Logger);
            return setupScreen;
        }
    }
}
