/*
 * Combines map and trait storage from a data-sync store with loose legacy ".hmf" map files under
 * the current and previous versions' common documents maps folders, plus a previous-version legacy
 * store used for migration. Trait operations and trait events are forwarded to the data-sync
 * store. Map lookups and deletions first check whether the identifier names a legacy file, and act
 * on it only when it exists under one of the two loose folders. The active map is kept in
 * settings, and each change raises CurrentMapChanged. Migrate moves the previous version's active
 * map and traits across, then removes them from the old store.
 */
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Storage;
using ELBELIA.Alta.Storage.DataSync;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Storage.System;
using DorneBex.Core;
using DorneBex.Core.IO;
using DorneBex.DataSync;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace ELBELIA.Alta.Managers;

[Injectable<ISystemStorage>(InjectAs.ForwardSingleton)]
[Injectable(InjectAs.Singleton)]
public sealed class HybridSystemStorage : ISystemStorage, IDisposable
{
	/// <summary>
	/// Holds CurrentMapChanged subscribers weakly, so subscribing does not keep them alive for the
	/// lifetime of this singleton.
	/// </summary>
	private readonly AsyncAwaitBestPractices.WeakEventManager _eventManager = new();
	private readonly ISettings _settings;
	private readonly DirectoryPath _looseMapsPath;
	private readonly DirectoryPath _loosePreviousMapsPath;

	public HybridSystemStorage(IProjectRegistry projectRegistry, IAuthorizationTokenProvider authorizationTokenProvider, ISettings settings, IMelbevoPathsProvider melbevoPathsProvider, ILoggerFactory loggerFactory)
	{
		_settings = settings ?? throw new ArgumentNullException(nameof(settings));
		ArgumentNullException.ThrowIfNull(projectRegistry);
		ArgumentNullException.ThrowIfNull(authorizationTokenProvider);
		ArgumentNullException.ThrowIfNull(melbevoPathsProvider);
		ArgumentNullException.ThrowIfNull(loggerFactory);

		_looseMapsPath = melbevoPathsProvider.Current.GetSpecialPath(MelbevoPaths.SpecialPath.CommonDocumentsMelbevoMaps);
		_loosePreviousMapsPath = melbevoPathsProvider.PreviousVersion.GetSpecialPath(MelbevoPaths.SpecialPath.CommonDocumentsMelbevoMaps);

		// The previous version's legacy store is the "system.sdf" file in that version's migration
		// app-data folder; Migrate reads from it and Dispose releases it.
		PreviousLegacySystemStorage = new(melbevoPathsProvider.PreviousVersion.GetSpecialPath(MelbevoPaths.SpecialPath.AppDataMelbevoMigrationV4).CombineWithFilePath("system.sdf"));
		DataSyncSystemStorage = new(projectRegistry, melbevoPathsProvider, loggerFactory);
	}

	public DataSyncSystemStorage DataSyncSystemStorage { get; }

	public LegacySystemStorage PreviousLegacySystemStorage { get; }

	/// <inheritdoc/>
	public void Dispose()
	{
		// Both stores were created by the constructor, so this instance owns them and disposes
		// them.
		PreviousLegacySystemStorage.Dispose();
		DataSyncSystemStorage.Dispose();
	}

	/// <inheritdoc/>
	public async Task DeleteMap(MapProjectIdentifier mapProjectIdentifier)
	{
		// A legacy file is deleted from disk only if it exists under either loose folder; a legacy
		// file elsewhere is left alone. The data-sync deletion runs in every case, legacy or not.
		if (mapProjectIdentifier.TryGetLegacyFilePath(out FilePath? path))
		{
			if (path?.Exists == true && (path.HasParent(_looseMapsPath) || path.HasParent(_loosePreviousMapsPath)))
			{
				path.Delete();
			}
		}

		await DataSyncSystemStorage.DeleteMap(mapProjectIdentifier);
	}

	/// <inheritdoc/>
	public event EventHandler<AsyncEventArgs>? CurrentMapChanged
	{
		add => _eventManager.AddEventHandler(value, nameof(CurrentMapChanged));
		remove => _eventManager.RemoveEventHandler(value, nameof(CurrentMapChanged));
	}

	/// <inheritdoc/>
	public Task DeleteTrait(string traitName) => DataSyncSystemStorage.DeleteTrait(traitName);

	/// <inheritdoc/>
	public async Task<ActiveMapInfo?> GetActiveMapInfo()
	{
		ActiveMapSetting? setting = _settings.ActiveMap;

		// A missing, empty or whitespace name means there is no usable active map. A non-null
		// setting in that state is cleared, which saves settings and raises CurrentMapChanged, so
		// later calls return null without clearing again.
		if (string.IsNullOrWhiteSpace(setting?.MapProjectIdentifier?.Name))
		{
			if (_settings.ActiveMap is not null)
			{
				await SetCurrentMap(null, null);
			}

			return null;
		}

		// If the named map can no longer be found, the stale setting is cleared before null is
		// returned.
		if (await GetMap(setting.MapProjectIdentifier) is not SystemMapInfo map)
		{
			await SetCurrentMap(null, null);
			return null;
		}

		// A blank stored sub-map name becomes SubMapIdentifier.None; otherwise the stored string
		// is used.
		return string.IsNullOrWhiteSpace(setting.SubMapIdentifier) ? new ActiveMapInfo(setting.MapProjectIdentifier, SubMapIdentifier.None) : new ActiveMapInfo(setting.MapProjectIdentifier, setting.SubMapIdentifier);
	}

	/// <summary>
	/// Returns null instead of throwing when access or IO errors stop the creation time from being
	/// read; other exceptions still propagate.
	/// </summary>
	private static MapCreationDate? GetFileCreationDate(string path)
	{
		try
		{
			return new FileInfo(path).CreationTime;
		}
		catch (Exception ex) when (ex is UnauthorizedAccessException or IOException)
		{
			return null;
		}
	}

