/*
 * Writes a sub-map's plot data to CSV files. Export first rewrites the column list in
 * ExportAttributes. It splits the combined range/row identifier, expands the generic sequence
 * number into one column per navigation order, and may add a Cycle column. It then writes one
 * file, or two files for four-row maps. Each file export runs inside a storage transaction. It
 * pulls the first data row before building the header, streams the rows through a CsvExporter, and
 * forwards that exporter's progress as ProgressChanged. Cancel reaches the exporter of the file in
 * progress through a lock on the instance, which is the same lock the export takes when it sets
 * and clears that exporter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using ELBELIA.Alta.Logging;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Spatial;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Devices.DeviceProperties;
using JS.Common.Csv;
using JS.Common.Logging;
using JS.Common.Units;

namespace ELBELIA.Alta.Map
{
    public class MapExporter : IMapExporter
    {
        /// <summary>
        /// Appended to a navigation order's name to form a sequence column id, so
        /// NavigationOrder.Harvest gives "Harvest_Seq#".
        /// </summary>
        public const string SequenceAttributePostFix = "_Seq#";
        /// <summary>
        /// Static caches behind the properties below, created on first use and then shared by every
        /// instance.
        /// </summary>
        private static SpatialAttribute _harvestSequence;
        private static SpatialAttribute _rangeAttribute;
        private static SpatialAttribute _rowAttribute;
        private static SpatialAttribute _cycleAttribute;

        /// <summary>
        /// Set by DetermineCycleHeader. It is true when the map has a plot with cycle data for a
        /// second cycle, or a cycle with more than one subsample.
        /// </summary>
        protected bool HasStripData;

        /// <summary>
        /// A copy of the caller's list, so the inserts and removes made while the header is
        /// determined leave the caller's list unchanged.
        /// </summary>
        protected readonly List<SpatialAttribute> ExportAttributes;
        /// <summary>
        /// A NullLogger when the storage-based constructor is used. The access-based constructor
        /// replaces it.
        /// </summary>
        protected readonly Microsoft.Extensions.Logging.ILogger Logger;
        protected readonly Microsoft.Extensions.Logging.ILoggerFactory LoggerFactory;
        /// <summary>
        /// Set only by the access-based constructor and null otherwise.
        /// </summary>
        protected readonly IMapStorageAccess MapAccess;
        protected readonly IMapStorage MapStorage;
        protected readonly string SubMapName;
        protected readonly SubMapIdentifier SubMapIdentifier;
        protected readonly bool IncludeAdditionalCycleData;
        private readonly ILogger _logger;
        /// <summary>
        /// The CsvExporter for the file being written, or null between files. It is read and
        /// written under lock(this) so Cancel on another thread sees it.
        /// </summary>
        private CsvExporter _exporter;

        /// <summary>
        /// Throws ArgumentNullException for a null storage, attribute list or logger. A null
        /// subMapName is accepted and passed on to the data enumerables.
        /// </summary>
        public MapExporter(IMapStorage mapStorage, string subMapName, IList<SpatialAttribute> exportAttributes, ILogger logger, bool includeAdditionalCycleData = false)
        {
            if (exportAttributes == null)
            {
                throw new ArgumentNullException(nameof(exportAttributes));
            }

            MapStorage = mapStorage ?? throw new ArgumentNullException(nameof(mapStorage));
            SubMapName = subMapName;
            ExportAttributes = new List<SpatialAttribute>(exportAttributes);
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            Logger = Microsoft.Extensions.Logging.Abstractions.NullLogger.Instance;
            SubMapIdentifier = subMapName;
            IncludeAdditionalCycleData = includeAdditionalCycleData;
        }

        /// <summary>
        /// The program's form: the opened project and the sub-map to export.
        /// </summary>
        public MapExporter(IMapStorageAccess mapStorageAccess, SubMapIdentifier subMapIdentifier, IList<SpatialAttribute> exportAttributes, Microsoft.Extensions.Logging.ILoggerFactory loggerFactory, bool includeAdditionalCycleData = false)
            : this(mapStorageAccess.Storage.AsMapStorage(), subMapIdentifier?.Value, exportAttributes, new MicrosoftLoggerAdapter(Microsoft.Extensions.Logging.LoggerFactoryExtensions.CreateLogger<MapExporter>(loggerFactory)), includeAdditionalCycleData)
        {
            // The chained constructor has already run, so these lines overwrite the identifier and
            // NullLogger it set with the caller's values.
            MapAccess = mapStorageAccess;
            SubMapIdentifier = subMapIdentifier;
            LoggerFactory = loggerFactory;
            // Uses the runtime type as the log category, so a subclass logs under its own name.
            Logger = Microsoft.Extensions.Logging.LoggerFactoryExtensions.CreateLogger(loggerFactory, GetType());
        }

        public static SpatialAttribute HarvestSequenceNumber => _harvestSequence ?? (_harvestSequence = new SpatialAttribute(new Trait("HarvestSeq", Resource.Harvest_Sequence, DataType.Int)));

        public static SpatialAttribute Range => _rangeAttribute ?? (_rangeAttribute = new SpatialAttribute(new Identifier("Range", DataType.Int) {DisplayName = Resource.Range}));

        public static SpatialAttribute Row => _rowAttribute ?? (_rowAttribute = new SpatialAttribute(new Identifier("Row", DataType.Int) {DisplayName = Resource.Row}));

        public static SpatialAttribute Cycle => _cycleAttribute ?? (_cycleAttribute = new SpatialAttribute(new Identifier("Cycle", DataType.Int) {DisplayName = Resource.Cycle}));

        /// <summary>
        /// Exposes the live list, so after Export it shows the rewritten columns and not the ones
        /// the caller passed in.
        /// </summary>
        public IReadOnlyList<SpatialAttribute> HeaderAttributes => ExportAttributes;

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        protected virtual void RaiseProgressChanged(ProgressChangedEventArgs e)
        {
            ProgressChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Runs header determination once, before any file is written, so both four-row files share
        /// one set of columns. An empty attribute list throws before storage is touched.
        /// </summary>
        public virtual void Export(string filepath)
        {
            if (ExportAttributes.Count == 0)
            {
                throw new InvalidOperationException(Resource.There_are_no_exportable_attributes);
            }

            // This AllData enumerable is used only for its range and row bounds, which strip
            // detection scans.
            DetermineAppropriateHeader(new MapDataEnumerable(MapStorage, SubMapName, ExportAttributes, _logger, ExportType.AllData, IncludeAdditionalCycleData));

            if (MapStorage.GetMapInfo().MapType == MapType.FourRow)
            {
                Export(filepath, ExportType.FourRowData);
                // For example, a path of "C:\out\map.csv" gives a filler file of
                // "C:\out\map_FILLER.csv". A bare file name has an empty directory and throws
                // here, after the first file has already been written.
                string dir = Path.GetDirectoryName(filepath);
                string ext = Path.GetExtension(filepath);
                string name = Path.GetFileNameWithoutExtension(filepath);
                if (string.IsNullOrEmpty(dir))
                {
                    throw new InvalidOperationException();
                }

                string newPath = Path.Combine(dir, name + "_FILLER" + ext);
                Export(newPath, ExportType.FourRowFiller);
            }
            else
            {
                Export(filepath, ExportType.AllData);
            }
        }

        /// <summary>
        /// Opens a storage transaction before reading and commits it only after the file is closed
        /// and the exporter cleared.
        /// </summary>
        protected virtual void Export(string filepath, ExportType type)
        {
            _logger.DebugFormatted("Starting map export to {0}", filepath);
            MapStorage.BeginTransaction();
            // An extractor may add columns before its first row, so the header is read after that row.
            IEnumerator<IList<string>> rows = GetDataExtractor(type).ToBlockingEnumerable().Where(r => r != null).Select(r => (IList<string>)r.ToList()).GetEnumerator();
            // When the extractor yields no rows, hasFirstRow is false and the file still gets its
            // header line.
            bool hasFirstRow = rows.MoveNext();

            // File.OpenWrite does not truncate an existing file, so without this delete a shorter
            // export would leave the old file's trailing bytes behind.
            if (File.Exists(filepath))
            {
                // This is just an example implementation of "When it is OK to overwrite the file, do it"
                _logger.InfoFormatted("Overwriting existing file to export {0}", filepath);
                File.Delete(filepath);
            }

            using (var stream = new StreamWriter(File.OpenWrite(filepath)))
            {
                // Rows is lazy, so data rows are pulled from storage while CsvExporter writes
                // them.
                var payload = new CsvPayload(GetHeader(), Rows(rows, hasFirstRow));
                // Assigned under the lock that Cancel takes, so a cancel request made during this
                // file reaches its exporter.
                lock (this)
                {
                    if (_exporter != null)
                    {
                        _logger.Warn("Exporter existed previously");
                    }

                    _exporter = new CsvExporter(stream);
                }

                // A new CsvExporter is made for each file, so the handler is attached once per
                // file.
                _exporter.ProgressChanged += WhenProgressChanges;
                _exporter.ExportCsvPayload(payload);
            }

            // Cleared after the stream closes, so a Cancel between files or after the export has
            // no exporter to act on.
            lock (this)
            {
                _exporter = null;
            }

            MapStorage.CommitTransaction();
            _logger.InfoFormatted("Finished export to {0}", filepath);
        }

        /// <summary>
        /// A hook for subclasses that need a different row source for a given export type.
        /// </summary>
        protected virtual IAsyncEnumerable<IReadOnlyList<string>> GetDataExtractor(ExportType type)
        {
            return new MapDataEnumerable(MapStorage, SubMapName, ExportAttributes, _logger, type, IncludeAdditionalCycleData);
        }

        /// <summary>
        /// Yields the row already fetched by the caller's MoveNext first, then continues the same
        /// enumerator. The using block disposes the enumerator when enumeration ends or is
        /// abandoned.
        /// </summary>
        private static IEnumerable<IList<string>> Rows(IEnumerator<IList<string>> rows, bool hasFirstRow)
        {
            using (rows)
            {
                for (bool hasRow = hasFirstRow; hasRow; hasRow = rows.MoveNext())
                {
                    yield return rows.Current;
                }
            }
        }

        private void WhenProgressChanges(object sender, JS.Common.ProgressEventArgs e)
        {
            // Converts the percentage to the int that ProgressChangedEventArgs takes and passes
            // the original args as UserState.
            RaiseProgressChanged(new ProgressChangedEventArgs(Convert.ToInt32(e.ProgressPercent), e));
        }

        /// <summary>
        /// The range/row entry is found by SpatialAttribute equality, so the freshly built
        /// rangeRowId matches the instance already in the list.
        /// </summary>
        protected virtual void DetermineAppropriateHeader(MapDataEnumerable dataExtractor)
        {
            SpatialAttribute rangeRowId = new SpatialAttribute(ReservedIdentifiers.RangeRowIdentifier);
            int rangeRowIndex = ExportAttributes.IndexOf(rangeRowId);
            if (rangeRowIndex >= 0)
            {
                SpatialAttribute rangeRowAttribute = ExportAttributes[rangeRowIndex];
                SpatialAttribute rangeAttribute = null;
                SpatialAttribute rowAttribute = null;
                // For example, in a culture whose list separator is ",", a display name of "Block,
                // Plot" yields a Range column titled "Block" and a Row column titled "Plot". With
                // three or more parts, only the first and last are used.
                if (rangeRowAttribute.DisplayName.Contains(','))
                {
                    List<string> splits = CleanIdentifierDisplayName(rangeRowAttribute.DisplayName);
                    if (splits != null && splits.Count >= 2)
                    {
                        rangeAttribute = new SpatialAttribute(new Identifier("Range", DataType.Int) {DisplayName = splits.First()});
                        rowAttribute = new SpatialAttribute(new Identifier("Row", DataType.Int) {DisplayName = splits.Last()});
                    }
                }

                if (rangeAttribute == null)
                {
                    // When the name cannot be split, the shared Range and Row attributes are used.
                    rangeAttribute = Range;
                }

                if (rowAttribute == null)
                {
                    rowAttribute = Row;
                }

                // Both inserts use the same index, so Row is pushed right by Range. For example,
                // [A, RR, B] becomes [A, Range, Row, RR, B], and the removal leaves [A, Range,
                // Row, B].
                ExportAttributes.Insert(rangeRowIndex, rowAttribute);
                ExportAttributes.Insert(rangeRowIndex, rangeAttribute);
                ExportAttributes.Remove(rangeRowId);
            }

            DetermineSequenceHeaders();
            DetermineCycleHeader(dataExtractor);
        }

        /// <summary>
        /// Splits on the current culture's list separator only outside double quotes. The lookahead
        /// allows a split only where an even number of quotes follows. Each piece then loses its
        /// surrounding quotes, has doubled quotes unescaped and is trimmed. For example, "\"A,
        /// B\",C" gives ["A, B", "C"].
        /// </summary>
        private List<string> CleanIdentifierDisplayName(string lineToCheck)
        {
            string delimiter = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator;
            var pattern = new Regex($"{delimiter}(?=(?:[^\"]*\"[^\"]*\")*(?![^\"]*\"))", RegexOptions.Compiled);
            string[] splits = pattern.Split(lineToCheck);
            var cleanSplits = new List<string>();
            foreach (string str in splits)
            {
                string cleanStr;
                // Empty pieces, such as those from adjacent separators, are kept as empty strings.
                if (str.Length > 0 && str[0] == '"' && str[str.Length - 1] == '"')
                {
                    cleanStr = str.Substring(1, str.Length - 2);
                }
                else
                {
                    cleanStr = str;
                }

                cleanStr = cleanStr.Replace("\"\"", '"'.ToString());
                cleanStr = cleanStr.Trim();
                cleanSplits.Add(cleanStr);
            }
            return cleanSplits;
        }

        /// <summary>
        /// Cycle goes right after Row. If Row is absent, IndexOf returns -1, so Cycle is inserted
        /// at index 0.
        /// </summary>
        protected virtual void DetermineCycleHeader(MapDataEnumerable dataExtractor)
        {
            // Only logs. The decision to insert Cycle is made below.
            if (!ExportAttributes.Select(attribute => attribute.Attribute).OfType<Trait>().Any(trait => trait.Hidden))
            {
                _logger.Info("Export attributes does not include hidden traits.  Cycle column will not be included in export");
            }

            HasStripData = DetermineIfStrip(dataExtractor);

            if (IncludeAdditionalCycleData || HasStripData)
            {
                var hasHidden = ExportAttributes.Select(attribute => attribute.Attribute as Trait).Any(trait => trait != null && trait.Hidden);
                // With IncludeAdditionalCycleData off, strip data alone is not enough: a hidden
                // trait must also be exported.
                if (IncludeAdditionalCycleData || hasHidden)
                {
                    ExportAttributes.Insert(ExportAttributes.IndexOf(Row) + 1, Cycle);
                }
            }
        }

        /// <summary>
        /// Missing plots are skipped. To bound the scan, the loop jumps near the end after range 5.
        /// With ranges 1–20, it scans 1–5, sets range to 16, and the loop increment then scans
        /// 17–20. With an end range of 9 or less, it scans every range.
        /// </summary>
        protected virtual bool DetermineIfStrip(MapDataEnumerable dataExtractor)
        {
            for (int range = dataExtractor.StartRange; range <= dataExtractor.EndRange; range++)
            {
                for (int row = dataExtractor.StartRow; row <= dataExtractor.EndRow; row++)
                {
                    Plot p = MapStorage.GetPlot(new PlotKey(range, row));
                    if (p == null)
                    {
                        continue;
                    }

                    if (p.Cycles > 1)
                    {
                        // A plot counts only when it reports more than one cycle and this call
                        // returns a non-empty result.
                        var cycleData = MapStorage.GetCycleDataForPlot(new PlotKey(range, row), 2);

                        if (cycleData != null && cycleData.Count > 0)
                        {
                            return true;
                        }
                    }

                    if (p.CycleSubSampleCount != null)
                    {
                        foreach (KeyValuePair<int, int> cycle in p.CycleSubSampleCount)
                        {
                            if (cycle.Value > 1)
                            {
                                return true;
                            }
                        }
                    }
                }

                if (range > 4 && range < dataExtractor.EndRange - 4)
                {
                    _logger.InfoFormatted("To avoid recursing the entire map to determine strip, skipping to the last 5 ranges");
                    range = dataExtractor.EndRange - 4;
                }
            }

            return false;
        }

        /// <summary>
        /// Does nothing unless the generic SequenceNumber column is requested. Otherwise it
        /// replaces that column, at its position, with one column per navigation order.
        /// </summary>
        protected virtual void DetermineSequenceHeaders()
        {
            if (!ExportAttributes.Contains(SpatialAttribute.SequenceNumber))
            {
                return;
            }

            IList<ExecutedNavigationData> executedNavs = MapStorage.GetExecutedNavigations();

            int sequenceNumberIndex = ExportAttributes.IndexOf(SpatialAttribute.SequenceNumber);

            if (executedNavs == null || executedNavs.Count == 0)
            {
                bool exportHarvestSeq = false;
                bool exportNoteSeq = false;
                // Without navigations, an order qualifies only when its last sequence number
                // exceeds 1. If neither qualifies, Harvest is used by default.
                if (MapStorage.GetLastSequenceNumber(NavigationOrder.Harvest) > 1)
                {
                    exportHarvestSeq = true;
                }

                if (MapStorage.GetLastSequenceNumber(NavigationOrder.NoteTaking) > 1)
                {
                    exportNoteSeq = true;
                }

                if (!exportHarvestSeq && !exportNoteSeq)
                {
                    exportHarvestSeq = true;
                }

                _logger.InfoFormatted("No navigations have occurred on this map.  Assuming Harvest sequence number is desired for export");
                // Here the generic column is removed first and the new ones are inserted at its
                // old index. Harvest is inserted last, so it ends up before NoteTaking.
                ExportAttributes.Remove(SpatialAttribute.SequenceNumber);
                if (exportNoteSeq)
                {
                    ExportAttributes.Insert(sequenceNumberIndex, CreateSequenceAttribute(NavigationOrder.NoteTaking));
                }

                if (exportHarvestSeq)
                {
                    ExportAttributes.Insert(sequenceNumberIndex, HarvestSequenceNumber);
                }

                return;
            }

            var executedOrders = new List<NavigationOrder>();
            foreach (ExecutedNavigationData nav in executedNavs)
            {
                if (!executedOrders.Contains(nav.NavigationOrder))
                {
                    executedOrders.Add(nav.NavigationOrder);
                }
            }

            // Each insert goes to the same index, so the columns appear in reverse of first
            // execution. Orders first seen as A then B give [B_Seq#, A_Seq#]. The generic column,
            // pushed right by the inserts, is removed afterwards by value.
            foreach (NavigationOrder order in executedOrders)
            {
                ExportAttributes.Insert(sequenceNumberIndex, CreateSequenceAttribute(order));
            }

            ExportAttributes.Remove(SpatialAttribute.SequenceNumber);
        }

        /// <summary>
        /// The display name comes from Resource.SequenceNumberFormat, with the order as its
        /// argument.
        /// </summary>
        public static SpatialAttribute CreateSequenceAttribute(NavigationOrder order)
        {
            string id = $"{order}{SequenceAttributePostFix}";
            string displayName = string.Format(Resource.SequenceNumberFormat, order);
            return new SpatialAttribute(new Trait(id, displayName, DataType.Int));
        }

        /// <summary>
        /// Each column title is the display name, or the name when that is null, followed by any
        /// unit suffix, as in "Name (unit)".
        /// </summary>
        private IList<string> GetHeader()
        {
            return ExportAttributes.Select(a => (a.DisplayName ?? a.Name) + AddMeasurementUnit(a)).ToList();
        }

        /// <summary>
        /// Returns an empty string for attributes that are not traits, for display unit settings
        /// other than English or Metric, and when the matching unit's short string is blank.
        /// </summary>
        private static string AddMeasurementUnit(SpatialAttribute spatialAttribute)
        {
            string attributeString = string.Empty;

            /*UOM Addition Starts Here*/
            var trait = spatialAttribute.Attribute as Trait;

            if (trait != null)
            {
                if (DevicePropertyFormatter.DisplayUnits == Units.English)
                {
                    if (!string.IsNullOrWhiteSpace(trait.EnglishUnit?.ToShortString()))
                    {
                        attributeString = " (" + trait.EnglishUnit?.ToShortString() + ")";
                    }
                }

                if (DevicePropertyFormatter.DisplayUnits == Units.Metric)
                {
                    if (!string.IsNullOrWhiteSpace(trait.MetricUnit?.ToShortString()))
                    {
                        attributeString = " (" + trait.MetricUnit?.ToShortString() + ")";
                    }
                }
            }

            /*UOM ADDITION ENDS HERE*/
            return attributeString;
        }

        /// <summary>
        /// Acts only on the file currently being written and passes 5000 to that exporter's Cancel.
        /// Between files it does nothing.
        /// </summary>
        public void Cancel()
        {
            lock (this)
            {
                _exporter?.Cancel(5000);
            }
        }
    }
}
