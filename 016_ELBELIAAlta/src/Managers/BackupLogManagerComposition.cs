using ELBELIA.Alta.Logging;
using DorneBex.Core;
using Microsoft.Extensions.DependencyInjection;

namespace ELBELIA.Alta.Managers;

[InjectableComposition]
internal static class BackupLogManagerComposition
{
    public static void Compose(IServiceCollection collection)
    {
        // Transient: the manager swaps its logger when the active map changes, so each resolve
        // hands out the one that is current then.
        collection.AddTransient<IBackupLog>(c => c.GetRequiredService<IBackupLogManager>().Logger);
    }
}
