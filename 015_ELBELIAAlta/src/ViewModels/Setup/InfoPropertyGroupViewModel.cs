/*
 * Presents one device property group for display. The display name falls back to the group's
 * internal name when the group has no display name. The description is looked up by that internal
 * name in the application's current two-letter language, and is null when no description provider
 * was given. The properties are listed in SortOrder.
 */
using System.Collections.Generic;
using System.Linq;
using ELBELIA.Devices.DeviceProperties;
using GalaSoft.MvvmLight;
using JS.Common.Logging;

namespace ELBELIA.Alta.ViewModels.Setup
{
    /// <summary>
    /// The read-only properties of one information group, with their descriptions.
    /// </summary>
    public class InfoPropertyGroupViewModel : ViewModelBase
    {
        private readonly DevicePropertyGroup<IDeviceProperty> _group;
        private readonly IDescriptionProvider _descriptions;

        public InfoPropertyGroupViewModel(DevicePropertyGroup<IDeviceProperty> group, IDescriptionProvider descriptions, ILogger logger)
        {
            _group = group;
            _descriptions = descriptions;
            Logger = logger;
        }

        public ILogger Logger { get; }

        public string DisplayName => _group.GroupDisplayName ?? _group.GroupName;

        public string Description => _descriptions?.GetDescription(_group.GroupName, AltaInstanceManager.CurrentApplicationTwoLetterIsoLanguageName);

        /// <summary>
        /// Builds a new sorted list on every read, so changes to the group show up the next time it
        /// is read.
        /// </summary>
        public IList<IDeviceProperty> Properties => _group.Properties.OrderBy(p => p.SortOrder).ToList();
    }
}
