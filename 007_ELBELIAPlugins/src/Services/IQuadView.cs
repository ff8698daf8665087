/*
 * A view that can fill a quad pane: identity, icon, visibility, a single-instance flag, view
 * creation and a configuration check.
 */
using ELBELIA.Plugins.Hosting;
using ELBELIA.Alta;
using ELBELIA.Alta.Views;
using JS.Common.Logging;

namespace ELBELIA.Plugins.Services
{
    public interface IQuadView
    {
        bool IsSingleInstance { get; }
        string Name { get; }
        object Icon { get; }
        string DisplayName { get; }

        IView CreateView(IViewFactory viewFactory, IViewModelLocator locator, IApplicationServiceProvider serviceProvider, ILogger logger);

        bool SupportsConfiguration(IPluginHost pluginHost, IApplicationServiceProvider serviceProvider);

        bool IsVisible { get; set; }
    }
}
