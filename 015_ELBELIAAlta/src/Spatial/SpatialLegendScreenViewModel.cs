/*
 * Holds the map context a derived legend screen builds from, and the element list it exposes.
 * CreateLegend and CreateScreenMessage are left to each derived screen.
 */
using System;
using System.Collections.ObjectModel;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using ELBELIA.Alta.Storage.Map;

namespace ELBELIA.Alta.Spatial
{
    /// <summary>
    /// The program's legend screen: a legend built for a map, shown through a screen message.
    /// </summary>
    public abstract class SpatialLegendViewModel<TMessage> : ScreenViewModel<TMessage>, ISpatialLegendViewModel, IScreenChangeMessageDefaultProvider
        where TMessage : class, IScreenChangeMessage
    {
        private ReadOnlyCollection<LegendElement> _legendElements;

        protected SpatialLegendViewModel(MapProjectContext mapContext)
        {
            // A null context is rejected here, so MapContext is never null afterwards.
            MapContext = mapContext ?? throw new ArgumentNullException(nameof(mapContext));
        }

        public MapProjectContext MapContext { get; }

        public ReadOnlyCollection<LegendElement> LegendElements
        {
            get => _legendElements;
            // Only derived classes can assign the list, through SetProperty. A ReadOnlyCollection
            // cannot be edited, so a new legend means assigning a whole new collection.
            protected set => SetProperty(ref _legendElements, value);
        }

        public abstract void CreateLegend();

        public abstract IScreenChangeMessage CreateScreenMessage();
    }
}
