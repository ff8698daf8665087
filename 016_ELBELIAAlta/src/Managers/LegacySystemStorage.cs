using AsyncAwaitBestPractices;
using DorneBex.Core.IO;
using DorneBex.Data.Extensions;
using DorneBex.Data.SqlCe;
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
    /// The database is opened on first use, not at construction, so creating this object touches no
    /// file.
    /// </summary>
    private readonly Lazy<SqlCeSystemDatabase> _lazyStorage;
    /// <summary>
    /// Outside subscribers are held weakly, so they need not unsubscribe to be collected.
    /// </summary>
    private readonly WeakEventManager _weakEventManager = new();

    public LegacySystemStorage(FilePath filePath)
    {
        Path = filePath;

        _lazyStorage = new Lazy<SqlCeSystemDatabase>(() =>
        {
            // A missing file is created with its parent folder before opening, so first access on
            // a new install builds an empty system database.
            if (!filePath.Exists)
            {
                filePath.Parent.Touch();

                var sqlCeSystemFactory = new SqlCeSystemFactory();
                using var _ = sqlCeSystemFactory.CreateSystemData(filePath);
            }

            // The buffer and database size limits apply to every connection this instance opens.
            var systemData = new SqlCeSystemDatabase(filePath) { ConnectionParameters = new SqlCeConnectionParameters() { MaxBufferSize = 2048, MaxDatabaseSize = 4000 } };

            // Handlers are attached before Open so no event raised while opening is missed.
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
        // Checking IsValueCreated keeps Dispose from creating and opening the database just to
        // close it.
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
        return AccessStorage(s => s.DeleteMap(mapProjectIdentifier));
    }

    public Task DeleteTrait(string traitName)
    {
        return AccessStorage(s => s.DeleteTrait(traitName));
    }

    public Task<ActiveMapInfo> GetActiveMapInfo()
    {
        return AccessStorage(s => s.GetActiveMapInfo());
    }

    public Task<IReadOnlyList<SystemMapInfo>> GetAllMaps()
    {
        return AccessStorage(s => s.GetAllMaps());
    }

    public Task SaveMap(SystemMapInfo mapInfo)
    {
        return AccessStorage(s => s.SaveMap(mapInfo));
    }

    public Task<IReadOnlyList<Trait>> GetAllTraits()
    {
        return AccessStorage(s => s.GetAllTraits());
    }

    public Task<SystemMapInfo> GetMap(MapProjectIdentifier mapProjectIdentifier)
    {
        return AccessStorage(s => s.GetMap(mapProjectIdentifier));
    }

    public Task<Trait> GetTrait(string traitName)
    {
        return AccessStorage(s => s.GetTrait(traitName));
    }

    public Task SaveTrait(Trait trait)
    {
        return AccessStorage(s => s.SaveTrait(trait));
    }

    public Task SetCurrentMap(MapProjectIdentifier mapProjectIdentifier, SubMapIdentifier subMapName)
    {
        return AccessStorage(s => s.SetCurrentMap(mapProjectIdentifier, subMapName));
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
    
    /// <summary>
    /// Unlike the other calls this is synchronous and will create the database on first use.
    /// </summary>
    public DateTime? GetModifiedTime(MapProjectIdentifier mapProjectIdentifier)
    {
        return _lazyStorage.Value.GetModifiedTime(mapProjectIdentifier);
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

    private void WhenTraitSaved(object sender, TraitSavedEventArgs e)
    {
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
