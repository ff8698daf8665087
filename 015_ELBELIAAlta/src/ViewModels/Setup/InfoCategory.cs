using System.Collections.Generic;
using ELBELIA.Alta.Views;
using ELBELIA.Alta.Views.Setup;
using ELBELIA.Devices.DeviceProperties;
using JS.Common.Logging;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Setup;

namespace ELBELIA.Alta.ViewModels.Setup
{
    /// <summary>
    /// The setup category of informational items
    /// </summary>
    public class InfoCategory : CategorizedPropertySetupItem<IDeviceProperty>
    {
        private readonly IDescriptionProvider _descriptions;

        /// <summary>
        /// Initializes a new instance of the <see cref="InfoCategory"/> class.
        /// </summary>
        /// <param name="properties">The properties.</param>
        /// <param name="descriptions">The descriptions.</param>
        /// <param name="viewFactory">The view factory.</param>
        /// <param name="logger">The logger.</param>
        public InfoCategory(CategorizedPropertyContainer<IDeviceProperty> properties, IDescriptionProvider descriptions, IViewFactory viewFactory, ILogger logger) : base(properties, viewFactory, logger)
        {
            _descriptions = descriptions;
        }

        /// <summary>
        /// Gets the children.
        /// </summary>
        /// <returns>The children</returns>
        protected override IList<ISettingPanelItem> GetChildren()
        {
            var items = new List<ISettingPanelItem>();
            // One child is made per property group, and a null group list would throw here.
            foreach (var properties in Container.PropertyGroups)
            {
                items.Add(new InfoPropertyGroup(properties, _descriptions, ViewFactory, Logger));
            }

            return items;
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
                // The description is looked up by the raw category name rather than the display
                // name.
                description = _descriptions.GetDescription(Container.CategoryName, AltaInstanceManager.CurrentApplicationTwoLetterIsoLanguageName);
            }

            return CreateGenericDescriptionView(DisplayName, description);
        }
    }
}
