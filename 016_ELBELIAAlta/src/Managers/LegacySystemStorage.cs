/*
 * Implements ISystemStorage over a SQL Server Compact system database file that is opened lazily
 * on first use. If the file is missing, it is created first, and the database is then opened with
 * fixed buffer and size limits. Trait and current-map events from the database are re-raised
 * through a WeakEventManager, so subscribers to this wrapper are held only weakly. Every operation
 * except GetModifiedTime goes through AccessStorage, which forces the lazy open. The synchronous
 * database calls are wrapped as completed tasks.
 */
using AsyncAwaitBestPractices;
using DorneBex.Core.IO;
using JS.Common.Data.SqlCe;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Storage;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Storage.System;
using ELBELIA.Alta.Storage.System.SqlCe;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ELBELIA.Alta.Managers;

public sealed class LegacySystemStorage : ISystemStorage
{
    public const string DefaultSystemDataFileName = "system.sdf";

    /// <summary>
    /// Lazy's default thread-safe mode runs the factory once. If it throws, the same exception is
    /// rethrown on every later access.
    /// </summary>
    private readonly Lazy<SqlCeSystemDatabase> _lazyStorage;
    private readonly WeakEventManager _weakEventManager = new();

    public LegacySystemStorage(FilePath filePath)
    {
        Path = filePath;

        _lazyStorage = new Lazy<SqlCeSystemDatabase>(() =>
        {
            if (!filePath.Exists)
            {
                filePath.Parent.Touch();

                var sqlCeSystemFactory = new SqlCeSystemFactory();
                // The factory's result is disposed at once because it serves only to create the
                // file. The database is opened separately below.
                using var _ = sqlCeSystemFactory.CreateSystemData(filePath);
            }

            var systemData = new SqlCeSystemDatabase(filePath) { ConnectionParameters = new SqlCeConnectionParameters() { MaxBufferSize = 2048, MaxDatabaseSize = 4000 } };

            // All three handlers are attached before Open, so the database's events are forwarded
            // from the moment it is usable.
            systemData.CurrentMapChanged += WhenCurrentMapChanged;

            systemData.TraitSaved += WhenTraitSaved;
            systemData.TraitDeleted += WhenTraitDeleted;

            systemData.Open();

            return systemData;
        });
    }

    public FilePath Path { get; }

    public bool Exists => Path.Exists;

    public void Dispose()
    {
        // The IsValueCreated check keeps Dispose from opening, or even creating, the database file
        // just to close it.
        if (_lazyStorage.IsValueCreated)
            _lazyStorage.Value?.Dispose();
    }

    public event EventHandler<AsyncEventArgs> CurrentMapChanged
    {
        add => _weakEventManager.AddEventHandler(value);
        remove => _weakEventManager.RemoveEventHandler(value);
    }

    public Task DeleteMap(MapProjectIdentifier mapProjectIdentifier)
    {
        return AccessStorage(s => Run(() => s.DeleteMap(mapProjectIdentifier.Name)));
    }

    public Task DeleteTrait(string traitName)
    {
        return AccessStorage(s => Run(() => s.DeleteTrait(traitName)));
    }

    public Task<ActiveMapInfo> GetActiveMapInfo()
    {
        return AccessStorage(s => Task.FromResult(s.GetActiveMapInfo()));
    }

    public async IAsyncEnumerable<SystemMapInfo> GetAllMaps()
    {
        // All maps are fetched in one call and then yielded one by one, so the enumeration does
        // not stream from the database.
        foreach (var map in await AccessStorage(s => Task.FromResult(s.GetAllMaps())))
        {
            yield return map;
        }
    }

    public Task SaveMap(SystemMapInfo mapInfo)
    {
        return AccessStorage(s => Run(() => s.SaveMap(mapInfo)));
    }

    public Task<IReadOnlyList<Trait>> GetAllTraits()
    {
        return AccessStorage(s => Task.FromResult<IReadOnlyList<Trait>>(s.GetAllTraits()));
    }

    public Task<SystemMapInfo> GetMap(MapProjectIdentifier mapProjectIdentifier)
    {
        return AccessStorage(s => Task.FromResult(s.GetMap(mapProjectIdentifier.Name)));
    }

    public Task<Trait> GetTrait(string traitName)
    {
        return AccessStorage(s => Task.FromResult(s.GetTrait(traitName)));
    }

    public Task SaveTrait(Trait trait)
    {
        return AccessStorage(s => Run(() => s.SaveTrait(trait)));
    }

    public Task SetCurrentMap(MapProjectIdentifier mapProjectIdentifier, SubMapIdentifier subMapName)
    {
        // Either identifier may be null, in which case it is passed on as a null name.
        return AccessStorage(s => Run(() => s.SetCurrentMap(mapProjectIdentifier?.Name, subMapName?.Value)));
    }

    public event EventHandler<TraitSavedEventArgs> TraitSaved
    {
        add => _weakEventManager.AddEventHandler(value);
        remove => _weakEventManager.RemoveEventHandler(value);
    }

    public event EventHandler<TraitDeletedEventArgs> TraitDeleted
    {
        add => _weakEventManager.AddEventHandler(value);
        remove => _weakEventManager.RemoveEventHandler(value);
    }
    
    public DateTime? GetModifiedTime(MapProjectIdentifier mapProjectIdentifier)
    {
        // Reads the storage directly and synchronously. Returns null when the map is unknown, its
        // path is empty, or its file is missing; otherwise returns the file's last write time in
        // local time.
        var path = _lazyStorage.Value.GetMap(mapProjectIdentifier.Name)?.Path;
        return string.IsNullOrEmpty(path) || !global::System.IO.File.Exists(path) ? null : global::System.IO.File.GetLastWriteTime(path);
    }

    private async Task<T> AccessStorage<T>(Func<SqlCeSystemDatabase, Task<T>> action)
    {
        var result = await action(_lazyStorage.Value);
        return result;
    }

    private async Task AccessStorage(Func<SqlCeSystemDatabase, Task> action)
    {
        if (_lazyStorage.IsValueCreated)
        {
            await action(_lazyStorage.Value);
            return;
        }

        await action(_lazyStorage.Value);
    }

    // The older store works at once; its work is handed back as a finished task.
    private static Task Run(Action action)
    {
        action();
        return Task.CompletedTask;
    }

    private void WhenTraitSaved(object sender, TraitSavedEventArgs e)
    {
        // Each forwarder re-raises the event with this wrapper as the sender, so subscribers never
        // see the inner database.
        _weakEventManager.RaiseEvent(this, e, nameof(TraitSaved));
    }

    private void WhenTraitDeleted(object sender, TraitDeletedEventArgs e)
    {
        _weakEventManager.RaiseEvent(this, e, nameof(TraitDeleted));
    }

    private void WhenCurrentMapChanged(object sender, EventArgs e)
    {
        _weakEventManager.RaiseEvent(this, e, nameof(CurrentMapChanged));
    }
}
