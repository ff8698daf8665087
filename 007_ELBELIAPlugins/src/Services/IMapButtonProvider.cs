/*
 * Supplies icon buttons for a map project context, asynchronously.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DorneBex.Wpf.ViewModels;
using ELBELIA.Alta.Storage.Map;

namespace ELBELIA.Plugins.Services
{
    public interface IMapButtonProvider
    {
        Task<IReadOnlyList<IconButtonViewModel>> GetButtons(MapProjectContext context);
    }
}
