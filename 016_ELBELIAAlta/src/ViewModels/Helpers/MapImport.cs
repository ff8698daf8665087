/*
 * Imports a field map into map storage, either from CSV content supplied by CsvExtraction with one
 * plot per row, or from a plain text file that lays plots out as a grid. Callers set Type, then
 * ImportFile, whose extension is checked against Type, and optionally MapName and MapDescription.
 * GetImportFileInfo then reads headers and lines, infers trait types from the cell contents, picks
 * the range and row columns and builds MapInfo. ImportRangeRow or ImportTwoDimensionalMap writes
 * identifiers, traits, plots and their values inside a storage transaction, reporting progress and
 * honouring the notifier's cancellation token. The parsed lines, headers, column indices and
 * distinct range and row lists are instance state shared by these steps: ImportRangeRow needs
 * GetImportFileInfo to have run first, while ImportTwoDimensionalMap builds its own state when
 * headers are missing.
 */
using AsyncAwaitBestPractices;
using DorneBex.Core.Csv;
using JS.Common.Units;
using DorneBex.Mvvm;
using ELBELIA.Alta.Exceptions;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Storage.Map;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace ELBELIA.Alta.ViewModels.Helpers
{
    /// <summary>
    /// One instance carries one import through its steps; the fields below are filled by
    /// GetImportFileInfo and read by the import methods.
    /// </summary>
    public class MapImport
    {
        public const string RangeRowFileExtension = ".csv";
        public const string TwoDimensionalFileExtension = ".txt";
        /// <summary>
        /// Supplies the parsed CSV header and data rows for RangeRow imports; it is null when the
        /// logger-only constructor is used.
        /// </summary>
        private readonly CsvExtraction _csvExtraction;
        private readonly ILogger _logger;

        /// <summary>
        /// Lines of a two-dimensional file after cleanup, reversed so that index 0 is range 1; each
        /// line holds space-separated plots.
        /// </summary>
        private List<string> _2DLines;
        private string _importFile;
        /// <summary>
        /// Data rows of the CSV payload, one list of cell strings per row, aligned with Headers by
        /// column index.
        /// </summary>
        private IList<IList<string>> _lines;
        /// <summary>
        /// Column index of the range values, both in Headers and in each line; it starts at 0 and
        /// is set by SelectedRange and by the scan in CreateMapInfoFromFile.
        /// </summary>
        private int _rangeIndex;
        /// <summary>
        /// Distinct range values from the parsable lines, kept sorted; they give the map size, the
        /// start position and the increment.
        /// </summary>
        private List<int> _rangesList;
        private int _rowIndex;
        private List<int> _rowsList;
        /// <summary>
        /// Inferred traits: one per header column for CSV imports, or Range, Row and each Id column
        /// for 2D imports.
        /// </summary>
        public List<Trait> TraitList;

        /// <summary>
        /// Used to temporarily hold the description while Excel is closed.
        /// MapInfo is not set until all of the data is imported
        /// </summary>
        private string _mapDescription;

        private MapInfo _mapInfo;

        /// <summary>
        /// Defaults to a RangeRow import and to the current culture's list separator, which the 2D
        /// path uses to split each plot into identifier values.
        /// </summary>
        public MapImport(CsvExtraction csvExtraction, ILogger<MapImport> logger)
        {
            _csvExtraction = csvExtraction;
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            Type = ImportType.RangeRow;
            Separator = CultureInfo.CurrentCulture.TextInfo.ListSeparator;
        }

        /// <summary>
        /// Leaves no CsvExtraction, so RangeRow imports, which read it in GetImportTraitInfo, need
        /// the other constructor.
        /// </summary>
        public MapImport(ILogger<MapImport> logger)
          : this(null, logger)
        {
        }

        /// <summary>
        /// MasterTraits follows the CSV extension rule, but GetImportFileInfo reads nothing for it.
        /// </summary>
        public enum ImportType
        {
            RangeRow = 0,
            TwoDimensional = 1,
            MasterTraits = 2,
        }

        /// <summary>
        /// Column names: the CSV header for RangeRow, or Range, Row and generated "Id n" names for
        /// 2D files. It stays null until GetImportFileInfo or the 2D setup runs.
        /// </summary>
        public List<string> Headers { get; private set; }

        public string ImportFile
        {
            get => _importFile;
            set
            {
                // The checks use Type at the moment of assignment, so Type must be set before
                // ImportFile. Lowercasing makes the extension match case-insensitive, so DATA.CSV
                // is accepted for RangeRow.
                if (!value.ToLowerInvariant().EndsWith(RangeRowFileExtension) &&
                    (Type == ImportType.RangeRow || Type == ImportType.MasterTraits))
                {
                    throw new BadFileTypeException(Properties.Resource.MapImport_ImportFile_File_type_not_of_type_CSV);
                }

                if (!value.ToLowerInvariant().EndsWith(TwoDimensionalFileExtension) &&
                    ImportType.TwoDimensional == Type)
                {
                    throw new BadFileTypeException(Properties.Resource.MapImport_ImportFile_File_Type_not_of_type_TXT);
                }

                _importFile = value;
                // Existence is checked after the extension, so a wrong extension is reported even
                // when the file is missing.
                if (!File.Exists(_importFile))
                {
                    throw new FileNotFoundException(string.Format(CultureInfo.InvariantCulture,
                      Properties.Resource.MapImport_ImportFile_FromFile__0___not_found, _importFile));
                }
            }
        }

        /// <summary>
        ///   If available, contains the master traits
        /// </summary>
        public List<Trait> IntTraitList => TraitList?.FindAll(t => t.DataType == DataType.Int);

        /// <summary>
        /// Kept apart from MapInfo because several steps rebuild MapInfo. The setter pushes the
        /// text into any current MapInfo, and the MapInfo getter copies it back on each read.
        /// </summary>
        public string MapDescription
        {
            get => _mapDescription;
            set
            {
                _mapDescription = value;
                if (MapInfo != null)
                {
                    MapInfo.Description = value;
                }
            }
        }

        public MapInfo MapInfo
        {
            get
            {
                // Each read overwrites the stored description with MapDescription, including with
                // null when none was set.
                if (_mapInfo != null)
                {
                    _mapInfo.Description = MapDescription;
                }

                return _mapInfo;
            }
            private set => _mapInfo = value;
        }

        /// <summary>
        /// The getter indexes Headers directly, so it throws while Headers is null. The setter
        /// resolves a name in three passes: exact match, then case-insensitive equality, then
        /// case-insensitive containment, and falls back to column 0. For example, with headers
        /// Plot, RANGE_NO, Row, setting Range misses the exact and equality passes, then matches
        /// RANGE_NO by containment, giving index 1.
        /// </summary>
        public string SelectedRange
        {
            get => Headers[_rangeIndex];
            set
            {
                // Null or empty input leaves the current index unchanged.
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }

                // With no headers loaded, the value is ignored and the index stays as it was.
                if (Headers != null)
                {
                    _rangeIndex = Headers.IndexOf(value);
                    if ((_rangeIndex < 0) || (_rangeIndex > Headers.Count - 1))
                    {
                        var tempValue = Headers.FirstOrDefault(header => header.ToLowerInvariant().Equals(value.ToLowerInvariant()));
                        if (string.IsNullOrEmpty(tempValue))
                        {
                            tempValue = Headers.Where(header => string.Compare(header, value, StringComparison.InvariantCultureIgnoreCase) == 0 ||
                                                                header.IndexOf(value, StringComparison.InvariantCultureIgnoreCase) >= 0)
                                .FirstOrDefault();
                        }

                        // A whitespace-only match counts as none, so the index falls back to 0.
                        _rangeIndex = (!string.IsNullOrWhiteSpace(tempValue)) ? Headers.IndexOf(tempValue) : 0;
                    }
                }
            }
        }

        /// <summary>
        /// Resolves the row column the same way SelectedRange resolves the range column, with the
        /// same fallback to column 0.
        /// </summary>
        public string SelectedRow
        {
            get => Headers[_rowIndex];
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }

                if (Headers != null)
                {
                    _rowIndex = Headers.IndexOf(value);
                    if ((_rowIndex < 0) || (_rowIndex > Headers.Count - 1))
                    {
                        var tempValue = Headers.FirstOrDefault(header => header.ToLowerInvariant().Equals(value.ToLowerInvariant()));
                        if (string.IsNullOrEmpty(tempValue))
                        {
                            tempValue = Headers.Where(header => string.Compare(header, value, StringComparison.InvariantCultureIgnoreCase) == 0 ||
                                                                header.IndexOf(value, StringComparison.InvariantCultureIgnoreCase) >= 0)
                                .FirstOrDefault();
                        }

                        _rowIndex = (!string.IsNullOrWhiteSpace(tempValue)) ? Headers.IndexOf(tempValue) : 0;
                    }
                }
            }
        }

        /// <summary>
        /// Characters used to split a 2D plot cell into identifier values; each character of the
        /// string acts as a separator on its own.
        /// </summary>
        public string Separator { get; set; }

        public ImportType Type { get; set; }

        /// <summary>
        /// Required before ImportRangeRow; for 2D files it defaults to the file name without its
        /// extension.
        /// </summary>
        public string MapName { get; set; }

        /// <summary>
        /// Must run after Type and ImportFile are set. For RangeRow, the CSV is loaded and typed
        /// first so that Headers exists before the range and row names are resolved, and the column
        /// indices must exist before CreateMapInfoFromFile scans the lines. For 2D,
        /// CreateMapInfoFrom2DFile generates the headers, so the selections come after it.
        /// </summary>
        public void GetImportFileInfo()
        {
            switch (Type)
            {
                case ImportType.RangeRow:
                    GetImportTraitInfo();
                    SelectedRange = Properties.Resource.MapImport_GetImportFileInfo_Range;
                    SelectedRow = Properties.Resource.MapImport_GetImportFileInfo_Row;
                    CreateMapInfoFromFile();
                    break;
                case ImportType.TwoDimensional:
                    CreateMapInfoFrom2DFile();
                    SelectedRange = Properties.Resource.MapImport_GetImportFileInfo_Range;
                    SelectedRow = Properties.Resource.MapImport_GetImportFileInfo_Row;
                    break;
                case ImportType.MasterTraits:
                    // Do nothing as we already have the trait information
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Requires GetImportFileInfo to have run for a RangeRow file, because it reads _lines,
        /// Headers, the column indices and MapInfo. traits and identifiers may be null, in which
        /// case SetTraitsAndIdentifiers derives them from the headers. Every storage write below
        /// runs inside one transaction tied to the notifier's cancellation token.
        /// </summary>
        public async Task ImportRangeRow(IGeoMapStorage mapStorage, List<Trait> traits, List<Identifier> identifiers, IProgressNotifier progressNotifier)
        {
            if (_importFile == null)
            {
                throw new InvalidOperationException("The import file hasn't been set");
            }


            if (string.IsNullOrWhiteSpace(MapName))
            {
                throw new InvalidOperationException("The map name hasn't been set");
            }

            try
            {
                // MapInfo must be non-null here; CreateMapInfoFromFile builds it.
                MapInfo.Description = MapDescription;
                await mapStorage.DoInTransaction(async t =>
                {
                    // The display name records which columns held range and row, so columns named
                    // R and P give R,P.
                    var rangeRowIdentifier = new Identifier(
                        "RangeRow",
                        DataType.Text)
                    {
                        DisplayName = string.Format(CultureInfo.CurrentCulture,
                            "{0},{1}", SelectedRange, SelectedRow)
                    };
                    await mapStorage.SaveIdentifier(rangeRowIdentifier).ConfigureAwait(false);

                    var (combinedIdentifiers, combinedTraits) = await SetTraitsAndIdentifiers(mapStorage, identifiers, traits).ConfigureAwait(false);

                    for (var index = 0; index < _lines.Count; index++)
                    {
                        t.ThrowIfCancellationRequested();
                        // Progress is the share of lines already processed, truncated: line index
                        // 50 of 200 reports 25 percent. The last line reports just under 100 until
                        // the finally block reports completion.
                        var progress = (int)(((index + 0.0) / _lines.Count) * 100);
                        progressNotifier.UpdateProgress(Progress.FromPercentage(progress));

                        var currentLine = _lines[index].ToArray();
                        // Lines whose cells are all null or empty, or whose range or row does not
                        // parse (as sizing skips them), are skipped whole, so no plot, RangeRow
                        // entry or data is written for them.
                        var allEmpty = currentLine.All(string.IsNullOrEmpty);
                        if (!allEmpty && int.TryParse(currentLine[_rangeIndex], out _) && int.TryParse(currentLine[_rowIndex], out _))
                        {
                            // CreatePlot converts the file's range and row into the plot's
                            // physical position, so the keys below use that position rather than
                            // the numbers in the file.
                            var currentPlot = await CreatePlot(mapStorage, currentLine).ConfigureAwait(false);
                            var key = new IdentifierDataKey("RangeRow",
                                new PlotKey(currentPlot.Position.Range, currentPlot.Position.Row));
                            // Each imported plot gets an empty RangeRow identifier entry.
                            await mapStorage.SaveIdentifierData(string.Empty, key).ConfigureAwait(false);

                            foreach (var currentIdentifier in combinedIdentifiers)
                            {
                                // Identifier columns are located by exact header name. Range and
                                // row columns are never written as identifier data, and cells past
                                // the end of a short line are skipped.
                                var currentIndex = Headers.IndexOf(currentIdentifier.Name);

                                if (currentIndex != _rangeIndex && currentIndex != _rowIndex &&
                                    currentIndex <= currentLine.Length - 1)
                                {
                                    var data = currentLine[currentIndex];
                                    await ImportIdentifierData(mapStorage, currentIdentifier, currentPlot.Position,
                                        data).ConfigureAwait(false);
                                }
                            }


                            foreach (var currentTrait in combinedTraits)
                            {
                                // Traits are matched by exact header name. As with identifiers,
                                // a trait with no column, or a cell past the end of a short line,
                                // is skipped instead of read.
                                var traitIndex = Headers.IndexOf(currentTrait.Name);

                                if (traitIndex >= 0 && traitIndex != _rangeIndex && traitIndex != _rowIndex &&
                                    traitIndex <= currentLine.Length - 1)
                                {
                                    var data = currentLine[traitIndex];
                                    await ImportTraitData(mapStorage, currentPlot.Position, currentTrait, data)
                                        .ConfigureAwait(false);
                                }
                            }
                        }
                    }
                }, cancellationToken: progressNotifier.CancellationToken).ConfigureAwait(false);
            }
            finally
            {
                // Runs even when the import throws or is cancelled, so the progress display always
                // reaches its end.
                progressNotifier.UpdateProgress(Progress.Complete);
            }
        }

        /// <summary>
        /// Forces Type to TwoDimensional and, if GetImportFileInfo has not run, builds Headers and
        /// the lines from the file. Each generated Id column becomes a Text identifier, each stored
        /// line becomes a range, and each space-separated cell becomes a row.
        /// </summary>
        public async Task ImportTwoDimensionalMap(IGeoMapStorage mapStorage, IProgressNotifier progressNotifier)
        {
            Type = ImportType.TwoDimensional;
            if (Headers == null)
            {
                CreateMapInfoFrom2DFile();
            }

            var addedIdentifiers = new List<Identifier>();
            // The reserved RangeRow identifier is saved outside the transaction below.
            await mapStorage.SaveIdentifier(ReservedIdentifiers.RangeRowIdentifier).ConfigureAwait(false);
            await mapStorage.DoInTransaction(async t =>
            {
                // Sort orders start at 3 and rise by one per Id header, the same numbering
                // SetTraitsAndIdentifiers uses for CSV identifiers.
                var counter = 1;
                foreach (var header in Headers ?? new List<string>())
                {
                    // Range and Row are the two generated headers and are not identifiers.
                    if (header != Properties.Resource.MapImport_GetImportFileInfo_Range && header != Properties.Resource.MapImport_GetImportFileInfo_Row)
                    {
                        var identifier = new Identifier(header, DataType.Text)
                        {
                            DisplayName = header, SortOrder = counter + 2
                        };
                        await mapStorage.SaveIdentifier(identifier).ConfigureAwait(false);
                        addedIdentifiers.Add(identifier);
                        counter++;
                    }
                }

                for (var rangeIndex = 0; rangeIndex < _2DLines.Count; rangeIndex++)
                {
                    t.ThrowIfCancellationRequested();
                    progressNotifier.UpdateProgress(Progress.FromPercentage((int)(((double)rangeIndex / _2DLines.Count) * 100 * 0.95 + .5)));

                    // Whitespace was collapsed to single spaces when the file was read, so each
                    // token is one plot. A line with more tokens than the first line still has
                    // every plot saved.
                    var currentRowPlots = _2DLines[rangeIndex].Split(' ');
                    for (var rowIndex = 0; rowIndex < currentRowPlots.Length; rowIndex++)
                    {
                        var identifiers = currentRowPlots[rowIndex].Split(Separator.ToCharArray());
                        // Positions are 1-based: the first stored line is range 1, and its first
                        // token is row 1.
                        var position = new PlotPosition(rangeIndex + 1, rowIndex + 1);
                        var plot = new Plot(position, PlotPosition.Empty);
                        await mapStorage.SavePlot(plot).ConfigureAwait(false);

                        // Values beyond the number of Id headers are dropped, and empty values are
                        // not saved.
                        for (var currentIdentifier = 0; currentIdentifier < identifiers.Length && currentIdentifier < addedIdentifiers.Count; currentIdentifier++)
                        {
                            var value = identifiers[currentIdentifier];
                            if (value != string.Empty)
                            {
                                await mapStorage.SaveIdentifierData(value,
                                    new IdentifierDataKey(addedIdentifiers[currentIdentifier].Name, plot.Key)).ConfigureAwait(false);
                            }
                        }
                    }
                }
            }, cancellationToken: progressNotifier.CancellationToken).ConfigureAwait(false);

            progressNotifier.UpdateProgress(Progress.Complete);
        }

        /// <summary>
        /// Rebuilds MapInfo, sized by the counts of distinct ranges and rows, while keeping the
        /// current increments and description. CreateMapInfoFromFile must already have filled the
        /// range and row lists.
        /// </summary>
        public void RecalculateMapInfoFromLocal()
        {
            CreateMapInfoFromLocalMapInfo();
        }

        /// <summary>
        /// Collects the distinct range and row values from the lines to size the map and find its
        /// start position and step. The first line also fixes the range and row columns: starting
        /// from the selected indices, each scan moves right until a cell parses as an integer.
        /// </summary>
        internal void CreateMapInfoFromFile()
        {
            _rangesList = new List<int>();
            _rowsList = new List<int>();
            for (var lineIndex = 0; lineIndex < _lines.Count; lineIndex++)
            {
                var currentLine = _lines[lineIndex].ToArray();
                int range, row;
                if (lineIndex == 0) // check the first line of the file to find the range and row stuffs
                {
                    // Only the first line is scanned for an integer column; later lines rely on
                    // the columns chosen here.
                    while (!int.TryParse(currentLine[_rangeIndex], out range) && _rangeIndex < currentLine.Length)
                    {
                        _rangeIndex++;
                    }

                    if (_rangeIndex >= currentLine.Length)
                    {
                        throw new Exception(Properties.Resource.MapImport_CreateMapInfoFromFile_No_valid_range_column_found_);
                    }

                    SelectedRange = Headers[_rangeIndex];

                    // When no row column was matched, or it is the range column, the column just
                    // after range is tried first, wrapping to 0 if range is the last column.
                    if (_rowIndex < 0 || _rowIndex >= currentLine.Length || _rowIndex == _rangeIndex)
                    {
                        _rowIndex = _rangeIndex + 1; // guess and check
                        if (_rowIndex >= currentLine.Length)
                        {
                            _rowIndex = 0;
                        }
                    }

                    while (!int.TryParse(currentLine[_rowIndex], out row) && _rowIndex < currentLine.Length)
                    {
                        _rowIndex++;
                    }

                    if (_rowIndex >= currentLine.Length)
                    {
                        throw new Exception(Properties.Resource.MapImport_CreateMapInfoFromFile_No_valid_row_column_found_);
                    }

                    SelectedRow = Headers[_rowIndex];
                }
                else if (!int.TryParse(currentLine[_rangeIndex], out range) ||
                            !int.TryParse(currentLine[_rowIndex], out row))
                {
                    continue;
                }

                // Each value is kept once, so repeated values across lines do not change the size.
                if (!_rangesList.Contains(range))
                {
                    _rangesList.Add(range);
                }

                if (!_rowsList.Contains(row))
                {
                    _rowsList.Add(row);
                }
            }

            _rangesList.Sort();
            _rowsList.Sort();
            // Each increment is the gap between the two smallest distinct values, or 1 when only
            // one value exists. Ranges 1, 3, 5 give an increment of 2 and a size of ceil((5 − 1 +
            // 1) / 2) = 3; rows 1 to 10 in steps of 1 give 10.
            var rangeIncrements = _rangesList.Count > 1 ? _rangesList[1] - _rangesList[0] : 1;
            var rowIncrements = _rowsList.Count > 1 ? _rowsList[1] - _rowsList[0] : 1;

            var mapSize = new MapSize(
                (int)Math.Ceiling((_rangesList.Last() - _rangesList.First() + 1.0) / rangeIncrements),
                (int)Math.Ceiling((_rowsList.Last() - _rowsList.First() + 1.0) / rowIncrements)
            );
            // The start position is the smallest range and row, so CalculatePhysicalLocation maps
            // that pair to plot 1,1.
            MapInfo = new MapInfo(MapName, mapSize, new PlotPosition(_rangesList[0], _rowsList[0]))
            {
                Description = string.Format(CultureInfo.CurrentCulture,
                    Properties.Resource.MapImport_CreateMapInfoFromFile_Import_map_from_file___0_, ImportFile),
                RangeIncrement = rangeIncrements,
                RowIncrement = rowIncrements
            };
        }

        /// <summary>
        /// Types Range and Row as Int columns, then infers a type, length and precision for each Id
        /// column from the values in every plot. Lengths and precisions grow to the largest values
        /// seen. A column keeps the type of the first value it was created from, since every branch
        /// of the switch below only moves on to the next value.
        /// </summary>
        private void AutoDetermine2DTraits(int rangesDeep, int rowsWide)
        {
            TraitList = new List<Trait>();
            var traitDeterminer = new TypeDetermine();
            for (var hIndex = 0; hIndex < 2; hIndex++)
            {
                var currentName = Headers[hIndex];
                Trait newTrait = new Trait(currentName, DataType.Int)
                {
                    Length = 0,
                    Precision = 0
                };
                TraitList.Add(newTrait);
            }

            // Id columns follow the two generated headers, so a plot holds Headers.Count − 2
            // values. rowsWide comes from the first stored line and is used for every line.
            var maxIdentifers = Headers.Count - 2;
            for (var rangeIndex = 0; rangeIndex < rangesDeep; rangeIndex++)
            {
                var currentRowPlots = _2DLines[rangeIndex].Split(' ');
                for (var rowIndex = 0; rowIndex < rowsWide; rowIndex++)
                {
                    var plotIdentifiers = currentRowPlots[rowIndex].Split(Separator.ToCharArray());
                    for (var identifierIndex = 0; identifierIndex < maxIdentifers; identifierIndex++)
                    {
                        var currentName = Headers[identifierIndex + 2];
                        var type = traitDeterminer.DetermineType(plotIdentifiers[identifierIndex]);
                        var length = (short)traitDeterminer.Length;
                        var precision = (short)traitDeterminer.Precision;
                        // The first value of a column creates its trait; later values only widen
                        // the existing trait.
                        var trait = TraitList.FindIndex(t => t.Name == currentName);
                        if (trait >= 0)
                        {
                            if (TraitList[trait].Length < length)
                            {
                                TraitList[trait].Length = length;
                            }

                            if (TraitList[trait].Precision < precision)
                            {
                                TraitList[trait].Precision = precision;
                            }

                            if (type != TraitList[trait].DataType && TraitList[trait].DataType != DataType.Text)
                            {
                                switch (type)
                                {
                                    case DataType.Date:
                                        continue;
                                    case DataType.Int:
                                        if (TraitList[trait].DataType == DataType.Double)
                                        {
                                            continue;
                                        }

                                        continue;
                                    case DataType.Double:
                                        if (TraitList[trait].DataType == DataType.Int)
                                        {
                                            continue;
                                        }

                                        continue;
                                    case DataType.Text:
                                        if (TraitList[trait].DataType != DataType.Text)
                                        {
                                            continue;
                                        }

                                        continue;
                                    default:
                                        throw new Exception(Properties.Resource.MapImport_AutoDetermineTraits_Invalid_type_reached_in_file);
                                }
                            }

                            continue;
                        }

                        // The first time an Id column is seen, a trait is created with the
                        // inferred type and measures.
                        Trait newTrait = new Trait(currentName, type)
                        {
                            Length = length,
                            Precision = precision
                        };
                        TraitList.Add(newTrait);
                    }
                }
            }
        }

        /// <summary>
        /// Infers one trait per CSV column. The first line sets the starting type, and each
        /// non-empty cell can then widen it: Int and Double combine into Double, and any other mix
        /// becomes Text. Values 1, 2.5 and x in one column give Int, then Double, then Text. Length
        /// and precision keep the largest values seen.
        /// </summary>
        private void AutoDetermineTraits()
        {
            TraitList = new List<Trait>();
            var traitDeterminer = new TypeDetermine();
            for (var hIndex = 0; hIndex < Headers.Count; hIndex++)
            {
                var type = traitDeterminer.DetermineType(_lines[0][hIndex]);
                var length = traitDeterminer.Length;
                var precision = traitDeterminer.Precision;

                for (var lIndex = 0; lIndex < _lines.Count; lIndex++)
                {
                    var current = _lines[lIndex].ToArray();
                    // A line longer than the header aborts the import; a shorter line is ignored
                    // for typing.
                    if (current.Count() > Headers.Count)
                    {
                        throw new Exception(string.Format(CultureInfo.InvariantCulture, Properties.Resource.MapImport_AutoDetermineTraits_Line___0____contains_more_columns_than_expected, lIndex));
                    }

                    if (current.Count() >= Headers.Count)
                    {
                        var trait = current[hIndex];
                        // Empty cells change neither the type nor the length or precision.
                        if (!trait.Equals(""))
                        {
                            var newType = traitDeterminer.DetermineType(trait);
                            if (traitDeterminer.Length > length)
                            {
                                length = traitDeterminer.Length;
                            }

                            if (traitDeterminer.Precision > precision)
                            {
                                precision = traitDeterminer.Precision;
                            }

                            if (newType != type && type != DataType.Text)
                            {
                                switch (newType)
                                {
                                    case DataType.Int:
                                        // An Int after Double stays Double; after Date it turns
                                        // the column into Text.
                                        if (type != DataType.Double)
                                        {
                                            type = DataType.Text;
                                        }

                                        break;
                                    case DataType.Double:
                                        // if type is more restrictive make less restrictive else make it text
                                        type = type == DataType.Int ? DataType.Double : DataType.Text;
                                        break;
                                    case DataType.Text:
                                        type = DataType.Text;
                                        break;
                                    // A Date mixed with any other type makes the column Text.
                                    case DataType.Date:
                                        type = DataType.Text;
                                        break;
                                    default:
                                        throw new Exception(Properties.Resource.MapImport_AutoDetermineTraits_Invalid_type_reached_in_file);
                                }
                            }
                        }
                    }
                }

                Trait newTrait = new Trait(Headers[hIndex], type)
                {
                    Length = length,
                    Precision = precision
                };
                TraitList.Add(newTrait);
            }
        }

        /// <summary>
        /// Maps a position in the file's numbering onto consecutive 1-based plot positions: display
        /// range 5 with start 1 and increment 2 gives (5 − 1 + 2) / 2 = 3. Integer division
        /// truncates values that fall between steps.
        /// </summary>
        private PlotPosition CalculatePhysicalLocation(PlotPosition displayPosition)
        {
            // A zero increment would cause a division by zero below.
            if ((MapInfo.RangeIncrement == 0) || (MapInfo.RowIncrement == 0))
            {
                throw new Exception(Properties.Resource.MapImport_CalculatePhysicalLocation_Improper_Increment);
            }

            var newRange = (displayPosition.Range - MapInfo.StartPlotPosition.Range + MapInfo.RangeIncrement) / MapInfo.RangeIncrement;
            var newRow = (displayPosition.Row - MapInfo.StartPlotPosition.Row + MapInfo.RowIncrement) / MapInfo.RowIncrement;

            return new PlotPosition(newRange, newRow);
        }

        /// <summary>
        /// Returns true when any header is zero-length, and false when there are no headers.
        /// </summary>
        private bool CheckForEmptyColumns()
        {
            if (Headers != null)
            {
                foreach (var value in Headers)
                {
                    if (value.Length == 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Reads the whole text file into lines, derives the header list and traits from the first
        /// stored line, and builds a zigzag MapInfo that starts at 1,1 with unit increments. The
        /// map has as many ranges as non-blank lines and as many rows as plots in the first stored
        /// line.
        /// </summary>
        private void CreateMapInfoFrom2DFile()
        {
            TraitList = new List<Trait>();
            var mapString = GetFile();
            mapString = mapString.Replace("\r", "").TrimEnd('\n');  // Strip carriage returns and remove the trailing \n
                                                                    // because it messes up our count
            var rx = new Regex("\"");   // Strip off unneeded quotes
            // Quotes are removed before splitting, so quoting a value does not keep its spaces or
            // separators together.
            mapString = rx.Replace(mapString, "");
            rx = new Regex("[ \\t]+");  // Get rid of tabs, and repeated spaces, replace with single spaces
            mapString = rx.Replace(mapString, " ");
            _2DLines = mapString.Split('\n').ToList();

            _2DLines.Reverse();     // We really want to fill in the map from Range 1 Row 1

            // Remove any blank lines
            var emptyLines = _2DLines.Where(string.IsNullOrWhiteSpace).ToList();
            foreach (var line in emptyLines)
            {
                _2DLines.Remove(line);
            }

            var dimRange = _2DLines.Count;
            // The first stored line, which is the file's last non-blank line, sets the row count
            // for the whole map.
            var dimRow = _2DLines[0].Split(' ').Length;

            Headers = new List<string>
            {
                Properties.Resource.MapImport_GetImportFileInfo_Range,
                Properties.Resource.MapImport_GetImportFileInfo_Row
            };
            // The number of Id columns comes from the first plot of that line: with ',' as the
            // separator, a plot A,B yields the headers Id 1 and Id 2.
            var identifierCount = _2DLines[0].Split(' ')[0].Split(Separator.ToCharArray()).Length;
            for (var headerIndex = 1; headerIndex <= identifierCount; headerIndex++)
            {
                Headers.Add("Id " + headerIndex);
            }

            AutoDetermine2DTraits(dimRange, dimRow);

            // A name already set by the caller is kept.
            if (string.IsNullOrWhiteSpace(MapName))
            {
                MapName = Path.GetFileNameWithoutExtension(ImportFile)?.Trim();
            }

            var mapSize = new MapSize(dimRange, dimRow);
            // MapDescription is filled only when empty, so a caller's description survives and the
            // MapInfo getter keeps returning it.
            MapInfo = new MapInfo(MapName, mapSize, new PlotPosition(1, 1))
            {
                RangeIncrement = 1,
                RowIncrement = 1,
                MapType = MapType.ZigZag,
                Description = MapDescription ??= string.Format(CultureInfo.CurrentCulture,
                    Properties.Resource.MapImport_CreateMapInfoFrom2DFile_Imported_2D_map___0_, _importFile)
            };
        }

        /// <summary>
        /// Sizes the map by the count of distinct ranges and rows rather than by span over
        /// increment. Ranges 1, 3, 5 give 3 either way, but ranges 1, 2, 5 give 3 here against
        /// ceil(5 / 1) = 5 in CreateMapInfoFromFile.
        /// </summary>
        private void CreateMapInfoFromLocalMapInfo()
        {
            var rangeIncrement = MapInfo.RangeIncrement;
            var rowIncrement = MapInfo.RowIncrement;
            var desc = MapInfo.Description;
            MapInfo = new MapInfo(MapName, new MapSize(_rangesList.Count, _rowsList.Count),
                new PlotPosition(_rangesList[0], _rowsList[0]))
            {
                Description = desc,
                RangeIncrement = rangeIncrement,
                RowIncrement = rowIncrement,
            };
        }

        /// <summary>
        /// Parses the selected range and row cells, converts them to the physical position and
        /// saves a plot there, logging and rethrowing any storage failure.
        /// </summary>
        private async Task<Plot> CreatePlot(IGeoMapStorage mapStorage, string[] currentLine)
        {
            // The range and row cells are parsed with the invariant culture. Lines whose range or
            // row does not parse are skipped before they reach here.
            var range = int.Parse(currentLine[_rangeIndex], CultureInfo.InvariantCulture);
            var row = int.Parse(currentLine[_rowIndex], CultureInfo.InvariantCulture);

            var position = new PlotPosition(range, row);
            var physicalLocation = CalculatePhysicalLocation(position);
            var plot = new Plot(physicalLocation);

            try
            {
                await mapStorage.SavePlot(plot).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                _logger.LogError(e);
                throw;
            }

            return plot;
        }

        /// <summary>
        /// FileShare.ReadWrite lets the file be read while another process has it open for writing.
        /// </summary>
        private string GetFile()
        {
            using (var fs = File.Open(_importFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var textReader = new StreamReader(fs))
            {
                return textReader.ReadToEnd();
            }
        }

        /// <summary>
        /// Loads the header and data rows from the CSV extraction, rejects files with blank header
        /// names and infers the traits. At least two columns must come out as Int, since range and
        /// row have to be integer columns.
        /// </summary>
        private void GetImportTraitInfo()
        {
            _lines = _csvExtraction.CsvPayload.Data.ToList();
            Headers = _csvExtraction.CsvPayload.Header.ToList();
            if (CheckForEmptyColumns())
            {
                throw new Exception(Properties.Resource.MapImport_GetImportTraitInfo_Header_columns_cannot_be_left_empty);
            }

            AutoDetermineTraits();
            if (IntTraitList.Count < 2)
            {
                throw new Exception(Properties.Resource.MapImport_GetImportTraitInfo_File_does_not_contain_two_columns_that_are_valid_range_or_row_columns_);
            }
        }

        /// <summary>
        /// Writes one identifier value according to the identifier's data type. Int and Double are
        /// parsed with the invariant culture. Empty cells are skipped for Int, Double and Date,
        /// while Text saves the value even when it is empty. Any failure is logged with the value
        /// and rethrown, so it propagates out of ImportRangeRow.
        /// </summary>
        private async Task ImportIdentifierData(IGeoMapStorage mapStorage, Identifier identifier, PlotPosition plotPosition, string value)
        {
            try
            {
                switch (identifier.DataType)
                {
                    case DataType.Int:
                        if (string.IsNullOrEmpty(value))
                        {
                            break;
                        }

                        await mapStorage.SaveIdentifierData(int.Parse(value, CultureInfo.InvariantCulture),
                            new IdentifierDataKey(identifier.Name,
                                new PlotKey(plotPosition.Range, plotPosition.Row))).ConfigureAwait(false);
                        break;
                    case DataType.Double:
                        if (string.IsNullOrEmpty(value))
                        {
                            break;
                        }

                        await mapStorage.SaveIdentifierData((double)float.Parse(value, CultureInfo.InvariantCulture),
                            new IdentifierDataKey(identifier.Name,
                                new PlotKey(plotPosition.Range, plotPosition.Row))).ConfigureAwait(false);
                        break;
                    case DataType.Text:
                        await mapStorage.SaveIdentifierData(value,
                            new IdentifierDataKey(identifier.Name,
                                new PlotKey(plotPosition.Range, plotPosition.Row))).ConfigureAwait(false);
                        break;
                    case DataType.Date:
                        if (string.IsNullOrEmpty(value))
                        {
                            break;
                        }

                        // Dates are read as day, month, year, optionally followed by hour, minute
                        // and second; splitting on slash, colon and space turns a dd/MM/yyyy
                        // HH:mm:ss value into six parts.
                        var components = value.Split(new char[] { '/', ':', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        DateTime dateTime;
                        if (components.Length > 3)
                        {
                            dateTime = new DateTime(Convert.ToInt32(components[2], CultureInfo.InvariantCulture),
                                Convert.ToInt32(components[1], CultureInfo.InvariantCulture),
                                Convert.ToInt32(components[0], CultureInfo.InvariantCulture),
                                Convert.ToInt32(components[3], CultureInfo.InvariantCulture),
                                Convert.ToInt32(components[4], CultureInfo.InvariantCulture),
                                Convert.ToInt32(components[5], CultureInfo.InvariantCulture));
                        }
                        else
                        {
                            dateTime = new DateTime(Convert.ToInt32(components[2], NumberFormatInfo.InvariantInfo),
                                Convert.ToInt32(components[1], NumberFormatInfo.InvariantInfo),
                                Convert.ToInt32(components[0], NumberFormatInfo.InvariantInfo));
                        }

                        await
                            mapStorage.SaveIdentifierData(dateTime,
                                new IdentifierDataKey(identifier.Name,
                                    new PlotKey(plotPosition.Range, plotPosition.Row))).ConfigureAwait(false);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            catch (Exception e)
            {
                var message = $@"Error in saving identifier data: value={value} exception msg:{e.Message}";
                _logger.LogError(e, $@"{message}");
                throw;
            }
        }

        /// <summary>
        /// Makes sure a plot exists at the position, gives it a sequence number in the initial
        /// trait group if it has none, then saves the value according to the trait's type. Unlike
        /// identifier data, numbers and dates are parsed with the current culture, and empty cells
        /// are stored as 0 or the default DateTime.
        /// </summary>
        private async Task ImportTraitData(IGeoMapStorage mapStorage,
            PlotPosition plotPosition, Trait trait, string value)
        {
            var plot = await mapStorage.GetPlot(new PlotKey(plotPosition.Range, plotPosition.Row))
                                    .ConfigureAwait(false);
            if (plot == null)
            {
                plot = new Plot(plotPosition)
                {
                    Status = PlotStatus.HasData
                };
                await mapStorage.SavePlot(plot).ConfigureAwait(false);
            }

            // Repetitive traits are numbered under today's repetition; all others are numbered
            // under none.
            var repetitiveId = trait.Repetitive ? RepetitiveId.Today : RepetitiveId.None;
            var sequenceNumber =
                await mapStorage.GetSequenceNumber(plot.Key, NavigationOrder.InitialTraitGroup,
                        repetitiveId)
                    .ConfigureAwait(false);

            // A missing or non-positive sequence number is replaced; an existing positive one is
            // kept.
            if (sequenceNumber == null || sequenceNumber <= 0)
            {
                await mapStorage.SetSequenceNumber(plot.Key, NavigationOrder.InitialTraitGroup,
                        repetitiveId)
                    .ConfigureAwait(false);
            }

            try
            {
                switch (trait.DataType)
                {
                    case DataType.Int:
                        await mapStorage.SavePlotData(string.IsNullOrEmpty(value) ? 0 : int.Parse(value, CultureInfo.CurrentCulture),
                            new TraitDataKey(trait.Name, new PlotKey(plotPosition.Range, plotPosition.Row)))
                            .ConfigureAwait(false);
                        break;
                    case DataType.Double:
                        // Convert imperial values to metric
                        var doubleValue = string.IsNullOrEmpty(value) ? 0.0 : double.Parse(value, CultureInfo.CurrentCulture);
                        // The unit conversion is keyed on exact, case-sensitive trait names; other
                        // Double traits are stored as read.
                        if ("Weight".Equals(trait.Name))
                        {
                            doubleValue = UnitConverter.ConvertValue(doubleValue, Unit.Pounds, Unit.Grams);
                        }
                        else if ("TestWeight".Equals(trait.Name))
                        {
                            doubleValue = UnitConverter.ConvertValue(doubleValue, Unit.PoundsPerBushel, Unit.KilogramsPerHectoliter);
                        }

                        await mapStorage.SavePlotData(doubleValue,
                                new TraitDataKey(trait.Name, new PlotKey(plotPosition.Range, plotPosition.Row)))
                                .ConfigureAwait(false);
                        break;
                    case DataType.Text:
                        await mapStorage.SavePlotData(value,
                                new TraitDataKey(trait.Name, new PlotKey(plotPosition.Range, plotPosition.Row)))
                                .ConfigureAwait(false);
                        break;
                    case DataType.Date:
                        var date = !string.IsNullOrEmpty(value) ? DateTime.Parse(value, CultureInfo.CurrentCulture) : new DateTime();
                        await
                            mapStorage.SavePlotData(date,
                                new TraitDataKey(trait.Name, new PlotKey(plotPosition.Range, plotPosition.Row)))
                                .ConfigureAwait(false);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e);
                throw;
            }
        }


        /// <summary>
        /// Copies precision and length from the auto-detected trait of the same name onto each
        /// caller-supplied trait, so the stored traits match the measured data. Traits with no
        /// detected match keep their own values.
        /// </summary>
        private void SetDataType(ref List<Identifier> identifiers, ref List<Trait> traits)
        {
            for (var index = 2; index < identifiers.Count; index++)
            {
                var identifier = identifiers[index];
                var currentTrait = TraitList.Find(t => t.Name == identifier.Name);
                if (currentTrait != null)
                {
                    continue;
                }
            }

            for (var index = 0; index < traits.Count; index++)
            {
                var trait = traits[index];
                var newCurrentTrait = TraitList.Find(t => t.Name == trait.Name);
                if (newCurrentTrait != null)
                {
                    traits[index].Precision = newCurrentTrait.Precision;
                    traits[index].Length = newCurrentTrait.Length;
                }
            }
        }

        /// <summary>
        /// Decides which columns become identifiers and which become traits, then saves them. When
        /// neither list is given, every column except range and row becomes a Text identifier and
        /// no traits are saved. When only traits are given, the identifiers are the columns that
        /// are neither range, row nor a trait. Otherwise the supplied lists are used as passed.
        /// Identifiers get sort orders 3, 4, 5 and so on, in order.
        /// </summary>
        private async Task<(IReadOnlyList<Identifier> identifiers, IReadOnlyList<Trait> traits)> SetTraitsAndIdentifiers(IGeoMapStorage mapStorage, List<Identifier> identifiers, List<Trait> traits)
        {
            if (identifiers == null && traits == null)
            {
                traits = new List<Trait>();
                identifiers = new List<Identifier>();
                foreach (var header in Headers)
                {
                    // Columns are skipped by name, so any column whose header text equals the
                    // range or row header is also skipped.
                    if (Headers[_rangeIndex] == header)
                    {
                        continue;
                    }

                    if (Headers[_rowIndex] == header)
                    {
                        continue;
                    }

                    identifiers.Add(new Identifier(header, DataType.Text));
                }
            }
            else if (identifiers == null)
            {
                // This is the case where we have the traits from the additional master traits file so we only want the identifiers
                identifiers = new List<Identifier>();
                foreach (var header in Headers)
                {
                    if (Headers[_rangeIndex] == header)
                    {
                        continue;
                    }
                    if (Headers[_rowIndex] == header)
                    {
                        continue;
                    }
                    var isTrait = traits.FindIndex(t => t.Name == header) != -1;
                    if (isTrait)
                    {
                        continue;
                    }
                    identifiers.Add(new Identifier(header, DataType.Text));
                }
            }

            SetDataType(ref identifiers, ref traits);

            var sortValue = 3;
            foreach (var identifier in identifiers)
            {
                identifier.SortOrder = sortValue++;
                await mapStorage.SaveIdentifier(identifier).ConfigureAwait(false);
            }

            foreach (var trait in traits)
            {
                await mapStorage.SaveTrait(trait).ConfigureAwait(false);
            }

            return (identifiers, traits);
        }
    }
}
