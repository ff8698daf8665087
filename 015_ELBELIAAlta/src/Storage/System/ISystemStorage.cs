/*
 * Declares the device-wide store of map projects and system traits. It lists, fetches and deletes
 * known maps, reports and switches the active map and sub-map, and saves and deletes trait
 * definitions. It raises events when the current map changes and when a trait is saved or deleted.
 * Its operations return tasks or an async stream, and the store is disposable.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Storage.Map;

namespace ELBELIA.Alta.Storage.System
{
    /// <summary>
    /// The system store: known map projects, the active map and the system traits.
    /// </summary>
    public interface ISystemStorage : IDisposable
    {
        event EventHandler<AsyncEventArgs> CurrentMapChanged;

        event EventHandler<TraitSavedEventArgs> TraitSaved;

        event EventHandler<TraitDeletedEventArgs> TraitDeleted;

        Task DeleteMap(MapProjectIdentifier mapProjectIdentifier);

        Task DeleteTrait(string traitName);

        Task<ActiveMapInfo> GetActiveMapInfo();

        IAsyncEnumerable<SystemMapInfo> GetAllMaps();

        Task<IReadOnlyList<Trait>> GetAllTraits();

        Task<SystemMapInfo> GetMap(MapProjectIdentifier mapProjectIdentifier);

        Task<Trait> GetTrait(string traitName);

        Task SaveTrait(Trait trait);

        /// <summary>
        /// Takes both the project and a sub-map; SubMapIdentifier.None selects the whole map.
        /// </summary>
        Task SetCurrentMap(MapProjectIdentifier mapProjectIdentifier, SubMapIdentifier subMapName);
    }
}
