/*
 * Provides an in-memory ISystemStorage seeded with sample data, building twenty maps and seven
 * traits in the constructor and holding them in two collections. GetAllMaps and GetAllTraits
 * return those same collections, and SaveMap and SaveTrait append to them, so saved items show up
 * in later reads. Sub-maps are not stored, and GetSubMaps builds one on each request.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using ELBELIA.Alta.Map;

namespace ELBELIA.Alta.Storage.System
{
    /// <summary>
    /// Marks the string literals in this class as text that localization tools should not
    /// translate.
    /// </summary>
    [Localizable(false)]
    public class TestSystemStorage :ISystemStorage, IDisposable
    {
        Collection<SystemMapInfo> _maps = new Collection<SystemMapInfo>();

        /// <summary>
        /// This public field is the same collection that GetAllTraits returns and GetTrait
        /// searches, so changes made through it are seen by both.
        /// </summary>
        public Collection<Trait> Traits = new Collection<Trait>();

        public TestSystemStorage()
        {
            for (int i = 0; i < 20; i++)
            {
                _maps.Add(new SystemMapInfo("Map" + i, "Map " + i + ".sdf"));
                // Each map is dated i days back, so Map0 is dated now and Map19 nineteen days ago;
                // i = 3 gives name Map3, file Map 3.sdf and description MapDescription 3.
                _maps[_maps.Count - 1].CreationDate = DateTime.Now.AddDays(-i);
                _maps[_maps.Count - 1].Description = "MapDescription " + i.ToString(CultureInfo.InvariantCulture);
            }

            var trait = new Trait("Weight", DataType.Float) {Length = 5, Description = "Weight for sample."};
            Traits.Add(trait);

            trait = new Trait("Moisture", DataType.Float) { Length = 5, Description = "Moisture curve for sample." };
            Traits.Add(trait);

            trait = new Trait("TestWeight", DataType.Float) { Length = 5, Description = "Test weight for sample." };
            Traits.Add(trait);
            trait = new Trait("Trait A", DataType.String) { Length = 3, Description = "This is a Trait" };
            Traits.Add(trait);
            // Traits B, C and D get no Description, unlike the first four.
            trait = new Trait("Trait B", DataType.Float);
            Traits.Add(trait);
            trait = new Trait("Trait C", DataType.String) { Length = 2 };
            Traits.Add(trait);
            trait = new Trait("Trait D", DataType.String) { Length = 3 };
            Traits.Add(trait);
        }

        #region ISystemStorage Members
        public void SaveMap(SystemMapInfo map)
        {
            _maps.Add(map);
        }

        public void Close()
        {
            throw new NotImplementedException();
        }

        public void DeleteMap(string mapName)
        {
            throw new NotImplementedException();
        }

        public SystemMapInfo GetMap(string mapName)
        {
            throw new NotImplementedException();
        }

        public SystemSubMapInfo GetSubMap(string mapName, string subMapName)
        {
            throw new NotImplementedException();
        }

        public ActiveMapInfo GetActiveMapInfo()
        {
            throw new NotImplementedException();
        }

        public Collection<SystemMapInfo> GetAllMaps()
        {
            // Returns the live collection rather than a copy, so callers that add or remove items
            // change this storage's own list.
            return _maps;
        }

        public void SaveSubMap(SystemSubMapInfo subMap)
        {
            throw new NotImplementedException();
        }

        public void DeleteSubMap(string mapName, string subMapName)
        {
            throw new NotImplementedException();
        }

        public Collection<SystemSubMapInfo> GetSubMaps(string mapName)
        {
            // Builds a single sub-map named Sub- plus the map name, so Map3 gives Sub-Map3; a map
            // name longer than 46 characters pushes the sub-map name past 50, and the constructor
            // throws MapException.
            Collection<SystemSubMapInfo> subMaps = new Collection<SystemSubMapInfo> { new SystemSubMapInfo("Sub-" + mapName, mapName) };

            return subMaps;
        }

        public void SaveTrait(Trait trait)
        {
            Traits.Add(trait);
        }

        public event EventHandler<Storage.Map.TraitSavedEventArgs> TraitSaved;

        public void SetCurrentMap(string mapName, string subMapName)
        {
            throw new NotImplementedException();
        }

#pragma warning disable 0067
        public event EventHandler CurrentMapChanged;
#pragma warning restore 0067

        public Trait GetTrait(string traitName)
        {
            // A linear scan with case-sensitive ordinal comparison returns the first trait whose
            // name matches, or null when none does.
            foreach (Trait trait in Traits)
            {
                if (traitName == trait.Name)
                {
                    return trait;
                }
            }

            return null;
        }

        public void DeleteTrait(string traitName)
        {
            throw new NotImplementedException();
        }

        public Collection<Trait> GetAllTraits()
        {
            return Traits;
        }
        #endregion
        #region IDisposable Members

        public void Dispose()
        {

        }
        #endregion
    }
}
