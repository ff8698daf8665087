// Stands in for DorneBex.DataSync.CloudSync.SyncError (the maker's data sync library): one item the sync service refused.
using Microsoft.Datasync.Client.Offline;

namespace DorneBex.DataSync.CloudSync;

public class SyncError(string itemId, string? message, TableOperationError error)
{
    public string ItemId { get; } = itemId;

    public string? Message { get; } = message;

    public TableOperationError Error { get; } = error;

    /// <summary>
    /// Drops the refused local change; an operation already gone from the queue counts as dropped.
    /// </summary>
    public async Task SafeCancelAndDiscardItemAsync()
    {
        try
        {
            await Error.CancelAndDiscardItemAsync().ConfigureAwait(false);
        }
        catch (KeyNotFoundException)
        {
        }
    }
}
