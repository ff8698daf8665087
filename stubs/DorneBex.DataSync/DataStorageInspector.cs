// Stands in for DorneBex.DataSync.DataStorageInspector (the maker's data sync library): tells what kind of project database a file is.
using Microsoft.Data.Sqlite;
using DorneBex.DataSync.Template;

namespace DorneBex.DataSync;

public static class DataStorageInspector
{
    /// <summary>
    /// The table of a sync database that keeps its changes for the service.
    /// </summary>
    public const string OperationsTable = "__operations";

    public record ProjectDatabaseInfo(StorageType DatabaseType, bool? OperationsTableIsComplete, TemplateInfo? TemplateInfo, OldDatabaseInfo? OldDatabaseInfo);

    /// <summary>
    /// What a database of an older format tells of its project.
    /// </summary>
    public record OldDatabaseInfo(string? Color, int? Icon);

    /// <summary>
    /// A database with an operations table is a sync database; its queue is complete when every item of its data tables has an operation in it.
    /// No template is read from the file.
    /// </summary>
    public static async Task<ProjectDatabaseInfo> GetProjectDatabaseInfo(FileInfo file)
    {
        if (!file.Exists)
        {
            throw new FileNotFoundException("The project database does not exist", file.FullName);
        }

        await using var connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = file.FullName, Mode = SqliteOpenMode.ReadOnly }.ToString());
        await connection.OpenAsync().ConfigureAwait(false);

        var tables = await GetDataTables(connection).ConfigureAwait(false);
        if (!await TableExists(connection, OperationsTable).ConfigureAwait(false))
        {
            return new ProjectDatabaseInfo(tables.Count > 0 ? StorageType.Sqlite : StorageType.Unknown, null, null, null);
        }

        foreach (var table in tables)
        {
            await using var command = connection.CreateCommand();
            command.CommandText = $"SELECT COUNT(*) FROM \"{table}\" WHERE id NOT IN (SELECT itemId FROM {OperationsTable} WHERE tableName = $table)";
            command.Parameters.AddWithValue("$table", table);
            if ((long)(await command.ExecuteScalarAsync().ConfigureAwait(false))! > 0)
            {
                return new ProjectDatabaseInfo(StorageType.OperationsQueue, false, null, null);
            }
        }

        return new ProjectDatabaseInfo(StorageType.OperationsQueue, true, null, null);
    }

    /// <summary>
    /// The tables that hold items: those with an id column, other than SQLite's and the sync's own (named "__...").
    /// </summary>
    internal static async Task<IReadOnlyList<string>> GetDataTables(SqliteConnection connection)
    {
        var tables = new List<string>();
        await using (var command = connection.CreateCommand())
        {
            command.CommandText = "SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%' AND name NOT LIKE '\\_\\_%' ESCAPE '\\'";
            await using var reader = await command.ExecuteReaderAsync().ConfigureAwait(false);
            while (await reader.ReadAsync().ConfigureAwait(false))
            {
                tables.Add(reader.GetString(0));
            }
        }

        var dataTables = new List<string>();
        foreach (var table in tables)
        {
            await using var command = connection.CreateCommand();
            command.CommandText = "SELECT COUNT(*) FROM pragma_table_info($table) WHERE name = 'id'";
            command.Parameters.AddWithValue("$table", table);
            if ((long)(await command.ExecuteScalarAsync().ConfigureAwait(false))! > 0)
            {
                dataTables.Add(table);
            }
        }

        return dataTables;
    }

    internal static async Task<bool> TableExists(SqliteConnection connection, string table)
    {
        await using var command = connection.CreateCommand();
        command.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = $table";
        command.Parameters.AddWithValue("$table", table);
        return (long)(await command.ExecuteScalarAsync().ConfigureAwait(false))! > 0;
    }
}
