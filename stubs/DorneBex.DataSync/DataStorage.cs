// Stands in for DorneBex.DataSync.DataStorage (the maker's data sync library): an open project database of the sync engine.
using DorneBex.DataSync.Model;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;

namespace DorneBex.DataSync;

public sealed class DataStorage : IDisposable
{
    private readonly ILogger _logger;
    private SqliteConnection? _connection;

    public DataStorage(ILogger logger)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public LocalStorageInfo StorageInfo { get; private set; }

    public IProjectUser ProjectUser { get; private set; }

    /// <summary>
    /// Opens the database the info points at; it must be a sync database (one with an operations queue).
    /// </summary>
    public async Task Open(LocalStorageInfo info, IProjectUser user)
    {
        if (!File.Exists(info.Filepath))
        {
            throw new FileNotFoundException("The project database does not exist", info.Filepath);
        }

        var connection = new SqliteConnection(new SqliteConnectionStringBuilder
        {
            DataSource = info.Filepath,
            Mode = info.Mode == StorageMode.ReadOnly ? SqliteOpenMode.ReadOnly : SqliteOpenMode.ReadWrite,
            Pooling = false,
        }.ToString());
        await connection.OpenAsync().ConfigureAwait(false);
        if (!await DataStorageInspector.TableExists(connection, DataStorageInspector.OperationsTable).ConfigureAwait(false))
        {
            await connection.DisposeAsync().ConfigureAwait(false);
            throw new InvalidOperationException($"{info.Filepath} is not a sync project database");
        }

        _logger.LogDebug("Opened project {ProjectId} at {Path} as {User}", info.ProjectId, info.Filepath, user.Id);
        _connection = connection;
        StorageInfo = info;
        ProjectUser = user;
    }

    public void Dispose()
    {
        _connection?.Dispose();
        _connection = null;
    }
}
