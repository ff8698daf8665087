// Stands in for DorneBex.DataSync.DbCopyService (the maker's data sync library): copies a project database and rebuilds its operations queue so that every item is pushed again.
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace DorneBex.DataSync;

public static class DbCopyService
{
    /// <summary>
    /// The operation kind of an insert in the operations queue (delete 0, insert 1, replace 2); state 0 is pending.
    /// </summary>
    private const int InsertOperation = 1;

    public static async Task CopyDBAndRecreateTheOperationsQueue(DatabaseCopyInformation information, int batchSize, ILogger logger, CancellationToken cancellationToken,
        Action<DatabaseCopyProgressInformation> progress)
    {
        logger.LogInformation("Copying {Source} to {Destination} for {User} with template {Template}", information.SourcePath, information.DestinationPath,
            information.ProjectUser.Email, information.TemplateInfo.Name);
        File.Copy(information.SourcePath, information.DestinationPath, overwrite: false);

        await using var connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = information.DestinationPath, Pooling = false }.ToString());
        await connection.OpenAsync(cancellationToken).ConfigureAwait(false);

        await Execute(connection, $"CREATE TABLE IF NOT EXISTS {DataStorageInspector.OperationsTable} (id TEXT PRIMARY KEY, kind INTEGER NOT NULL, state INTEGER NOT NULL, " +
                                        "tableName TEXT NOT NULL, itemId TEXT NOT NULL, item TEXT, sequence INTEGER NOT NULL, version INTEGER NOT NULL)", cancellationToken).ConfigureAwait(false);
        await Execute(connection, $"DELETE FROM {DataStorageInspector.OperationsTable}", cancellationToken).ConfigureAwait(false);

        var tables = await DataStorageInspector.GetDataTables(connection).ConfigureAwait(false);
        var total = 0;
        foreach (var table in tables)
        {
            await using var count = connection.CreateCommand();
            count.CommandText = $"SELECT COUNT(*) FROM \"{table}\"";
            total += (int)(long)(await count.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false))!;
        }

        var completed = 0;
        progress(new DatabaseCopyProgressInformation(completed, total));
        foreach (var table in tables)
        {
            for (long offset = 0; ; offset += batchSize)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var items = await ReadItems(connection, table, batchSize, offset, cancellationToken).ConfigureAwait(false);
                if (items.Count == 0)
                {
                    break;
                }

                await using var transaction = connection.BeginTransaction();
                foreach (var item in items)
                {
                    await using var insert = connection.CreateCommand();
                    insert.Transaction = transaction;
                    insert.CommandText = $"INSERT INTO {DataStorageInspector.OperationsTable} (id, kind, state, tableName, itemId, item, sequence, version) " +
                                         "VALUES ($id, $kind, 0, $table, $itemId, $item, $sequence, 1)";
                    insert.Parameters.AddWithValue("$id", Guid.NewGuid().ToString("N"));
                    insert.Parameters.AddWithValue("$kind", InsertOperation);
                    insert.Parameters.AddWithValue("$table", table);
                    insert.Parameters.AddWithValue("$itemId", item["id"]!.ToString());
                    insert.Parameters.AddWithValue("$item", item.ToString(Newtonsoft.Json.Formatting.None));
                    insert.Parameters.AddWithValue("$sequence", ++completed);
                    await insert.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
                }

                await transaction.CommitAsync(cancellationToken).ConfigureAwait(false);
                progress(new DatabaseCopyProgressInformation(completed, total));
            }
        }

        logger.LogInformation("Rebuilt the operations queue of {Destination} with {Count} operations", information.DestinationPath, completed);
    }

    private static async Task<List<JObject>> ReadItems(SqliteConnection connection, string table, int batchSize, long offset, CancellationToken cancellationToken)
    {
        await using var command = connection.CreateCommand();
        command.CommandText = $"SELECT * FROM \"{table}\" ORDER BY rowid LIMIT $limit OFFSET $offset";
        command.Parameters.AddWithValue("$limit", batchSize);
        command.Parameters.AddWithValue("$offset", offset);
        await using var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
        var items = new List<JObject>();
        while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
        {
            var item = new JObject();
            for (var i = 0; i < reader.FieldCount; i++)
            {
                item[reader.GetName(i)] = reader.IsDBNull(i) ? JValue.CreateNull() : JToken.FromObject(reader.GetValue(i));
            }

            items.Add(item);
        }

        return items;
    }

    private static async Task Execute(SqliteConnection connection, string sql, CancellationToken cancellationToken)
    {
        await using var command = connection.CreateCommand();
        command.CommandText = sql;
        await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
    }
}
