/*
 * Turns a parsed CSV payload into map storage. Each data row becomes a plot placed by its range
 * and row cells, and every other named cell is saved as trait data or identifier data for that
 * plot. The MapInfo overload creates the map folder and its .hmf file through the factory, and
 * deletes the file again on any failure. The other overloads write into storage the caller
 * supplies, and the task form runs on a thread-pool thread. All writes sit inside one storage
 * transaction, begun before the first row and committed after the last. Traits and identifiers are
 * created the first time a header is seen and cached on the instance, so a second import with the
 * same importer does not save them into another storage.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ELBELIA.Alta.Exceptions;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Spatial;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Storage.System;
using JS.Common;
using JS.Common.Csv;
using JS.Common.Logging;
using JS.Common.Units;

namespace ELBELIA.Alta.Map
{
    public class CsvMapImporter
    {
        /// <summary>
        /// Source of the payload, the inferred column types, the reserved trait list and the
        /// filler-candidate check.
        /// </summary>
        private readonly CsvImportAnalysis _analysis;
        private readonly ILogger _logger;
        private readonly IMapFactory _mapFactory;
        private readonly CsvPayload _payload;
        private readonly ISystemStorage _systemStorage;

        /// <summary>
        /// Maps a header to its identifier. Reserved headers are cached as null so later cells skip
        /// them without another lookup. The entry count also feeds each new identifier's SortOrder.
        /// </summary>
        private readonly Dictionary<string, Identifier> _identifiers = new Dictionary<string, Identifier>();

        /// <summary>
        /// Maps a header to its trait. This can hold null for reserved names other than Weight,
        /// Moisture and TestWeight, so those headers are rejected on every later cell without
        /// rechecking.
        /// </summary>
        private readonly Dictionary<string, Trait> _traits = new Dictionary<string, Trait>();


        /// <summary>
        /// For imports into a map the caller creates; only the storage overload of Import can be used.
        /// </summary>
        public CsvMapImporter(CsvImportAnalysis analysis, ILogger logger)
            : this(analysis, null, null, logger)
        {
        }

        /// <summary>
        /// Adapts a Microsoft.Extensions logger and, like the two-argument form, leaves the system
        /// storage and map factory null.
        /// </summary>
        public CsvMapImporter(CsvImportAnalysis analysis, Microsoft.Extensions.Logging.ILogger<CsvMapImporter> logger)
            : this(analysis, new Logging.MicrosoftLoggerAdapter(logger))
        {
        }

        public CsvMapImporter(CsvImportAnalysis analysis, ISystemStorage systemStorage, IMapFactory mapFactory, ILogger logger)

        {
            // Header and data rows are read from this payload for the whole import.
            _payload = analysis.Payload;
            _analysis = analysis;
            _systemStorage = systemStorage;
            _mapFactory = mapFactory;
            _logger = logger;
        }


        /// <summary>
        /// Raised after every payload row, including skipped ones, and once more at the end with
        /// the full count.
        /// </summary>
        public event EventHandler<ProgressEventArgs> ProgressChanged;


        /// <summary>
        /// Refuses to overwrite: the IOException for an existing .hmf file is thrown before any
        /// storage is created. An existing folder only produces a warning.
        /// </summary>
        public void Import(MapInfo mapInfo, string rangeColumn, string rowColumn, CancellationToken token,
                           IList<string> traitColumns = null)
        {
            _logger.DebugFormatted("Beginning map import {0}", mapInfo.Name);
            // The map lives at MapsDataRoot/<name>/<name>.hmf.
            var mapInfoDir = Path.Combine(Locations.MapsDataRoot, mapInfo.Name);


            if (!Directory.Exists(mapInfoDir))
            {
                Directory.CreateDirectory(mapInfoDir);
            }
            else
            {
                _logger.WarnFormatted("Map folder {0} existed previously", mapInfoDir);
            }

            var mapPath = Path.Combine(mapInfoDir, $"{mapInfo.Name}.hmf");

            if (File.Exists(mapPath))
            {
                throw new IOException(string.Format(Resource.Map_at_location__0__already_exists, mapPath));
            }


            try
            {
                // A token already cancelled stops the import here, before CreateMap makes any
                // file.
                token.ThrowIfCancellationRequested();
                // An exception thrown inside this block leaves the using first, so the storage is
                // disposed before the catch below deletes its file.
                using (var mapStorage = _mapFactory.CreateMap(mapInfo, mapPath))
                {
                    Import(mapStorage, mapInfo, rangeColumn, rowColumn, token, traitColumns);
                }
            }
            catch (Exception ex)
            {
                _logger.Error($"Failed to import map {mapInfo.Name}", ex);
                // Cancellation and any other failure remove the partly written map file and then
                // rethrow. The folder created above is left in place.
                if (File.Exists(mapPath))
                {
                    File.Delete(mapPath);
                }

                throw;
            }

            // The system store lists map files from their folder, so the new file needs no entry.
        }


        public event EventHandler<CsvPayloadImportError> ImportError;


        public void Import(IMapStorage mapStorage, string rangeColumn, string rowColumn, CancellationToken token, IList<string> traitColumnNames)
        {
            // Takes the map info from the storage itself instead of from the caller.
            Import(mapStorage, mapStorage.GetMapInfo(), rangeColumn, rowColumn, token, traitColumnNames);
        }

        /// <summary>
        /// The program's form: imports into the new map's storage off the calling thread, reporting
        /// progress to the notifier and stopping when its token is cancelled.
        /// </summary>
        public Task Import(IGeoMapStorage mapStorage, string rangeColumn, string rowColumn, DorneBex.Mvvm.IProgressNotifier progressNotifier, IList<string> traitColumnNames)
        {
            // Values from ProgressEventArgs.ProgressPercent are divided by 100 to form the ratio
            // passed to Progress.FromRatio. A handler is added each time this method is called.
            ProgressChanged += (_, args) => progressNotifier.UpdateProgress(DorneBex.Mvvm.Progress.FromRatio(args.ProgressPercent / 100));
            // Runs the synchronous import on the thread pool, so both events fire on that thread
            // rather than the caller's.
            return Task.Run(() => Import(mapStorage.AsMapStorage(), rangeColumn, rowColumn, progressNotifier.CancellationToken, traitColumnNames));
        }

        public void Import(IMapStorage mapStorage, MapInfo mapInfo, string rangeColumn, string rowColumn,
                           CancellationToken token, IList<string> traitColumnNames)
        {
            // Built without a sub-map, so display range and row text are converted against the
            // whole map.
            var converter = new PhysicalToDisplayConverter(mapInfo, null);
            // Nothing in this method commits early. An exception that escapes the row loop, such
            // as cancellation or a format error, means CommitTransaction below is never reached.
            mapStorage.BeginTransaction();
            // Both column positions are looked up once in the header and reused for every row.
            var rangePosition = _payload.Header.IndexOf(rangeColumn);
            var rowPosition = _payload.Header.IndexOf(rowColumn);
            // One string identifier keyed "RangeRow" holds each plot's position as it should be
            // shown. Its display name joins the two column names, for example "Range, Row".
            var rangeRow = new Identifier("RangeRow", DataType.String)
            {
                DisplayName = string.Format(CultureInfo.CurrentCulture, "{0}, {1}", rangeColumn.Trim(), rowColumn.Trim())
            };
            mapStorage.SaveIdentifier(rangeRow);
            // Enumerates the data once up front only to get the total for progress reports.
            var numRows = _payload.Data.Count();
            var rowCount = 0;


            var stopWatch = Stopwatch.StartNew();

            foreach (var row in _payload.Data)
            {
                try
                {
                    // An all-empty row is skipped silently. Because continue still runs the
                    // finally below, it is counted for progress.
                    if (row.All(string.IsNullOrEmpty))
                    {
                        continue;
                    }

                    // A row too short to reach the range or row cell is reported and skipped. The
                    // reported column is the range position when that one is missing. rowCount + 2
                    // turns the zero-based data index into a line number counting the header, so
                    // the first data row is reported as 2.
                    if (rangePosition >= row.Count || rowPosition >= row.Count)
                    {
                        var message = string.Format(Resource.FailedToImportRangeRowData, rowCount + 2, mapInfo.Name);
                        _logger.WarnFormatted(message);
                        RaiseImportErrorReceived(new CsvPayloadImportError(row, _payload.Header,
                                                                           (rangePosition >= row.Count ? rangePosition : rowPosition),
                                                                           message, true));
                        continue;
                    }

                    // CreatePlot saves the plot right away and returns null only when the
                    // converter rejects the position.
                    var plot = CreatePlot(mapStorage, row[rangePosition], row[rowPosition], converter);


                    // An unplaceable position is reported against column 0. Cancellation is
                    // checked here because this path never reaches the per-cell checks.
                    if (plot == null)
                    {
                        var error = string.Format(Resource.FailedToImportPlotRow, rowCount + 2, row[rangePosition], row[rowPosition]);
                        RaiseImportErrorReceived(new CsvPayloadImportError(row, _payload.Header, 0,
                            error, true));
                        token.ThrowIfCancellationRequested();
                        continue;
                    }

                    // The RangeRow value is keyed by the plot's physical position, not by the text
                    // typed in the file.
                    var partialRow = new IdentifierDataKey("RangeRow", new PlotKey(plot.Position.Range, plot.Position.Row));

                    // Filler rows keep the text as typed. Only four-row maps get a RangeRow value
                    // for other rows; for other map types, non-filler rows store none.
                    if (PhysicalToDisplayConverter.IsFiller(row[rowPosition]))
                    {
                        var displayRangeRow = $"{row[rangePosition].Trim()}, {row[rowPosition].Trim()}";
                        mapStorage.SaveIdentifierData(displayRangeRow, partialRow);
                    }
                    else if (mapInfo.MapType == MapType.FourRow)
                    {
                        // On an even physical row, range "5" and row "3" are shown as "5, 3x".
                        if (plot.Key.PlotRow % 2 == 0)
                        {
                            //Make sure the odd row ends with x just like the import code did it.
                            var displayRangeRow = $"{row[rangePosition].Trim()}, {row[rowPosition].Trim()}{"x"}";
                            mapStorage.SaveIdentifierData(displayRangeRow, partialRow);
                        }
                        else
                        {
                            // On an odd physical row the plain text is stored. Unless the row
                            // column is a filler candidate, a second plot is then created from the
                            // row text plus "x" and labelled with the x suffix, so "5, 3" also
                            // yields a plot shown as "5, 3x".
                            var displayRangeRow = $"{row[rangePosition].Trim()}, {row[rowPosition].Trim()}";
                            mapStorage.SaveIdentifierData(displayRangeRow, partialRow);
                            //Create a fake "x" row.
                            if (!_analysis.IsFillerCandidate(rowColumn))
                            {

                                var virtualPlot = CreatePlot(mapStorage, row[rangePosition], row[rowPosition] + "x", converter);
                                displayRangeRow = $"{row[rangePosition].Trim()}, {row[rowPosition].Trim()}{"x"}";
                                mapStorage.SaveIdentifierData(displayRangeRow,
                                                              new IdentifierDataKey("RangeRow",
                                                                                    virtualPlot.Key));
                            }
                        }
                    }

                    // Cell index matched against the header. It is incremented in finally so that
                    // each continue still advances it.
                    var columnCount = 0;
                    foreach (var currentValue in row)
                    {
                        // Cancellation is checked once per cell, so a long row stops promptly.
                        token.ThrowIfCancellationRequested();
                        try
                        {
                            // These two cells were already used as the plot position.
                            if (columnCount == rangePosition || columnCount == rowPosition)
                            {
                                continue;
                            }
                            // Cells past the end of the header have no name and are dropped.
                            if (columnCount >= _payload.Header.Count)
                            {
                                continue;
                            }
                            var currentHeader = _payload.Header[columnCount];
                            // An unnamed column is dropped, with a warning only when its cell
                            // holds something.
                            if (string.IsNullOrEmpty(currentHeader))
                            {
                                if (!string.IsNullOrEmpty(currentValue))
                                {
                                    _logger.WarnFormatted("Column at index {0} does not have a name so data {1} will not be imported", columnCount, currentValue);
                                }
                                continue;
                            }

                            // Headers chosen as traits go to trait data. Headers in the reserved
                            // trait list but not chosen are dropped, and all other headers become
                            // identifier data.
                            if (traitColumnNames != null && traitColumnNames.Contains(currentHeader))
                            {

                                ImportTraitData(mapStorage, plot, currentHeader, currentValue);

                            }
                            else if (!_analysis.ReservedTraitList.Contains(currentHeader))
                            {
                                ImportIdentifierData(mapStorage, plot, currentHeader, currentValue);
                            }

                        }
                        catch (ImportFormatException ex)
                        {
                            // Adds the location to the message. col is the zero-based cell index,
                            // and the new exception carries the original inner exception rather
                            // than ex.
                            throw new ImportFormatException($@"{ex.Message} \r\n(row {rowCount + 2}, col {columnCount})", ex.InnerException);
                        }
                        finally
                        {
                            columnCount++;
                        }
                    }
                }
                finally
                {
                    // Runs for every row, including skipped rows and a row whose exception
                    // escapes, so progress advances once per payload row.
                    rowCount++;
                    RaiseProgressChanged(new ProgressEventArgs(rowCount, numRows));
                    stopWatch.Restart();
                }
            }

            // Commits only after every row has been processed.
            mapStorage.CommitTransaction();
            _logger.InfoFormatted("Took {0} ms to import {1}", stopWatch.ElapsedMilliseconds, mapInfo.Name);

            // A final report at numRows of numRows marks the import complete.
            RaiseProgressChanged(new ProgressEventArgs(numRows, numRows));
        }

        /// <summary>
        /// Converts display range and row text to physical positions, marks filler rows, and saves
        /// the plot. Only PlotPositionException is turned into a null result; any other exception
        /// propagates to the row loop.
        /// </summary>
        private Plot CreatePlot(IMapStorage mapStorage, string displayRange, string displayRow, PhysicalToDisplayConverter converter)
        {
            try
            {
                var range = converter.CalculatePhysicalRangePosition(displayRange);
                var row = converter.CalculatePhysicalRowPosition(displayRow);
                var plot = new Plot(new PlotPosition(range, row));
                // Filler status comes from the display row text alone.
                if (PhysicalToDisplayConverter.IsFiller(displayRow))
                {
                    plot.Status = PlotStatus.Filler;
                }

                mapStorage.SavePlot(plot);
                return plot;
            }
            catch (PlotPositionException ex)
            {
                _logger.WarnFormatted("Failed to created plot from range: {0} row: {1}. {2}", displayRange, displayRow, ex);
                return null;
            }
        }


        private void ImportTraitData(IMapStorage mapStorage, Plot plot, string currentHeader, string value)
        {
            // Any plot that receives a trait column becomes Active. A harvest sequence number is
            // assigned when the current one is 0, and this happens before the value is looked at,
            // even for an empty cell.
            plot.Status = PlotStatus.Active;
            if (plot.HarvestSequenceNumber == 0)
            {
                mapStorage.SetSequenceNumber(plot, NavigationOrder.Harvest);
            }
            mapStorage.SavePlot(plot);
            // The "__QuickNote" column stores a quick note, not a trait. Empty cells are ignored
            // and no trait is created for this header.
            if (currentHeader == "__QuickNote")
            {
                if (!string.IsNullOrEmpty(value))
                {
                    mapStorage.SaveQuickNote(value, plot.Key);
                }
                return;
            }

            // May return a cached null for a reserved name that has no matching trait.
            var trait = GetOrCreateTrait(currentHeader, mapStorage);

            if (trait == null)
            {
                _logger.WarnFormatted("Failed to import {0}:{1} as a trait because no trait could be created", currentHeader, value);
                return;
            }
            try
            {
                switch (trait.DataType)
                {
                    // Unlike identifiers, empty trait cells are stored as a value: 0, 0.0 or
                    // default(DateTime) rather than skipped.
                    case DataType.Int:
                        // The value is parsed as an int, so a cell like "3.5" fails.
                        int intValue = string.IsNullOrEmpty(value)
                                       ? 0
                                       : int.Parse(value, CultureInfo.CurrentCulture);
                        mapStorage.SaveTraitData(intValue, new TraitDataKey(trait.Name, plot.Key));
                        break;
                    case DataType.Float:
                        var floatValue = string.IsNullOrEmpty(value)
                                         ? 0.0
                                         : double.Parse(value, CultureInfo.CurrentCulture);

                        //Since these traits are in reserved traits and are the same trait they should be converted automatically from the display converter
                        if ("Weight".Equals(trait.Name))
                        {
                            // The cell is read as pounds and stored as grams, so 1 lb is stored as
                            // about 453.6 g.
                            floatValue = UnitConverter.ConvertValue(floatValue, Unit.Pounds, Unit.Grams);
                        }
                        else if ("TestWeight".Equals(trait.Name))
                        {
                            // Read as pounds per bushel and stored as kilograms per hectolitre.
                            floatValue = UnitConverter.ConvertValue(floatValue, Unit.PoundsPerBushel, Unit.KilogramsPerHectoliter);
                        }

                        mapStorage.SaveTraitData(floatValue, new TraitDataKey(trait.Name, plot.Key));
                        break;
                    case DataType.String:
                        // Stored even when empty.
                        mapStorage.SaveTraitData(value, new TraitDataKey(trait.Name, plot.Key));
                        break;
                    case DataType.DateTime:
                        var dateTimeValue = string.IsNullOrEmpty(value) ? new DateTime() : DateTime.Parse(value, CultureInfo.CurrentCulture);
                        mapStorage.SaveTraitData(dateTimeValue, new TraitDataKey(trait.Name, plot.Key));
                        break;

                    default:
                        // A data type outside these four stops the import.
                        throw new ArgumentOutOfRangeException();
                }
            }
            catch (Exception ex)
            {
                // Parse failures here are FormatException, not ImportFormatException, so they pass
                // the per-cell catch in Import without a row and column being added.
                _logger.Error(ex.Message, ex);
                throw;
            }
        }

        private void ImportIdentifierData(IMapStorage mapStorage, Plot currentPlot, string currentHeader, string value)
        {
            // Null means the header is a reserved identifier, and its cell is dropped.
            var identifier = GetOrCreateIdentifier(currentHeader, mapStorage);
            if (identifier == null)
            {
                return;
            }

            switch (identifier.DataType)
            {
                case DataType.Int:
                    // Empty Int, Float and DateTime cells store nothing. A parse failure becomes
                    // ImportFormatException, and the caller adds the row and column to it.
                    if (!string.IsNullOrEmpty(value))
                    {
                        try
                        {
                            var intValue = int.Parse(value, CultureInfo.CurrentCulture);
                            mapStorage.SaveIdentifierData(intValue, new IdentifierDataKey(identifier.Name, currentPlot.Key));
                        }
                        catch (FormatException ex)
                        {
                            throw new ImportFormatException(string.Format(Resource.CsvMapImporter_ImportIdentifierData_Value_for_import___0___not_in_correct_format_for_identifier_type__Int, value), ex);
                        }
                    }

                    break;
                case DataType.Float:
                    if (!string.IsNullOrEmpty(value))
                    {
                        try
                        {
                            // Parsed as float and then widened, so "0.1" is stored as about
                            // 0.10000000149 rather than exactly 0.1.
                            var floatValue = float.Parse(value, CultureInfo.CurrentCulture);
                            mapStorage.SaveIdentifierData((double)floatValue, new IdentifierDataKey(identifier.Name, currentPlot.Key));
                        }
                        catch (FormatException ex)
                        {
                            throw new ImportFormatException(string.Format(Resource.CsvMapImporter_ImportIdentifierData_Value_for_import___0___not_in_correct_format_for_identifier_type__Float, value), ex);
                        }
                    }
                    break;
                case DataType.String:
                    // Stored even when the cell is empty.
                    mapStorage.SaveIdentifierData(value, new IdentifierDataKey(identifier.Name, currentPlot.Key));
                    break;
                case DataType.DateTime:
                    if (!string.IsNullOrEmpty(value))
                    {
                        //Parsed in two ways because files use either DD/MM/YYYY or DD/MM/YYYY:HH:mm:ss
                        var dateTimeValue = new DateTime();
                        // "01/02/2020:10:30:00" splits into six parts, read as day 1, month 2,
                        // year 2020, 10:30:00. With four or five parts, the missing minutes or
                        // seconds are read as 0.
                        var timeValue = value.Split(new[] { '/', ':' });
                        // Only FormatException falls back to DateTime.Parse. Numeric parts out of
                        // range, such as month 25 in "1/25/2020:10", make the DateTime constructor
                        // throw instead.
                        if (timeValue.Length > 3)
                        {
                            try
                            {
                                dateTimeValue = new DateTime(Convert.ToInt32(timeValue[2], CultureInfo.CurrentCulture),
                                                             Convert.ToInt32(timeValue[1], CultureInfo.CurrentCulture),
                                                             Convert.ToInt32(timeValue[0], CultureInfo.CurrentCulture),
                                                             Convert.ToInt32(timeValue[3], CultureInfo.CurrentCulture),
                                                             timeValue.Length > 4 ? Convert.ToInt32(timeValue[4], CultureInfo.CurrentCulture) : 0,
                                                             timeValue.Length > 5 ? Convert.ToInt32(timeValue[5], CultureInfo.CurrentCulture) : 0);
                            }
                            catch (FormatException)
                            {
                                // The fallback parses with the current culture, and its own
                                // failure is not wrapped as ImportFormatException.
                                dateTimeValue = DateTime.Parse(value);
                            }
                        }
                        else if (timeValue.Length > 2)
                        {
                            try
                            {
                                dateTimeValue = new DateTime(Convert.ToInt32(timeValue[2], CultureInfo.CurrentCulture),
                                                             Convert.ToInt32(timeValue[1], CultureInfo.CurrentCulture),
                                                             Convert.ToInt32(timeValue[0], CultureInfo.CurrentCulture));
                            }
                            catch (FormatException)
                            {
                                dateTimeValue = DateTime.Parse(value);
                            }
                        }
                        else
                        {
                            // Text with no '/' or ':', such as "2020-12-25", splits into one part
                            // and is parsed whole with the current culture.
                            dateTimeValue = DateTime.Parse(value);
                        }

                        mapStorage.SaveIdentifierData(dateTimeValue, new IdentifierDataKey(identifier.Name, currentPlot.Key));
                        // This break sits inside the non-empty branch; empty dates reach the break
                        // below without storing anything.
                        break;
                    }

                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }


        /// <summary>
        /// Looks in the cache first. Reserved names map to the shared ReservedTraits instances,
        /// matched without regard to case. Any other header becomes a new trait typed by the
        /// analysis, and each new trait is saved to storage once.
        /// </summary>
        private Trait GetOrCreateTrait(string currentHeader, ITraitStorage storage)
        {
            if (_traits.ContainsKey(currentHeader))
            {
                return _traits[currentHeader];
            }
            Trait trait;
            DataType dataType;

            // The TestWeight trait's display name is accepted as well as the reserved names.
            if (ReservedTraits.IsReservedTraitName(currentHeader) || currentHeader == ReservedTraits.TestWeightTrait.DisplayName)
            {
                // Although the spelling case of reserved traits doesn't not need to match, we do want to ensure that the
                // case matches the one we're using for "Weight", "Moisture", "TestWeight".
                var reservedTraitNameUpper = currentHeader.ToUpperInvariant();
                if (reservedTraitNameUpper == "Weight".ToUpperInvariant())
                {
                    trait = ReservedTraits.WeightTrait;
                }
                else if (reservedTraitNameUpper == "Moisture".ToUpperInvariant())
                {
                    trait = ReservedTraits.MoistureTrait;
                }
                else if (reservedTraitNameUpper == "TestWeight".ToUpperInvariant() || currentHeader == ReservedTraits.TestWeightTrait.DisplayName)
                {
                    trait = ReservedTraits.TestWeightTrait;
                }
                else
                {
                    trait = null;
                }

                if (trait != null)
                {
                    storage.SaveTrait(trait);
                }

                // Null is cached too, so later cells with this header return null straight away.
                _traits.Add(currentHeader, trait);
                return trait;
            }
            // The trait type comes from what the analysis inferred for the column.
            dataType = _analysis.GetHeaderType(currentHeader);
            trait = new Trait(currentHeader, dataType);
            _traits.Add(currentHeader, trait);
            storage.SaveTrait(trait);
            return trait;
        }

        private Identifier GetOrCreateIdentifier(string currentHeader, IMapStorage storage)
        {
            if (_identifiers.ContainsKey(currentHeader))
            {
                return _identifiers[currentHeader];
            }
            // Reserved identifier headers are remembered as null and never saved.
            if (ReservedIdentifiers.IsReserved(currentHeader))
            {
                _identifiers.Add(currentHeader, null);
                return null;
            }

            var dataType = _analysis.GetHeaderType(currentHeader);
            // SortOrder counts every cached header, null entries included. After one reserved
            // header and one identifier, the next identifier gets SortOrder 3.
            var identifier = new Identifier(currentHeader, dataType) { SortOrder = _identifiers.Count + 1 };
            _identifiers.Add(currentHeader, identifier);
            storage.SaveIdentifier(identifier);
            return identifier;
        }

        /// <summary>
        /// Invoked on whichever thread runs the import.
        /// </summary>
        protected virtual void RaiseProgressChanged(ProgressEventArgs e)
        {
            ProgressChanged?.Invoke(this, e);
        }

        protected virtual void RaiseImportErrorReceived(CsvPayloadImportError e)
        {
            ImportError?.Invoke(this, e);
        }
    }
}
