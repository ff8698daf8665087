/*
 * Builds the map legend's entries from the grid provider's current attribute, the map type and
 * whether a sub-map is active. The constructor stores the provider and the sub-map flag, then
 * calls CreateLegend at once. GridSpatial calls CreateLegend again whenever its attribute or its
 * template changes. Each rebuild replaces the whole entry list through the base class setter,
 * which raises the change notification that a bound view needs.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Storage.Map;
using Mvvm.Overlay.Lightboxes;
using Identifier = ELBELIA.Alta.Map.Identifier;

namespace ELBELIA.Alta.Spatial
{
    public class DefaultSpatialLegendViewModel : SpatialLegendViewModel
    {
        public static string CombineObservationDescription = Resource.DefaultSpatialLegendViewModel_CombineObservationDescription_Observation_Notes;

        public static string FillerDataDescription = Resource.DefaultSpatialLegendViewModel_FillerDataDescription_Filler_row;

        public static string GrainGageDataDescription = Resource.DefaultSpatialLegendViewModel_GrainGageDataDescription_GrainGage_data;

        public static string OutsideSubmapDescription = Resource.DefaultSpatialLegendViewModel_OutsideSubmapDescription_Outside_submap;

        public static string QuickNotesDescription = Resource.DefaultSpatialLegendViewModel_QuickNotesDescription_Quick_Notes;

        /// <summary>
        /// Fixed at construction, so a sub-map that appears or disappears later does not add or
        /// remove the outside-sub-map entry.
        /// </summary>
        private readonly bool _isSubMap;
        private readonly GridSpatial _spatialProvider;

        public DefaultSpatialLegendViewModel(GridSpatial spatialProvider, MapContext mapContext, bool isSubMap)
            : base(mapContext)
        {
            // Both fields are set before CreateLegend runs because it reads them; the base
            // constructor has already rejected a null mapContext.
            _spatialProvider = spatialProvider;
            _isSubMap = isSubMap;

            CreateLegend();
        }

        /// <summary>
        /// The program's form: the legend of a map with no provider; the sub-map entry follows the
        /// map's sub-map.
        /// </summary>
        public DefaultSpatialLegendViewModel(GridSpatial spatialProvider, MapContext mapContext, DorneBex.Mvvm.IAsyncDispatcher dispatcher)
            : this(spatialProvider, mapContext, mapContext?.SubmapContext != null)
        {
        }

        public sealed override void CreateLegend()
        {
            var elements = new List<LegendElement>();

            // A missing provider, no attribute or an Identifier attribute gives the three
            // data-source entries. A Trait gives only the combined observations entry, and any
            // other attribute type adds nothing here. Example: a Trait on a four-row map with a
            // sub-map yields combined observations, then filler, then outside sub-map, in that
            // order.
            if(_spatialProvider == null || _spatialProvider.CurrentAttribute == null || _spatialProvider.CurrentAttribute is Identifier)
            {
                elements.Add(new LegendElement(SpatialStyleMaker.GrainGageDataOnlyColor, GrainGageDataDescription));
                elements.Add(new LegendElement(SpatialStyleMaker.CombineObservationsOnlyColor, CombineObservationDescription));
                elements.Add(new LegendElement(SpatialStyleMaker.QuickNoteOnlyColor, QuickNotesDescription));
            }
            else if(_spatialProvider.CurrentAttribute is Trait)
            {
                elements.Add(new LegendElement(SpatialStyleMaker.CombineObservationsOnlyColor, CombineObservationDescription));
            }
                
            

            if (MapContext.MapType == MapType.FourRow)
            {
                elements.Add(new LegendElement(SpatialStyleMaker.FillerOnlyColor, FillerDataDescription));
            }

            if (_isSubMap)
            {
                elements.Add(new LegendElement(SpatialStyleMaker.OutsideSubmapColor, OutsideSubmapDescription));
            }

            LegendElements = new ReadOnlyCollection<LegendElement>(elements);
        }
    }
}
