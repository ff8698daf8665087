using System;
using System.Collections.ObjectModel;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Storage.Map;

namespace ELBELIA.Alta.Storage.System
{
    /// <summary>
    /// The system store: known maps and sub-maps, the active map and the system traits.
    /// </summary>
    public interface ISystemStorage : IDisposable
    {
        event EventHandler CurrentMapChanged;

        event EventHandler<TraitSavedEventArgs> TraitSaved;

        void Close();

        void DeleteMap(string mapName);

        void DeleteSubMap(string mapName, string subMapName);

        void DeleteTrait(string traitName);

        ActiveMapInfo GetActiveMapInfo();

        Collection<SystemMapInfo> GetAllMaps();

        Collection<Trait> GetAllTraits();

        SystemMapInfo GetMap(string mapName);

        SystemSubMapInfo GetSubMap(string mapName, string subMapName);

        Collection<SystemSubMapInfo> GetSubMaps(string mapName);

        Trait GetTrait(string traitName);

        void SaveMap(SystemMapInfo map);

        void SaveSubMap(SystemSubMapInfo subMap);

        void SaveTrait(Trait trait);

        void SetCurrentMap(string mapName, string subMapName);
    }
}
