using ELBELIA.Alta.Views;
using ELBELIA.Alta.Views.Setup;
using ELBELIA.Devices.DeviceProperties;
using JS.Common.Logging;

namespace ELBELIA.Alta.ViewModels.Setup
{
    /// <summary>
    /// Base class for categorized properties
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class CategorizedPropertySetupItem<T> : SettingPanelItem where T : IDeviceProperty
    {
        /// <summary>
        /// The category can have a null group list; HasChildren treats that the same as an empty
        /// list.
        /// </summary>
        private readonly CategorizedPropertyContainer<T> _category;

        /// <summary>
        /// Initializes a new instance of the <see cref="CategorizedPropertySetupItem{T}"/> class.
        /// </summary>
        /// <param name="category">The category.</param>
        /// <param name="viewFactory">The view factory.</param>
        /// <param name="logger">The logger.</param>
        protected CategorizedPropertySetupItem(CategorizedPropertyContainer<T> category, IViewFactory viewFactory, ILogger logger) : base(viewFactory, logger)
        {
            _category = category;
        }

        /// <summary>
        /// Gets the container.
        /// </summary>
        /// <value>
        /// The container.
        /// </value>
        public CategorizedPropertyContainer<T> Container => _category;

        /// <summary>
        /// Gets a value indicating whether this instance has children.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has children; otherwise, <c>false</c>.
        /// </value>
        public override bool HasChildren => _category.PropertyGroups != null && _category.PropertyGroups.Count != 0;

        /// <summary>
        /// Gets the name to use when displaying the wizard.
        /// </summary>
        /// <value>
        /// The name of the setup table.
        /// </value>
        public override string DisplayName => Container.CategoryDisplayName ?? Container.CategoryName;
    }
}
