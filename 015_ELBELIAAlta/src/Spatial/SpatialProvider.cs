/*
 * Forms the base of providers that give each plot a style and text for the map and raise events
 * when plots or the whole map need redrawing. Subclasses supply the legend, settings, style and
 * text synchronously, and the explicit ISpatialProvider members wrap those results in completed
 * ValueTasks. GetDisplayPlot turns a physical plot key into the range and row labels shown to the
 * user.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Controls;
using GalaSoft.MvvmLight;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Storage.Map;

namespace ELBELIA.Alta.Spatial
{
    public abstract class SpatialProvider : ViewModelBase, ISpatialProvider
    {
        /// <summary>
        /// Occurs when [plot invalidated].
        /// </summary>
        public event EventHandler<SpatialPlotInvalidatedEventArgs> PlotInvalidated;

        public event EventHandler<SpatialMapInvalidatedEventArgs> MapInvalidated;

        public virtual Tuple<string, string> GetDisplayPlot( PlotKey plotKey )
        {
            return GetDisplayPlot( plotKey, StorageAccess.MapContext, StorageAccess.PlotDisplayConverter );
        }

        protected SpatialProvider( IMapStorageAccess storageAccess )
        {
            if ( storageAccess == null )
            {
                throw new ArgumentNullException( "storageAccess" );
            }

            StorageAccess = storageAccess;
        }

        /// <summary>
        /// Gets the storage access.
        /// </summary>
        /// <value>
        /// The storage access.
        /// </value>
        public IMapStorageAccess StorageAccess { get; private set; }

        public abstract SpatialLegendViewModel Legend { get; }

        public abstract SpatialStyle GetPlotStyle( PlotKey plotKey );

        public abstract string GetPlotText( PlotKey plotKey );

        ISpatialLegendViewModel ISpatialProvider.Legend => Legend;

        ISpatialSettingsViewModel ISpatialProvider.Settings => Settings;

        /// <summary>
        /// Wrapping an already finished result in a ValueTask avoids allocating a Task for these
        /// synchronous results.
        /// </summary>
        ValueTask<SpatialStyle> ISpatialProvider.GetPlotStyle(PlotKey plotKey) => new(GetPlotStyle(plotKey));

        ValueTask<string> ISpatialProvider.GetPlotText(PlotKey plotKey) => new(GetPlotText(plotKey));

        /// <summary>
        /// Gets the settings.
        /// </summary>
        /// <value>
        /// The settings.
        /// </value>
        public abstract SpatialSettingsViewModel Settings { get; }

        /// <param name="invalidatedPlots">The invalidated plots.</param>
        public virtual void NotifyPlotsInvalidated(params PlotKey[] invalidatedPlots)
        {
            // The null-conditional invoke makes this do nothing when there are no subscribers.
            PlotInvalidated?.Invoke(this, new SpatialPlotInvalidatedEventArgs(invalidatedPlots));
        }

        public virtual void NotifyMapInvalidated()
        {
            // Routes through the protected virtual overload so that subclasses can change how the
            // event is raised.
            NotifyMapInvalidated( new SpatialMapInvalidatedEventArgs() );
        }

        public static Tuple<string, string> GetDisplayPlot( PlotKey plotKey,
                                                            MapContext mapContext,
                                                            PhysicalToDisplayConverter converter )
        {
            // Range and row are each clamped to between 1 and the map's count; with 20 ranges, a
            // range of 25 becomes 20 and a range of 0 becomes 1.
            if ( plotKey.PlotRange > mapContext.Ranges )
            {
                plotKey.PlotRange = mapContext.Ranges;
            }

            else if ( plotKey.PlotRange < 1 )
            {
                plotKey.PlotRange = 1;
            }

            if ( plotKey.PlotRow > mapContext.Rows )
            {
                plotKey.PlotRow = mapContext.Rows;
            }

            else if ( plotKey.PlotRow < 1 )
            {
                plotKey.PlotRow = 1;
            }

            string strSubscript = string.Empty;
            PlotPosition pp = converter.CalculateDisplayPosition( new PlotPosition( plotKey.PlotRange, plotKey.PlotRow ) );

            // On four-row maps, even physical rows get an "x" after the display row, so physical
            // row 4 shows its display row followed by x.
            if ( mapContext.MapType == MapType.FourRow && plotKey.PlotRow % 2 == 0)
            {
                strSubscript = "x";
            }

            // The range label is formatted with the invariant culture, while the row label comes
            // from string concatenation.
            return new Tuple<string, string>( pp.Range.ToString( CultureInfo.InvariantCulture ), pp.Row + strSubscript ) ;
        }

        protected virtual void NotifyMapInvalidated( SpatialMapInvalidatedEventArgs e )
        {
            MapInvalidated?.Invoke( this, e );
        }
    }
}
