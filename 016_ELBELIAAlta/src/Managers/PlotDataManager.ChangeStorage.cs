/*
 * Runs a caller's edit against the map storage for the plot data file inside a Polly retry
 * pipeline, then reads the map's accumulated errors. If any errors come back, it shows an error
 * toast. It then raises the persistence-changed notification in the background, whether or not
 * errors occurred.
 */
using Polly;
using AsyncAwaitBestPractices;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Storage.Map;
using DorneBex.Mvvm.Notification;

namespace ELBELIA.Alta.Managers;

public sealed partial class PlotDataManager
    : IDisposable, IPlotDataStorage, IPlotDataPersistenceNotifier
{
    #region IPlotDataStorage Members

    /// <inheritdoc/>
    public async Task ChangeStorage(Func<IMapStorage, Task<IReadOnlyList<MapSaveError>>> storageAction)
    {
        IReadOnlyList<MapSaveError>? errors = default;

        var pipeline = DataSaveRetryPipelineBuilder.Build();
        // The action and map access go in as the pipeline state tuple, so any retry the pipeline
        // performs reruns the whole map action.
        errors = await pipeline.ExecuteAsync(async (arg, cancel) =>
        {
            var (storageAction, mapAccess) = arg;
            return await mapAccess.MapAction(MelbevoFile.DataFileName, async (map, cancel) =>
            {
                await storageAction(map);
                // Errors are read from the map after the action finishes; the list the storage
                // action itself returns is discarded.
                return map.Errors;
            }, cancel);
        }, ((Func<IMapStorage, Task>)storageAction, _mapProjectManager.MapAccess), CancellationToken.None).ConfigureAwait(false);

        if (errors is not null && errors.Count > 0)
        {
            await ToastNotification.ShowError(Resource.ErrorSavingData).ConfigureAwait(false);
        }

        // Don't wait and catch the exceptions
        Task.Run(RaisePersistenceChanged
            ).SafeFireAndForget();
    }

    #endregion
}