	/// <summary>
	/// Searches the previous version's folder and all its subfolders for .hmf files, and builds
	/// each entry from the file path with its creation date.
	/// </summary>
	private IEnumerable<SystemMapInfo> GetLoosePreviousVersionLegacyMaps()
		=> _loosePreviousMapsPath.GetFiles("*.hmf", SearchOption.AllDirectories)
			.Select(f => new SystemMapInfo(MapProjectIdentifier.ForLegacyFile(new FilePath(f)), null, GetFileCreationDate(f)));

	private IEnumerable<SystemMapInfo> GetLooseLegacyMaps()
		=> _looseMapsPath.GetFiles("*.hmf", SearchOption.AllDirectories)
			.Select(f => new SystemMapInfo(MapProjectIdentifier.ForLegacyFile(new FilePath(f)), null, GetFileCreationDate(f)));

	/// <inheritdoc/>
	public async IAsyncEnumerable<SystemMapInfo> GetAllMaps()
	{
		// All three sources start together on the thread pool, but results are yielded in a fixed
		// order: previous-version loose files, then current loose files, then data-sync maps.
		ConfiguredTaskAwaitable<IReadOnlyList<SystemMapInfo>> datasyncTask = Task.Run(DataSyncSystemStorage.GetAllMaps).ConfigureAwait(false);
		ConfiguredTaskAwaitable<IEnumerable<SystemMapInfo>> looseLegacyTask = Task.Run(GetLooseLegacyMaps).ConfigureAwait(false);
		ConfiguredTaskAwaitable<IEnumerable<SystemMapInfo>> loosePreviousLegacyTask = Task.Run(GetLoosePreviousVersionLegacyMaps).ConfigureAwait(false);

		foreach (SystemMapInfo map in await loosePreviousLegacyTask)
		{
			yield return map;
		}

		foreach (SystemMapInfo map in await looseLegacyTask)
		{
			yield return map;
		}

		foreach (SystemMapInfo map in await datasyncTask)
		{
			yield return map;
		}
	}

	/// <inheritdoc/>
	public async Task<SystemMapInfo?> GetMap(MapProjectIdentifier mapProjectIdentifier)
	{
		// Legacy identifiers never reach the data-sync store. If the file is missing or lies
		// outside both loose folders, the result is null.
		if (mapProjectIdentifier.TryGetLegacyFilePath(out FilePath? path))
		{
			if (path?.Exists == true && (path.HasParent(_looseMapsPath) || path.HasParent(_loosePreviousMapsPath)))
			{
				return new SystemMapInfo(mapProjectIdentifier, null, GetFileCreationDate(path));
			}

			return null;
		}

		return await DataSyncSystemStorage.GetMap(mapProjectIdentifier);
	}

	/// <summary>
	/// Invokes every current CurrentMapChanged handler asynchronously and exposes the resulting
	/// Task as a ValueTask.
	/// </summary>
	private ValueTask RaiseCurrentMapChanged() => new(_eventManager.InvokeAsync(this, nameof(CurrentMapChanged), new AsyncEventArgs()));

	/// <inheritdoc/>
	public Task<IReadOnlyList<Trait>> GetAllTraits() => DataSyncSystemStorage.GetAllTraits();

	/// <inheritdoc/>
	public Task<Trait?> GetTrait(string traitName) => DataSyncSystemStorage.GetTrait(traitName);

	/// <inheritdoc/>
	public Task SaveTrait(Trait trait) => DataSyncSystemStorage.SaveTrait(trait);

	/// <inheritdoc/>
	public async Task SetCurrentMap(MapProjectIdentifier? mapProjectIdentifier, SubMapIdentifier? subMapName)
	{
		// A null map clears the setting whatever subMapName holds. The setting is assigned and
		// saved before handlers are invoked.
		_settings.ActiveMap = mapProjectIdentifier == null ? null : new ActiveMapSetting(mapProjectIdentifier, subMapName);
		_settings.Save();
		await RaiseCurrentMapChanged();
	}

	/// <inheritdoc />
	public event EventHandler<TraitSavedEventArgs>? TraitSaved
	{
		// Handlers are attached directly to the data-sync store's event, so only trait saves made
		// there reach them.
		add => DataSyncSystemStorage.TraitSaved += value;
		remove => DataSyncSystemStorage.TraitSaved -= value;
	}

	/// <inheritdoc />
	public event EventHandler<TraitDeletedEventArgs>? TraitDeleted
	{
		add => DataSyncSystemStorage.TraitDeleted += value;
		remove => DataSyncSystemStorage.TraitDeleted -= value;
	}

	public async Task Migrate()
	{
		// Migration does nothing when the previous version's legacy store is absent.
		if (!PreviousLegacySystemStorage.Exists)
		{
			return;
		}

		// The active map is copied first and then cleared in the old store, so a later run does
		// not copy it again.
		if (await PreviousLegacySystemStorage.GetActiveMapInfo() is ActiveMapInfo activeMapInfo)
		{
			await SetCurrentMap(activeMapInfo.MapIdentifier, activeMapInfo.SubMapIdentifier);
			await PreviousLegacySystemStorage.SetCurrentMap(null, null);
		}

		foreach (Trait trait in await PreviousLegacySystemStorage.GetAllTraits())
		{
			// Each trait is migrated before it is deleted from the old store. If a migration
			// throws, that trait and any later ones stay in the old store for the next run.
			await DataSyncSystemStorage.MigrateTrait(trait);

			await PreviousLegacySystemStorage.DeleteTrait(trait.Name);
		}
	}
}
