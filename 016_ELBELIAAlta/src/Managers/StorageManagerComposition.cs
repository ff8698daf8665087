/*
 * Registers transient services that reach through IMapProjectManager.MapAccess to the active map's
 * access object, storage, plot display converter and project context. It also registers the SQLite
 * and synchronizable map storage factories as transients.
 */
using ELBELIA.Alta.Managers;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Storage;
using ELBELIA.Alta.Storage.DataSync;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Storage.Map.SQLite;
using DorneBex.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace ELBELIA.Alta.Managers;

[InjectableComposition]
internal static class StorageManagerComposition
{
    public static void Compose(IServiceCollection collection)
    {
        // MapAccess is read at resolution time. A consumer keeps whatever instance was current
        // when it was built, not ones created after the active map changes.
        collection.AddTransient<IMapStorageAccess>(c => c.GetRequiredService<IMapProjectManager>().MapAccess);
        
        collection.AddTransient<IGeoMapStorage>(c => c.GetRequiredService<IMapProjectManager>().MapAccess.Storage);
        
        collection.AddTransient<PhysicalToDisplayConverter>(c => c.GetRequiredService<IMapProjectManager>().MapAccess.PlotDisplayConverter);
        
        collection.AddTransient<MapProjectContext>(c => c.GetRequiredService<IMapProjectManager>().MapAccess.MapContext);

        collection.AddTransient<SQLiteMapFactory>();

        collection.AddTransient<SynchronizableMapStorageFactory>();
    }
}
