/*
 * Settings panel node for an information provider. Its children are built on request, one
 * InfoCategory for each entry in the provider's Info, and each child shares this node's
 * description provider, view factory and logger. The node's own view is a generic description view
 * titled with the resource text.
 */
using System.Collections.Generic;
using System.Linq;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Setup;
using ELBELIA.Alta.Views;
using ELBELIA.Devices.DeviceProperties;
using JS.Common.Logging;

namespace ELBELIA.Alta.ViewModels.Setup
{
    /// <summary>
    /// Groups the information categories of a provider that has more than one.
    /// </summary>
    public class InfoProviderListItem : SettingPanelItem
    {
        private readonly IInfoProvider _infoProvider;
        private readonly IDescriptionProvider _descriptions;

        public InfoProviderListItem(IInfoProvider infoProvider, IDescriptionProvider descriptions, ILogger logger, IViewFactory viewFactory)
            : base(viewFactory, logger)
        {
            _infoProvider = infoProvider;
            _descriptions = descriptions;
        }

        public override bool HasChildren => true;

        public override string DisplayName => Resource.Info;

        protected override IList<ISettingPanelItem> GetChildren()
        {
            // Cast is needed because a List of InfoCategory cannot be assigned to an IList of
            // ISettingPanelItem; a fresh list is built on every call.
            return _infoProvider.Info.Select(category => new InfoCategory(category, _descriptions, ViewFactory, Logger)).Cast<ISettingPanelItem>().ToList();
        }

        protected override object OnCreateView()
        {
            return CreateGenericDescriptionView(DisplayName, null);
        }
    }
}
