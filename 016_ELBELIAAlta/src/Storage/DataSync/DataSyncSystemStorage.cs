/*
 * Lists this device's map projects from the project registry and keeps system traits in a SQLite
 * store that is opened on first use. Every trait read and write goes through WithTraits, which
 * lets only one run at a time. GetAllMaps merges registered projects with cached cloud projects
 * that are not registered; GetMap and MigrateTrait build on it and on GetTrait and SaveTrait. Save
 * and delete raise their events after the store call has returned. Dispose closes the store only
 * if it was opened.
 */
using System.IO;
using DorneBex.Core.IO;
using DorneBex.DataSync;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Storage.Map.SQLite;
using ELBELIA.Alta.Storage.System;
using Microsoft.Extensions.Logging;

namespace ELBELIA.Alta.Storage.DataSync;

/// <summary>
/// The system data of this device: the registered map projects and the system traits, which are
/// kept in a SQLite store (system.db) beside the application data.
/// </summary>
public sealed class DataSyncSystemStorage : IDisposable
{
    public const string SystemDataFileName = "system.db";

    private readonly IProjectRegistry _projectRegistry;
    private readonly ILogger<DataSyncSystemStorage> _logger;
    private readonly Lazy<IMapStorage> _traitStore;
    /// <summary>
    /// One slot, so trait operations on the shared store never overlap.
    /// </summary>
    private readonly SemaphoreSlim _traitLock = new(1, 1);

    public DataSyncSystemStorage(IProjectRegistry projectRegistry, IMelbevoPathsProvider melbevoPathsProvider, ILoggerFactory loggerFactory)
    {
        _projectRegistry = projectRegistry ?? throw new ArgumentNullException(nameof(projectRegistry));
        ArgumentNullException.ThrowIfNull(melbevoPathsProvider);
        _logger = (loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory))).CreateLogger<DataSyncSystemStorage>();
        // The application data folder is resolved here, once; the lambda below captures it and
        // creates the folder only when the store is first opened.
        var folder = melbevoPathsProvider.Current.GetSpecialPath(MelbevoPaths.SpecialPath.ApplicationData);
        // The store is opened on first use, so creating this object touches no file.
        _traitStore = new Lazy<IMapStorage>(() => new SQLiteMapFactory().OpenMap(folder.Touch().CombineWithFilePath(SystemDataFileName)));
    }

    public event EventHandler<TraitSavedEventArgs>? TraitSaved;

    public event EventHandler<TraitDeletedEventArgs>? TraitDeleted;

    public async Task<IReadOnlyList<SystemMapInfo>> GetAllMaps()
    {
        var projects = await _projectRegistry.GetProjects().ConfigureAwait(false);
        // Registered projects come first in the result, then cloud-only ones.
        var maps = projects.Select(ToSystemMapInfo).ToList();
        // Cloud projects not on this device are listed too, as not downloaded.
        maps.AddRange(_projectRegistry.CachedCloudProjects
            .Where(c => projects.All(p => p.ProjectId != c.ProjectId))
            .Select(c => new SystemCloudMapInfo(new MapProjectIdentifier(c.Name, c.ProjectId), false, null, c.CreatedAt.DateTime)));
        return maps;
    }

    /// <summary>
    /// Matches on the project id alone, ignoring the name, and gives null when nothing matches;
    /// each call builds the full list anew.
    /// </summary>
    public async Task<SystemMapInfo?> GetMap(MapProjectIdentifier mapProjectIdentifier) =>
        (await GetAllMaps().ConfigureAwait(false)).FirstOrDefault(m => m.MapProjectIdentifier.Id == mapProjectIdentifier.Id);

    public async Task DeleteMap(MapProjectIdentifier mapProjectIdentifier)
    {
        _logger.LogInformation("Removing map project {MapProject}", mapProjectIdentifier);
        await _projectRegistry.RemoveProject(mapProjectIdentifier).ConfigureAwait(false);
    }

    /// <summary>
    /// ToList runs inside the lock, so the store is read before the semaphore is released.
    /// </summary>
    public Task<IReadOnlyList<Trait>> GetAllTraits() => WithTraits<IReadOnlyList<Trait>>(s => s.GetAllTraits().ToList());

    public Task<Trait?> GetTrait(string traitName) => WithTraits<Trait?>(s => s.GetTrait(traitName));

    public async Task SaveTrait(Trait trait)
    {
        // WithTraits always needs a result, so the lambda returns a dummy true.
        await WithTraits(s =>
        {
            s.SaveTrait(trait);
            return true;
        }).ConfigureAwait(false);
        // TraitSaved is awaited only after the lock is released, so its handlers can call trait
        // methods again without waiting on the semaphore.
        await TraitSaved.InvokeAsync(this, new TraitSavedEventArgs(trait)).ConfigureAwait(false);
    }

    public async Task DeleteTrait(string traitName)
    {
        await WithTraits(s =>
        {
            s.DeleteTrait(traitName);
            return true;
        }).ConfigureAwait(false);
        // Unlike TraitSaved, this event is raised synchronously and not awaited.
        TraitDeleted?.Invoke(this, new TraitDeletedEventArgs(traitName));
    }

    /// <summary>
    /// Takes a trait over from the older system store; a trait of the same name already here is kept.
    /// </summary>
    public async Task MigrateTrait(Trait trait)
    {
        if (await GetTrait(trait.Name).ConfigureAwait(false) is null)
        {
            _logger.LogInformation("Migrating system trait {Trait}", trait.Name);
            await SaveTrait(trait).ConfigureAwait(false);
        }
    }

    public void Dispose()
    {
        // Checking IsValueCreated avoids opening the store just to close it.
        if (_traitStore.IsValueCreated)
        {
            _traitStore.Value.Dispose();
        }
    }

    private static SystemMapInfo ToSystemMapInfo(LocalStorageInfo info)
    {
        var identifier = new MapProjectIdentifier(info.Name, info.ProjectId);
        // The creation time is the file's own, or null when the file is absent.
        DateTime? created = File.Exists(info.Filepath) ? File.GetCreationTime(info.Filepath) : null;
        // For a cloud project, the downloaded flag is whether the file exists, and the creation
        // time falls back to the cloud date; for example, a cloud project with no file gives false
        // and its CreatedAt.
        return info is CloudStorageInfo cloud
            ? new SystemCloudMapInfo(identifier, File.Exists(info.Filepath), null, created ?? cloud.CreatedAt.DateTime)
            : new SystemMapInfo(identifier, null, created);
    }

    private async Task<T> WithTraits<T>(Func<IMapStorage, T> action)
    {
        // The first call opens the store here, under the lock; an exception from the action still
        // releases the semaphore in the finally block.
        await _traitLock.WaitAsync().ConfigureAwait(false);
        try
        {
            return action(_traitStore.Value);
        }
        finally
        {
            _traitLock.Release();
        }
    }
}
