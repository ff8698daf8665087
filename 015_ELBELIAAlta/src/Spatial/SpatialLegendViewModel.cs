/*
 * Base for legend view models: it keeps the map context, which must not be null, and exposes the
 * current legend entries to a lightbox view. Subclasses fill LegendElements in CreateLegend.
 */
using System;
using System.Collections.ObjectModel;
using ELBELIA.Alta.Storage.Map;
using Mvvm.Overlay.Lightboxes;

namespace ELBELIA.Alta.Spatial
{
    public abstract class SpatialLegendViewModel : LightboxViewModel<LightboxMessage>, ISpatialLegendViewModel
    {
        private readonly MapContext _mapContext;
        private ReadOnlyCollection<LegendElement> _legendElements;

        public abstract void CreateLegend();

        protected SpatialLegendViewModel(MapContext mapContext)
        {
            if (mapContext == null) throw new ArgumentNullException("mapContext");
            _mapContext = mapContext;
        }

        public ReadOnlyCollection<LegendElement> LegendElements
        {
            get { return _legendElements; }
            protected set
            {
                // Each assignment replaces the whole collection and raises the change so bound
                // views reload it.
                _legendElements = value;
                RaisePropertyChanged(() => (LegendElements));
            }
        }

        public MapContext MapContext
        {
            get { return _mapContext; }
        }

        protected override void OnLightboxLoad(LightboxMessage msg)
        {
        }
    }
}
