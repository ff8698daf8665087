/*
 * Streams export lines for a rectangular block of plots. It walks the ranges of each row from
 * StartRange to EndRange, then steps down to later rows until EndRow; the bounds, export type,
 * storage and logger all come from the owning MapDataEnumerable. A single cursor, DataPosition, is
 * shared by every move method. MoveNext starts the scan when the cursor has no key; otherwise it
 * tries the next subcycle, then the next cycle, then the next range, then the next row. Positions
 * without a plot, a quick note or trait data are skipped. Current and MoveNextAsync turn the
 * cursor into one string per export attribute, or null when nothing exportable is there.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Spatial;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Devices.DeviceProperties;
using JS.Common.Logging;
using Ninject;
using Ninject.Parameters;
using JS.Common.Extensions;

namespace ELBELIA.Alta.Map
{
    /// <summary>
    /// Serves synchronous and asynchronous enumeration over the same cursor: the synchronous
    /// Current is rebuilt on every read, while the async current is computed once per MoveNextAsync
    /// and stored.
    /// </summary>
    public class MapDataEnumerator : IEnumerator<IList<string>>, IAsyncEnumerator<IReadOnlyList<string>>
    {
        /// <summary>
        /// Source of every bound, export type, converter, storage and logger used below; the
        /// properties read through it on each access rather than copying the values.
        /// </summary>
        protected readonly MapDataEnumerable MapDataEnumerable;
        /// <summary>
        /// Line produced by the last successful MoveNextAsync; it keeps its previous value when
        /// MoveNextAsync returns false.
        /// </summary>
        private IReadOnlyList<string> _asyncCurrent;

        /// <summary>
        /// Cursor over range, row, cycle and subcycle; every move method replaces it with a new
        /// position instead of editing it, and MoveNext treats a position with no Key as not yet
        /// started.
        /// </summary>
        protected MapRowDataPosition DataPosition { get; set; }

        public MapDataEnumerator(MapDataEnumerable mapDataEnumerable)
        {
            MapDataEnumerable = mapDataEnumerable;
        }

        public MapDataEnumerator(MapDataEnumerable mapDataEnumerable, Microsoft.Extensions.Logging.ILoggerFactory loggerFactory)
            : this(mapDataEnumerable)
        {
        }

        /// <summary>
        /// When true, a plot with cycles yields per-cycle and per-subsample lines before its total
        /// line; when false, each plot yields a single line at cycle 0.
        /// </summary>
        protected bool ExportingCycleDataRows
        {
            get { return MapDataEnumerable.IncludeCycleDataRows; }
        }

        protected int StartRange
        {
            get { return MapDataEnumerable.StartRange; }
        }

        protected int StartRow
        {
            get { return MapDataEnumerable.StartRow; }
        }

        protected int EndRange
        {
            get { return MapDataEnumerable.EndRange; }
        }

        protected int EndRow
        {
            get { return MapDataEnumerable.EndRow; }
        }

        protected ExportType Type
        {
            get { return MapDataEnumerable.Type; }
        }

        private PhysicalToDisplayConverter DisplayConverter
        {
            get { return MapDataEnumerable.DisplayConverter; }
        }

        private IMapStorage Storage
        {
            get { return MapDataEnumerable.Storage; }
        }

        private ILogger Logger
        {
            get { return MapDataEnumerable.Logger; }
        }

        public virtual void Dispose()
        {
        }

        /// <summary>
        /// Cycle moves run only when cycle rows are exported, and they return false only at
        /// subcycle 0 or cycle 0, so a plot is left only after its total line has been produced.
        /// </summary>
        public virtual bool MoveNext()
        {
            if (DataPosition.Key == null)
                return MoveStart();
            if (ExportingCycleDataRows)
            {
                if (MoveNextSubcycle())
                    return true;

                if (MoveNextCycle())
                    return true;
            }

            // MoveNextPlotRow is tried only when no later range in the current row has data.
            return MoveNextPlotRange() || MoveNextPlotRow();
        }

        /// <summary>
        /// Finds the first position with exportable data, scanning ranges left to right and
        /// wrapping to StartRange on a later row; FourRowFiller starts one row below StartRow.
        /// Example: StartRange 1, EndRange 3, StartRow 1, EndRow 4, FourRowFiller, and no data
        /// before plot (2,4): keys (1,2), (2,2) and (3,2) are tried, then the scan wraps to (1,4),
        /// and (2,4) is taken.
        /// </summary>
        protected virtual bool MoveStart()
        {
            var adjustRow = 0;
            if (Type == ExportType.FourRowFiller)
            {
                adjustRow = 1;
            }

            var key = new PlotKey(StartRange, StartRow + adjustRow);
            Plot plot = null;
            while (plot == null)
            {
                // Guards the two-row wrap below, which can step past EndRow without ever landing
                // on it.
                if (key.PlotRow > EndRow)
                    return false;
                if (!HasExportableData(key, out plot))
                {
                    // An empty end corner ends the scan with the cursor left unchanged.
                    if (key.PlotRange == EndRange && key.PlotRow == EndRow)
                        return false;
                    // At the last range the scan wraps back to StartRange on a later row. Every
                    // type except AllData moves two rows, one of which is the filler row.
                    if (key.PlotRange == EndRange && key.PlotRow < EndRow)
                    {
                        key.PlotRow++;
                        if(Type != ExportType.AllData)
                        {
                            //Skip the filler row for 4 row export types.
                            key.PlotRow++;
                        }
                        key.PlotRange = StartRange;
                    }
                    else
                        key.PlotRange++;
                    continue;
                }
                // Data exists but there is no plot record (only a quick note or trait data), so
                // the cursor holds just the key.
                if (plot == null)
                {
                    DataPosition = new MapRowDataPosition(key);
                    return true;
                }
                break;
            }
            // A plot was found: the cursor starts at its first cycle and subcycle when cycle rows
            // are exported, and at the total line otherwise.
            DataPosition = GetResetPlotPosition(plot);

            return DataPosition.Plot != null;
        }

        /// <summary>
        /// Returns true when the key has a plot, a quick note or trait data. Because plot is set
        /// only from GetPlot, it can be null while the result is true, and callers use that case to
        /// produce key-only lines.
        /// </summary>
        private bool HasExportableData(PlotKey key, out Plot plot)
        {
            plot = Storage.GetPlot(key);
            if (plot != null)
                return true;
            if (Storage.HasQuickNote(key))
                return true;
            // Null trait data counts as none, because the null-conditional comparison is false for
            // null.
            if (Storage.GetTraitDataForPlot(key)?.Count > 0)
                return true;

            return false;
        }

        /// <summary>
        /// Walks subsamples 1..N of the current cycle, where N is the plot's CycleSubSampleCount
        /// entry for that cycle. Past N, or when the cycle has no entry, it moves to subcycle 0 of
        /// the same cycle and still returns true, so the cycle's own line follows its subsamples.
        /// Example: counts {1: 2} give (1,1), (1,2), (1,0).
        /// </summary>
        protected virtual bool MoveNextSubcycle()
        {
            // Subcycle 0 marks a cycle line or the total line, so control passes to MoveNextCycle.
            if (DataPosition.SubCycle == 0)
                return false;

            var cycle = DataPosition.Cycle;
            var nextSubcycle = DataPosition.SubCycle + 1;
            var plot = DataPosition.Plot;

            var cycleSubSampleCount = plot.CycleSubSampleCount;
            if (cycleSubSampleCount?.ContainsKey(cycle) != true || cycleSubSampleCount[cycle] < nextSubcycle)
            {
                DataPosition = new MapRowDataPosition(plot, cycle, 0, DataPosition.Tag);
                return true;
            }
            DataPosition = new MapRowDataPosition(plot, cycle, nextSubcycle, DataPosition.Tag);

            return true;
        }

        /// <summary>
        /// Steps to the next cycle while it does not exceed plot.Cycles, starting that cycle's
        /// subsample walk at 1 only when it has a subsample count. Past the last cycle it moves to
        /// cycle 0, the total line. Continuing the example with Cycles 2 and counts {1: 2}: (1,0)
        /// becomes (2,0), then (0,0).
        /// </summary>
        protected virtual bool MoveNextCycle()
        {
            // Cycle 0 is the total line, the last line of a plot, so the plot is finished.
            if (DataPosition.Cycle == 0)
                return false;

            var nextCycle = DataPosition.Cycle + 1;
            var plot = DataPosition.Plot;
            if (plot.Cycles < nextCycle)
            {
                DataPosition = new MapRowDataPosition(plot, 0, DataPosition.SubCycle, DataPosition.Tag);
                return true;
            }

            DataPosition = new MapRowDataPosition(plot, nextCycle,
                plot.CycleSubSampleCount?.ContainsKey(nextCycle) == true ? 1 : 0, DataPosition.Tag);

            return true;
        }

        /// <summary>
        /// Searches later ranges in the cursor's row with one recursive call per empty range, so
        /// the recursion depth grows with EndRange minus the current range. Each empty key is
        /// stored in the cursor before recursing, so the next call starts from it. A false result
        /// leaves the cursor in the same row, which MoveNextPlotRow relies on.
        /// </summary>
        protected virtual bool MoveNextPlotRange()
        {
            var nextRange = DataPosition.Range + 1;
            if (nextRange > EndRange)
                return false;

            var key = new PlotKey(nextRange, DataPosition.Row);
            Plot plot;

            //Filter out ranges that don't have data in the exportable region.
            if (!HasExportableData(key, out plot))
            {
                // Cycle, subcycle and tag are carried along; the recursive call reads only the
                // range and row.
                DataPosition = new MapRowDataPosition(key, DataPosition.Cycle, DataPosition.SubCycle, DataPosition.Tag);
                return MoveNextPlotRange();
            }

            if (plot == null)
            {
                DataPosition = new MapRowDataPosition(key);
                return true;
            }

            // A plot stored under a different key throws here instead of producing a line for the
            // mismatched plot.
            if (plot.Key != key)
                throw new InvalidOperationException(string.Format("GetPlot returned a key for {0} but expected {1}", plot.Key, key));

            DataPosition = GetResetPlotPosition(plot);
            return true;
        }

        /// <summary>
        /// Moves to StartRange of a later row: one row down for most types, two for FourRowData and
        /// FourRowFiller, which skips the row in between. When that first position is empty, it
        /// searches the rest of the row through MoveNextPlotRange and then recurses to further
        /// rows, so the recursion depth grows with the number of empty rows.
        /// </summary>
        protected virtual bool MoveNextPlotRow()
        {
            var moveCount = 1;
            if (Type == ExportType.FourRowData || Type == ExportType.FourRowFiller)
            {
                moveCount = 2;
            }

            var key = new PlotKey(StartRange, DataPosition.Row + moveCount);

            if (key.PlotRow > EndRow)
            {
                // Past EndRow the enumeration ends, and the cursor is left on the out-of-range key
                // at cycle and subcycle 0.
                DataPosition = new MapRowDataPosition(key, 0, 0, DataPosition.Tag);
                return false;
            }

            Plot plot;

            //Filter out ranges that don't have data in the exportable region.
            if (!HasExportableData(key, out plot))
            {
                DataPosition = new MapRowDataPosition(key, DataPosition.Cycle, DataPosition.SubCycle, DataPosition.Tag);
                // The row's first range is empty, so the later ranges in the same row are tried
                // before moving down again.
                if (MoveNextPlotRange())
                    return true;
                return MoveNextPlotRow();
            }

            if (plot == null)
            {
                DataPosition = new MapRowDataPosition(key, 0, 0, DataPosition.Tag);
                return true;
            }

            DataPosition = GetResetPlotPosition(plot);

            return true;
        }

        /// <summary>
        /// Cycle is set to 1 when cycle rows are exported and the plot has cycles. Subcycle is set
        /// to 1 when cycle rows are exported and any cycle has a subsample count. Otherwise both
        /// are 0, which is the total line.
        /// </summary>
        protected virtual MapRowDataPosition GetResetPlotPosition(Plot plot)
        {
            return new MapRowDataPosition(plot,
                ExportingCycleDataRows && plot.Cycles > 0 ? 1 : 0,
                ExportingCycleDataRows && plot?.CycleSubSampleCount?.Any() == true ? 1 : 0);
        }

        /// <summary>
        /// Replaces only the cursor; the bounds, type and storage still come from the owning
        /// enumerable.
        /// </summary>
        public virtual void Reset()
        {
            DataPosition = new MapRowDataPosition();
        }

        /// <summary>
        /// Built fresh on every read, so each read queries storage again and marks visible trait
        /// data as exported again. Null means position (0,0) or no quick note, collection date or
        /// trait value at this position.
        /// </summary>
        public virtual IList<string> Current => GetCurrentExportLine(DataPosition, MapDataEnumerable.ExportAttributes, DisplayConverter, Storage);

        object System.Collections.IEnumerator.Current => Current;

        /// <summary>
        /// Returns the line stored by MoveNextAsync rather than building a new one.
        /// </summary>
        IReadOnlyList<string> IAsyncEnumerator<IReadOnlyList<string>>.Current => _asyncCurrent;

        /// <summary>
        /// Advances with the synchronous MoveNext, then builds the line through the GeoStorage
        /// overload. A null line still returns true, so async consumers can receive null for
        /// positions without exportable values.
        /// </summary>
        public async ValueTask<bool> MoveNextAsync()
        {
            if (!MoveNext())
            {
                return false;
            }

            _asyncCurrent = await GetCurrentExportLine(DataPosition, MapDataEnumerable.ExportAttributes, DisplayConverter, MapDataEnumerable.GeoStorage).ConfigureAwait(false);
            return true;
        }

        /// <summary>
        /// Nothing needs asynchronous cleanup beyond Dispose, so a completed ValueTask is returned.
        /// </summary>
        public ValueTask DisposeAsync()
        {
            Dispose();
            return default;
        }

        /// <summary>
        /// The program's form of the line: read through the project's store.
        /// </summary>
        protected virtual Task<IReadOnlyList<string>> GetCurrentExportLine(MapRowDataPosition dataPosition, IReadOnlyList<SpatialAttribute> exportAttributes, PhysicalToDisplayConverter displayConverter, IGeoMapStorage storage) =>
            Task.FromResult<IReadOnlyList<string>>(GetCurrentExportLine(dataPosition, exportAttributes, displayConverter, storage.AsMapStorage())?.ToList());

        /// <summary>
        /// Produces one field per export attribute, in attribute order. Only quick notes,
        /// collection dates and trait values mark the line as worth exporting; range, row, cycle,
        /// sequence numbers and identifiers alone yield null.
        /// </summary>
        protected virtual IList<string> GetCurrentExportLine(MapRowDataPosition dataPosition, IReadOnlyList<SpatialAttribute> exportAttributes, PhysicalToDisplayConverter displayConverter, IMapStorage storage)
        {
            // Position (0,0) is not a plot; it is logged as an error and yields null.
            if (dataPosition.Row == 0 && dataPosition.Range == 0)
            {
                Logger.Error("Cannot enumerate position 0,0");
                return null;
            }

            var key = dataPosition.Key;
            var cycle = dataPosition.Cycle;
            // For a subsample line, the cycle is replaced by the combined subsample cycle id,
            // which is used both for the Cycle field and for the trait lookups below.
            if (dataPosition.SubCycle > 0)
            {
                cycle = ReservedSettings.GetSubSampleCycleId(cycle, dataPosition.SubCycle);
            }
            var plotRange = key.PlotRange;
            var plotRow = key.PlotRow;
            var fields = new List<string>();

            bool hasDataForExport = false;
            foreach (var attribute in exportAttributes)
            {
                if (attribute == MapExporter.Range)
                {
                    fields.Add(displayConverter.CalculateDisplayRangePosition(plotRange.ToString()));
                }
                else if (attribute == MapExporter.Row)
                {
                    fields.Add(displayConverter.CalculateDisplayRowPosition(plotRow.ToString()));
                }
                else if (attribute == MapExporter.Cycle)
                {
                    // Ids above 1000 are split by thousands into cycle and subsample; for example,
                    // 2003 becomes "2.3".
                    if(cycle > 1000)
                    {
                        var subSample = (cycle % 1000);
                        var mainCycle = (cycle - subSample)/1000;
                        fields.Add($"{mainCycle}.{subSample}");
                    }
                    else if (dataPosition.SubCycle > 0)
                    {
                        fields.Add($"{dataPosition.Cycle}.{dataPosition.SubCycle}");
                    }
                    else
                    {
                        // Cycle 0 is the total line and is labelled T.
                        fields.Add(cycle == 0 ? "T" : cycle.ToString());
                    }
                }
                else if (attribute == MapExporter.HarvestSequenceNumber)
                {
                    // The harvest sequence from navigation storage wins. The plot's own
                    // HarvestSequenceNumber is used only when storage has none and that number is
                    // positive; otherwise the field is empty. This branch sits before the general
                    // "_Seq#" name test.
                    var harvestNumber = storage.GetSequenceNumber(key, NavigationOrder.Harvest);
                    if(!harvestNumber.HasValue)
                    {
                        var plot = storage.GetPlot(key);
                        if (plot != null && plot.HarvestSequenceNumber > 0)
                            harvestNumber = plot.HarvestSequenceNumber;
                    }

                    fields.Add(harvestNumber == null ? string.Empty : harvestNumber.ToString());
                }
                else if (attribute.Name.Contains("_Seq#"))
                {
                    // The name minus the marker must match a NavigationOrder member exactly, case
                    // included, or Enum.Parse throws ArgumentException and the line fails.
                    var navOrder = (NavigationOrder) Enum.Parse(typeof(NavigationOrder), attribute.Name.Replace("_Seq#", string.Empty));
                    var seqNumber = storage.GetSequenceNumber(key, navOrder);
                    fields.Add(seqNumber == null ? string.Empty : seqNumber.ToString());
                }
                else if (attribute == SpatialAttribute.QuickNote)
                {
                    // Quick notes appear only on cycle and other rows; any other row type gets an
                    // empty field so the columns stay aligned.
                    if (dataPosition.RowType != RowDataType.Cycle && dataPosition.RowType != RowDataType.Other)
                    {
                        fields.Add(string.Empty);
                        continue;
                    }

                    var quickNote = storage.GetQuickNote(key);
                    if (!string.IsNullOrEmpty(quickNote))
                        hasDataForExport = true;
                    fields.Add(quickNote ?? string.Empty);
                }
                else if (attribute == SpatialAttribute.CollectionDate)
                {
                    // A collection timestamp counts as export data, so a position with one yields
                    // a line even when its trait fields are empty.
                    var collectionDate = GetCollectionTimestamp(dataPosition, storage, exportAttributes);
                    if (!string.IsNullOrWhiteSpace(collectionDate))
                        hasDataForExport = true;
                    fields.Add(collectionDate);
                }
                else
                {
                    switch (attribute.SpatialAttributeType)
                    {
                        case SpatialAttributeType.Identifier:
                            // Identifiers fill their column but do not set hasDataForExport.
                            fields.Add(GetIdentifierData(plotRange, plotRow, (Identifier)attribute.Attribute, displayConverter, storage));
                            break;
                        case SpatialAttributeType.Trait:
                            // The subsample-adjusted cycle is passed here, and reading visible
                            // trait data marks it as exported in storage as a side effect.
                            var data = ExportTraitData(key, cycle, (Trait)attribute.Attribute, storage, ExportingCycleDataRows, Logger);

                            if (!string.IsNullOrEmpty(data))
                                hasDataForExport = true;
                            fields.Add(data);
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }

            return hasDataForExport ? fields : null;
        }

        /// <summary>
        /// Uses the timestamp of the first matching trait record. When the plot has grain gauge
        /// data, that is the first Weight, SubSampleWeight or HopperWeight trait in export order
        /// that has data; failing that, it is the first visible trait with data. The result is a
        /// current-culture short date plus long time, or empty when nothing matches.
        /// </summary>
        protected static string GetCollectionTimestamp(MapRowDataPosition position, IMapStorage storage, IReadOnlyList<SpatialAttribute> exportAttributes)
        {
            TraitData matchedData = null;
            if (storage.HasAnyGrainGageData(position.Key))
            {
                foreach (var attribute in exportAttributes)
                {
                    if (attribute.Attribute is Trait trait)
                    {
                        if (trait.Name.Equals("Weight") || trait.Name.Equals("SubSampleWeight") || trait.Name.Equals("HopperWeight"))
                        {
                            matchedData = GetTraitData(position, storage, trait);
                            if (matchedData != null)
                                break;
                        }
                    }
                }
            }

            //No bags were used, but trait data was stored
            if(matchedData == null)
            {
                // This fallback also runs when grain gauge data exists but none of the weight
                // traits had a record.
                foreach (var attribute in exportAttributes)
                {
                    if (attribute.Attribute is Trait trait && !trait.Hidden)
                    {
                        matchedData = GetTraitData(position, storage, trait);
                        if (matchedData != null)
                            break;
                    }
                }
            }

            if (matchedData != null)
                return matchedData.TimeStamp.ToShortDateString() + " " + matchedData.TimeStamp.ToLongTimeString();
            return string.Empty;
        }

        /// <summary>
        /// Cycle and subcycle lines read with the combined subsample cycle id; the total line uses
        /// the lookup without a cycle. The rep id comes from the trait's display name.
        /// </summary>
        private static TraitData GetTraitData(MapRowDataPosition position, IMapStorage storage, Trait trait)
        {
            TraitData data;
            if (position.Cycle > 0 || position.SubCycle > 0)
            {
                var cycle = ReservedSettings.GetSubSampleCycleId(position.Cycle, position.SubCycle);
                data = storage.GetTraitData(new TraitDataKey(trait.Name, GetRepId(trait), position.Key), cycle);
            }
            else
            {
                data = storage.GetTraitData(new TraitDataKey(trait.Name, GetRepId(trait), position.Key));
            }

            return data;
        }

        /// <summary>
        /// Takes the text after the last colon of the display name and parses it as a DateTime in
        /// the current culture, so the same display name can parse differently under different
        /// cultures. No colon, or text that does not parse, gives null.
        /// </summary>
        public static DateTime? GetRepId(Trait trait)
        {
            var lastColon = trait.DisplayName.LastIndexOf(':');
            if (lastColon == -1)
                return null;

            DateTime repId;
            if (DateTime.TryParse(trait.DisplayName.Substring(lastColon + 1, trait.DisplayName.Length - lastColon - 1), CultureInfo.CurrentCulture, DateTimeStyles.None, out repId))
            {
                return repId;
            }
            return (DateTime?)null;
        }

        /// <summary>
        /// Reads the trait value for the given cycle and formats it in display units. For the total
        /// line of a hidden trait with no stored total, when cycle rows are not exported, a plot
        /// with exactly one cycle falls back to that cycle's value; with more cycles, a warning is
        /// logged and the field stays empty.
        /// </summary>
        public static string ExportTraitData(PlotKey plotKey, int cycle, Trait trait, IMapStorage storage, bool includingCycleDataRows, ILogger logger)
        {
            var range = plotKey.PlotRange;
            var row = plotKey.PlotRow;
            var repId = GetRepId(trait);
            var traitKey = new TraitDataKey(trait.Name, repId, plotKey);

            var traitData = storage.GetTraitData(traitKey, cycle);

            if (traitData == null && trait.Hidden && cycle == 0 && !includingCycleDataRows)
            {
                var plot = storage.GetPlot(plotKey);
                if (plot != null)
                {
                    if (plot.Cycles == 1)
                    {
                        traitData = storage.GetTraitData(traitKey, 1);
                    }
                    else if (plot.Cycles > 1)
                    {
                        logger.WarnFormatted("Trait {0} has additional cycles but cycle 1 is being used for the 'total' line for {1}, {2}", trait.Name, range, row);
                    }
                }
            }

            if (traitData != null)
            {
                // Only visible traits are marked as exported; hidden traits are read without
                // changing their export state.
                if (!trait.Hidden)
                    storage.MarkTraitDataAsExported(traitKey);
                var dataValue = GetTraitData(traitData, trait, trait.DataType);
                if (!string.IsNullOrEmpty(dataValue))
                    return dataValue;
            }

            return string.Empty;
        }

        /// <summary>
        /// TestWeight, the three weight traits and Moisture use grain gauge units and formatters.
        /// Other numeric traits convert from RawUnit, or from no unit when RawUnit is null. They
        /// are then formatted with a DecimalValueFormatter built from Precision when it is
        /// positive, or with the "0.###" pattern otherwise.
        /// </summary>
        public static string GetTraitData(TraitData data, Trait trait, DataType traitDataType)
        {
            switch (traitDataType)
            {
                case DataType.Int:
                case DataType.Float:
                    switch (trait.Name)
                    {
                        case "TestWeight":
                            return DevicePropertyFormatter.GetConvertedValueAsStringInDisplayUnits(GrainGageDataUnits.TestWeightDataSourceFormatter, GrainGageDataUnits.TestWeightDataSourceUnits, data.Value);
                        case "Weight":
                        case "SubSampleWeight":
                        case "HopperWeight":
                            return DevicePropertyFormatter.GetConvertedValueAsStringInDisplayUnits(GrainGageDataUnits.WeightDataSourceFormatter, GrainGageDataUnits.WeightDataSourceUnits, data.Value);
                        case "Moisture":
                            return DevicePropertyFormatter.GetConvertedValueAsStringInDisplayUnits(GrainGageDataUnits.MoistureDataSourceFormatter, GrainGageDataUnits.MoistureDataSourceUnits, data.Value);
                        default:
                            if (trait.Precision > 0)
                            {
                                var dataFormatter = new DecimalValueFormatter(trait.Precision, trait.Precision);
                                var units = trait.RawUnit != null ? new DevicePropertyUnits(trait.RawUnit, trait.MetricUnit, trait.EnglishUnit) : new DevicePropertyUnits(JS.Common.Units.Unit.None);
                                var displayValue = DevicePropertyFormatter.GetConvertedValueInDisplayUnits(units, Convert.ToDouble(data.Value));
                                return dataFormatter.GetValueAsString(displayValue, DevicePropertyFormatter.DisplayUnits);
                            }
                            else
                            {
                                var units = trait.RawUnit != null ? new DevicePropertyUnits(trait.RawUnit, trait.MetricUnit, trait.EnglishUnit) : new DevicePropertyUnits(JS.Common.Units.Unit.None);
                                return DevicePropertyFormatter.GetConvertedValueAsStringInDisplayUnits("0.###", units, data.Value);
                            }
                    }
                case DataType.String:
                    return data.Value == null ? string.Empty : data.Value.ToString();
                case DataType.DateTime:
                    // Date values are shown as a short date only, so the time of day is dropped.
                    if (data.Value != null)
                        return ((DateTime)data.Value).ToShortDateString();
                    return string.Empty;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// StdId is computed from range and row through the display converter and is never read
        /// from storage. Other identifiers come from storage, with empty text when no record exists
        /// or the record formats to null.
        /// </summary>
        public static string GetIdentifierData(int range, int row, Identifier identifier, PhysicalToDisplayConverter displayConverter, IMapStorage storage)
        {
            var key = new PlotKey(range, row);

            //plot ID always comes from the row/ range.
            if (identifier.Name == "StdId")
            {
                return GetStandardPlotIdFromPlotKey(key, displayConverter) ?? string.Empty;
            }

            //Try getting it from storage.
            var data = storage.GetIdentifierData(new IdentifierDataKey(identifier.Name, key));
            if (data != null)
            {
                return GetIdentifierData(data, data.IdentifierType) ?? string.Empty;
            }

            return string.Empty;
        }

        /// <summary>
        /// Every supported type is rendered with the value's own ToString, so numbers and dates
        /// follow the current culture's default format; any other type throws.
        /// </summary>
        public static string GetIdentifierData(IdentifierData data, DataType identifierType)
        {
            switch (identifierType)
            {
                case DataType.Int:
                case DataType.Float:
                    return data.Value.ToString();
                case DataType.String:
                    return data.Value.ToString();
                case DataType.DateTime:
                    return data.Value.ToString();
            }
            throw new ArgumentOutOfRangeException();
        }

        /// <summary>
        /// The plot id is the converter's standard id for the position, formatted with the
        /// invariant culture so it does not change with the machine's locale.
        /// </summary>
        public static string GetStandardPlotIdFromPlotKey(PlotKey plotKey, PhysicalToDisplayConverter physicalToDisplayConverter)
        {
            var position = new PlotPosition(plotKey.PlotRange, plotKey.PlotRow);
            return physicalToDisplayConverter.CalculateStandardPlotId(position).ToString(CultureInfo.InvariantCulture);
        }
    }
}
