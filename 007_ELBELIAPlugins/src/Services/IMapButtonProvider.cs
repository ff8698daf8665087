using System.Collections.Generic;
using ELBELIA.Plugins.Hosting;
using ELBELIA.Alta;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Setup;
using ELBELIA.Alta.Storage.System;
using ELBELIA.Alta.Views;

namespace ELBELIA.Plugins.Services
{
    /// <summary>
    /// Buttons are built on request for the given map context, so they may differ from one map to
    /// another.
    /// </summary>
    public interface IMapButtonProvider
    {
        IReadOnlyList<IconButtonViewModel> GetButtons(IPluginHost pluginHost, ISystemStorage systemStorage, IApplicationServiceProvider serviceProvider, IViewModelLocator locator, MapContext context);
    }
}
