/*
 * Presents a map's plots as rows of strings for export. The rows are bounded either by the whole
 * map or by a named sub-map's start and end positions. Enumeration is handed to MapDataEnumerator,
 * which receives this object and reads its storage, converter, bounds, export type and attributes.
 * Count comes from the bounds alone, or, when cycle data rows are included, from a walk over the
 * stored plots that is cached after the first call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ELBELIA.Alta.Logging;
using ELBELIA.Alta.Spatial;
using ELBELIA.Alta.Storage.Map;
using JS.Common.Logging;

namespace ELBELIA.Alta.Map
{
    public class MapDataEnumerable : IEnumerable<IList<string>>, IAsyncEnumerable<IReadOnlyList<string>>, ICollection
    {
        /// <summary>
        /// Holds only the result of the slow cycle-row count. The plain count is recomputed on each
        /// call.
        /// </summary>
        private int? _count;

        /// <summary>
        /// The program's form: rows of the project's store, read one at a time.
        /// </summary>
        public MapDataEnumerable(IGeoMapStorage storage, SubMapIdentifier subMapIdentifier, IReadOnlyList<SpatialAttribute> exportAttributes, Microsoft.Extensions.Logging.ILoggerFactory loggerFactory, ExportType type = ExportType.AllData, bool includeCycleDataRows = false)
            : this(storage.AsMapStorage(), subMapIdentifier?.Value, exportAttributes, new MicrosoftLoggerAdapter(Microsoft.Extensions.Logging.LoggerFactoryExtensions.CreateLogger<MapDataEnumerable>(loggerFactory)), type, includeCycleDataRows)
        {
            // Replaces the adapter built by the chained constructor, so GeoStorage is the object
            // the caller passed in.
            GeoStorage = storage;
        }

        /// <summary>
        /// A null or empty sub-map name selects the whole map.
        /// </summary>
        public MapDataEnumerable(IMapStorage storage, string subMapName, IReadOnlyList<SpatialAttribute> exportAttributes, ILogger logger, ExportType type = ExportType.AllData, bool includeCycleDataRows = false)
        {
            Storage = storage;
            GeoStorage = new GeoMapStorageAdapter(storage, null);
            ExportAttributes = exportAttributes;
            Logger = logger;
            Type = type;
            IncludeCycleDataRows = includeCycleDataRows;
            var map = storage.GetMapInfo();
            SubMapInfo submap = null;
            if (!string.IsNullOrEmpty(subMapName))
            {
                submap = storage.GetSubMapInfo(subMapName);
            }
            // The sub-map info is null for a whole-map export, so display conversion follows
            // whichever area is exported.
            DisplayConverter = new PhysicalToDisplayConverter(map, submap);
            if (!string.IsNullOrEmpty(subMapName))
            {
                // Sub-map bounds are inclusive physical positions, which is why Count adds 1 to
                // each span.
                var info = Storage.GetSubMapInfo(subMapName);
                StartRange = info.StartPlotPosition.Range;
                StartRow = info.StartPlotPosition.Row;
                EndRange = info.EndPlotPosition.Range;
                EndRow = info.EndPlotPosition.Row;
            }
            else
            {
                // A whole map spans range 1 to RangesDeep and row 1 to RowsWide.
                EndRange = map.MapSize.RangesDeep;
                EndRow = map.MapSize.RowsWide;
                StartRange = 1;
                StartRow = 1;
            }
        }

        public bool IncludeCycleDataRows { get; }

        public PhysicalToDisplayConverter DisplayConverter { get; }

        public IMapStorage Storage { get; }

        public IGeoMapStorage GeoStorage { get; }

        public ILogger Logger { get; }

        public ExportType Type { get; }

        public IReadOnlyList<SpatialAttribute> ExportAttributes { get; }

        public int StartRange { get; }

        public int StartRow { get; }

        public int EndRange { get; }

        public int EndRow { get; }

        /// <summary>
        /// Overridable enumerator for the async path only. GetEnumerator below always builds a
        /// MapDataEnumerator directly.
        /// </summary>
        protected virtual IAsyncEnumerator<IReadOnlyList<string>> GetMapDataEnumerator() => new MapDataEnumerator(this);

        public IAsyncEnumerator<IReadOnlyList<string>> GetAsyncEnumerator(CancellationToken cancellationToken = default) => GetMapDataEnumerator();

        public IEnumerator<IList<string>> GetEnumerator() => new MapDataEnumerator(this);

        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();

        /// <summary>
        /// Enumerates the full sequence and writes each row to consecutive slots starting at index.
        /// </summary>
        public void CopyTo(Array array, int index)
        {
            foreach (var item in this)
            {
                array.SetValue(item, index++);
            }
        }

        public int Count
        {
            get
            {
                if (_count != null)
                {
                    return (int)_count;
                }
                if (!IncludeCycleDataRows)
                {
                    // Ranges 1 to 10 and rows 1 to 4 give 10 × 4 = 40 rows.
                    return (EndRange - StartRange + 1) * (EndRow - StartRow + 1);
                }

                Logger.Warn("Slow export count invoked");
                var count = 0;
                // Counts one for every position, plus the plot's cycles and its sub-sample counts.
                // A plot with 2 cycles and sub-samples {3, 1} counts 1 + 2 + 4 = 7. A position
                // with no stored plot counts 1.
                for (var r = StartRow; r <= EndRow; r++)
                {
                    for (var c = StartRange; c <= EndRange; c++)
                    {
                        count++;
                        var plot = Storage.GetPlot(new PlotKey(c, r));
                        if (plot != null)
                        {
                            count += plot.Cycles;
                            if(plot.CycleSubSampleCount!=null){
                                count += plot.CycleSubSampleCount.Select(t => t.Value).Sum();
                            }
                        }
                    }
                }

                Logger.Warn($"Finished slow export count and found {count} pieces of data");
                // Once cached, later changes to storage are not reflected in Count.
                _count = count;
                return count;
            }
        }

        /// <summary>
        /// The converter is handed out as the lock object, and IsSynchronized reports that no
        /// locking is done here.
        /// </summary>
        public object SyncRoot => DisplayConverter;

        public bool IsSynchronized => false;
    }
}
