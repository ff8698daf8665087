// Stands in for Microsoft.Datasync.Client.Offline.TableOperationError (Microsoft.Datasync.Client): a pushed operation the service refused, with the choices to resolve it.
using System.Net;
using Newtonsoft.Json.Linq;

namespace Microsoft.Datasync.Client.Offline;

public class TableOperationError
{
    private readonly Func<JObject?, Task> _cancelOperation;

    /// <param name="cancelOperation">Removes the operation from the queue and stores the given item locally (null: removes the local item).</param>
    public TableOperationError(string tableName, HttpStatusCode? status, JObject? item, JObject? result, string? rawResult, Func<JObject?, Task> cancelOperation)
    {
        TableName = tableName;
        Status = status;
        Item = item;
        Result = result;
        RawResult = rawResult;
        _cancelOperation = cancelOperation ?? throw new ArgumentNullException(nameof(cancelOperation));
    }

    public string TableName { get; }

    public HttpStatusCode? Status { get; }

    public JObject? Item { get; }

    public JObject? Result { get; }

    public string? RawResult { get; }

    public Task CancelAndUpdateItemAsync(JObject item) => _cancelOperation(item ?? throw new ArgumentNullException(nameof(item)));

    public Task CancelAndDiscardItemAsync() => _cancelOperation(null);
}
