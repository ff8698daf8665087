/*
 * Builds the action buttons shown for a top-level map project, one icon button for each action
 * that the actions provider returns for that project. A sub-map context gets no buttons. Each
 * button runs its action with the project identifier and discards any exception thrown by it.
 */
using ELBELIA.Alta.Plugins;
using ELBELIA.Alta.Storage;
using ELBELIA.Alta.Storage.Map;
using DynamicData;
using DorneBex.Wpf.ViewModels;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using ELBELIA.Plugins.Services;

namespace ELBELIA.Alta.Builtins
{
    public class MapProjectButtonProvider : IMapButtonProvider
    {
        private readonly ILoggerFactory _loggerFactory;
        private readonly IMapProjectActionsProvider _mapProjectActionsProvider;

        public MapProjectButtonProvider(IMapProjectActionsProvider mapProjectActionsProvider, ILoggerFactory loggerFactory)
        {
            _mapProjectActionsProvider = mapProjectActionsProvider ?? throw new System.ArgumentNullException(nameof(mapProjectActionsProvider));
            _loggerFactory = loggerFactory ?? throw new System.ArgumentNullException(nameof(loggerFactory));
        }

        public async System.Threading.Tasks.Task<IReadOnlyList<IconButtonViewModel>> GetButtons(MapProjectContext context)
        {
            // Project actions apply only to the whole project, so a context that names a sub-map
            // returns an empty list.
            if (context.SubMapContext != null)
            {
                return Array.Empty<IconButtonViewModel>();
            }

            var actions = await  _mapProjectActionsProvider.GetActionsForMapProject(context.Identifier);

            return [
                .. actions.Select(a => new IconButtonViewModel(async () =>
                    {
                        try
                        {
                            // Any exception from the action is caught and dropped, so it never
                            // leaves the button's command.
                            await a.Action.Invoke(context.Identifier);
                        }
                        catch { }
                    }, _loggerFactory)
                    {
                        DisplayName = a.DisplayName,
                        CustomContent = a.Icon
                    }
                )];
        }
    }
}
