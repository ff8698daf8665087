using System;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Storage.Map;

namespace ELBELIA.Alta.Spatial
{
    /// <summary>
    ///     Used to build the text that displays in the grid view plots for data.
    /// </summary>
    public class GridPlotText
    {
        private readonly MapInfo _mapInfo;
        private readonly IMapStorageAccess _storageAccess;

        /// <summary>
        ///     Initializes a new instance of the <see cref="GridPlotText" /> class.
        /// </summary>
        /// <param name="storageAccess">The storage access.</param>
        /// <exception cref="System.ArgumentNullException">storageAccess</exception>
        public GridPlotText( IMapStorageAccess storageAccess )
        {
            if ( storageAccess == null )
            {
                throw new ArgumentNullException( nameof( storageAccess ) );
            }

            _storageAccess = storageAccess;
            // Map info is read once here, so later map changes are not reflected in MapInfo.
            _mapInfo = _storageAccess.CachedStorage.AsMapStorage().GetMapInfo();
        }

        /// <summary>
        /// Gets or sets the current identifier.
        /// </summary>
        /// <value>
        /// The current identifier.
        /// </value>
        public object CurrentIdentifier
        {
            get; set;
        }

        /// <summary>
        /// Gets the map information.
        /// </summary>
        /// <value>
        /// The map information.
        /// </value>
        public MapInfo MapInfo
        {
            get
            {
                return _mapInfo;
            }
        }

        /// <summary>
        /// Gets or sets the spatial settings.
        /// </summary>
        /// <value>
        /// The spatial settings.
        /// </value>
        public HeatMapSpatialSettingsViewModel SpatialSettings
        {
            get;set;
        }
        /// <summary>
        /// Gets the plot text.
        /// </summary>
        /// <param name="plotKey">The plot key.</param>
        public string GetPlotText( PlotKey plotKey )
        {
            // With no identifier chosen, the plot shows its display position instead of data.
            if ( CurrentIdentifier != null )
            {
                var id = CurrentIdentifier as Identifier;
                if ( id != null )
                {
                    // Identifiers are looked up by exact name match with an empty default.
                    return _storageAccess.DataExtractor.GetIdentifierValue( id.Name, plotKey, StringFilterComparison.IsExactly, "" );
                }

                var trait = CurrentIdentifier as Trait;
                // Any other attribute type, such as a Statistic, shows nothing.
                if ( trait == null )
                {
                    return string.Empty;
                }

                if ( !trait.Repetitive )
                {
                    return _storageAccess.DataExtractor.GetTraitValue( trait.Name, plotKey, StringFilterComparison.IsExactly, null, 0, "" );
                }
                // Repetitive traits need a collection date, which defaults to today when no
                // settings are attached.
                var date = DateTime.Today;
                if ( SpatialSettings != null )
                {
                    // Assumes the RepetitiveIds selection holds a DateTime; any other value throws
                    // InvalidCastException.
                    date = (DateTime)SpatialSettings.RepetitiveIds.DisplayValue;
                }
                return _storageAccess.DataExtractor.GetTraitValue( trait.Name, plotKey, StringFilterComparison.IsExactly, date, 0, "" );
            }
            return _storageAccess.PlotDisplayConverter.CalculateDisplayStringPosition( new PlotPosition( plotKey.PlotRange, plotKey.PlotRow ) );
        }

        protected virtual void Dispose( bool disposing )
        {
            
        }
    }
}
