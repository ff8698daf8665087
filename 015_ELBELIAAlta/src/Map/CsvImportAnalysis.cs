/*
 * Infers a data type for each CSV column by scanning payload rows, records the distinct integer
 * values seen per column, and uses them to pick a pair of integer columns as range and row, along
 * with their start, step and size. RunAnalysis must run first. It fills the type map, the
 * distinct-value map and the filler map, all keyed by column position, and IntegerColumns,
 * FindBestRangeRowCandidates and the Determine methods read them. Header names are turned into
 * positions with IndexOf, so a repeated name resolves to its first position. Scanning stops at a
 * row cap or once every column is String, and progress is reported through an event.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using JS.Common;
using JS.Common.Csv;
using JS.Common.Logging;

#endregion

namespace ELBELIA.Alta.Map
{
    public class CsvImportAnalysis
    {
        /// <summary>
        /// Keeps the payload and logger as given; no analysis happens until RunAnalysis is called.
        /// </summary>
        public CsvImportAnalysis(CsvPayload payload, ILogger logger)
        {
            Payload = payload;
            _logger = logger;
        }

        /// <summary>
        /// Wraps a Microsoft.Extensions.Logging logger in Logging.MicrosoftLoggerAdapter and
        /// delegates to the first constructor, so both paths log through one interface.
        /// </summary>
        public CsvImportAnalysis(CsvPayload payload, Microsoft.Extensions.Logging.ILogger<CsvImportAnalysis> logger)
            : this(payload, new Logging.MicrosoftLoggerAdapter(logger))
        {
        }

        internal CsvPayload Payload { get; }

        public bool AnalysisRan
        {
            // True once at least one column has a type; a payload whose rows are all blank leaves
            // this false after RunAnalysis.
            get { return _headerToTypes.Count > 0; }
        }

        public bool HasFillerData
        {
            get
            {
                // A column is added when an integer value containing the filler character is seen
                // in it. It is removed when an Int or DateTime column meets a value of another
                // type.
                if (_isFourRowCandidate.Count > 0)
                {
                    return true;
                }
                return false;
            }
        }

        public bool IsFillerCandidate(string columnHeader)
        {
            // IndexOf gives -1 for an unknown header, which is never a key, so unknown names
            // return false.
            int index = Payload.Header.IndexOf(columnHeader);
            return _isFourRowCandidate.ContainsKey(index) && _isFourRowCandidate[index];
        }

        

        /// <summary>
        /// Set by RunAnalysis when the read cap was passed; DetermineSize then estimates sizes from
        /// the value span instead of counting.
        /// </summary>
        public bool IsPartial { get; private set; }

        public bool HasDuplicateHeaderColumns { get; private set; }

        public bool HasReservedHeaderColumns { get; private set; }

        /// <summary>
        /// Stays null, not empty, when there are no duplicates. A name repeated three times is
        /// added three times, once per matching pair: (0,1), (0,2) and (1,2).
        /// </summary>
        public List<string> DuplicateHeaderNames { get; private set; }

        /// <summary>
        /// Null until a reserved header is found; each matching header position adds one entry.
        /// </summary>
        public List<string> ReservedHeaderNames { get; private set; }

        public List<string> IntegerColumns
        {
            get
            {
                if (_headerToTypes == null || _headerToTypes.Count == 0)
                {
                    throw new InvalidOperationException(Properties.Resource.Analysis_must_be_run_prior_to_retrieving_integer_columns);
                }
                // The result follows the enumeration order of the type map, and
                // FindBestRangeRowCandidates treats adjacent entries of this list as neighbouring
                // columns.
                return _headerToTypes.Where(item => item.Value == DataType.Int).Select(item => Payload.Header[item.Key]).ToList();
            }
        }

        /// <summary>
        /// Raised synchronously from RunAnalysis after each analysed non-blank row, with the rows
        /// read so far and the total row count.
        /// </summary>
        public event EventHandler<ProgressEventArgs> ProgressChanged;

        public void RunAnalysis()
        {
            RunAnalysis(CancellationToken.None);
        }

        public void RunAnalysis(CancellationToken token)
        {
            // Only the type map is cleared; distinct values, filler flags and the duplicate and
            // reserved name lists keep what earlier runs added.
            _headerToTypes.Clear();
            int rowIndex = 0;

            HasDuplicateHeaderColumns = ContainsDuplicateColumns();
            HasReservedHeaderColumns = ContainsReservedNameColumns();

            // Count() enumerates the data once up front to give the progress total, and blank rows
            // are included in it.
            var totalRows = Payload.Data.Count();

            foreach (var row in Payload.Data)
            {
                // A row whose every cell is null or empty adds no types or values, and it also
                // skips the cap check and progress report below.
                if (row.All(string.IsNullOrEmpty))
                {
                    rowIndex++;
                    continue; //ignore blank lines
                }
                
                var numberOfStringData = AnalyzeRowData(token, row);
                rowIndex++;

                // A String column never changes type again, so once every header column is String
                // no later row can alter anything and the scan stops early.
                if (numberOfStringData == Payload.Header.Count)
                {
                    _logger.Warn("The payload appears to only contain string values.");
                    break;
                }

                // The cap is checked after the row is analysed, so the 20001st row read is still
                // analysed before the loop ends.
                if (rowIndex > MaxLineAnalysis)
                {
                    break;
                }

                RaiseProgressChanged(new ProgressEventArgs(rowIndex, totalRows));
            }

            // rowIndex counts blank rows too, so the cap of 20000 is on rows read, not on rows
            // analysed. When it is hit, a non-blank last row is also analysed so columns that only appear
            // late in the file still get a type and distinct values.
            if (rowIndex > MaxLineAnalysis)
            {
                IsPartial = true;
                if (!Payload.Data.Last().All(string.IsNullOrEmpty))
                {
                    AnalyzeRowData(token, Payload.Data.Last()); // ensure we read all columns from the last row
                }
            }
            else
            {
                IsPartial = false;
            }
        }

        private bool ContainsDuplicateColumns()
        {
            // Compares every pair once with ordinal, case-sensitive Equals; a header of zero or
            // one name runs no iterations.
            for (int i = 0; i < Payload.Header.Count - 1; i++)
            {
                for (int j = i + 1; j <= Payload.Header.Count - 1; j++)
                {
                    // check if there is a column that matches each consecutive column
                    if (Payload.Header[i].Equals(Payload.Header[j]))
                    {
                        if (DuplicateHeaderNames == null)
                        {
                            DuplicateHeaderNames = new List<string>();
                        }
                        DuplicateHeaderNames.Add(Payload.Header[i]);
                    }
                }
            }
            return DuplicateHeaderNames != null && DuplicateHeaderNames.Count > 0;
        }

        private bool ContainsReservedNameColumns()
        {
            // List.Contains uses default string equality, so matching is exact and case-sensitive:
            // "weight" is not reserved.
            for (int i = 0; i <= Payload.Header.Count - 1; i++)
            {
                if (ReservedTraitList.Contains(Payload.Header[i]))
                {
                    if (ReservedHeaderNames == null)
                    {
                        ReservedHeaderNames = new List<string>();
                    }
                    ReservedHeaderNames.Add(Payload.Header[i]);
                }
            }
            return ReservedHeaderNames != null && ReservedHeaderNames.Count > 0;
        }

        /// <summary>
        /// Walks one row's cells by position and gives each new column the type of its first value.
        /// After that only Int, Float and DateTime columns can change. Returns how many cells
        /// belonged to columns already String, which RunAnalysis compares with the header count.
        /// </summary>
        private int AnalyzeRowData(CancellationToken token, IEnumerable<string> row)
        {
            int i = 0;
            int stringDataCount = 0;
            foreach (string item in row)
            {
                // Cancellation is checked per cell, so a cancelled token throws
                // OperationCanceledException out of RunAnalysis partway through a row.
                token.ThrowIfCancellationRequested();

                try
                {
                    if (!_headerToTypes.ContainsKey(i) )
                    {
                        // An empty first value types the column as String at once, and it stays
                        // String for the rest of the scan.
                        _headerToTypes.TryAdd(i, GetDataType(item));
                    }

                    DataType currentDataType = _headerToTypes[i];
                    if (currentDataType == DataType.String)
                    {
                        stringDataCount++;
                        continue;
                    }
                    DataType expectedDataType = GetDataType(item);
                    if (expectedDataType == DataType.Int)
                    {
                        // Lower-casing makes "X" count as the filler too; the flag is only ever
                        // stored as true.
                        if (item.ToLowerInvariant().Contains(FillerChar) && !_isFourRowCandidate.ContainsKey(i))
                        {
                            _isFourRowCandidate.Add(i, true);
                        }

                        int integerValue;
                        // GetDataType has already parsed this value the same way, so this parse
                        // succeeds. The value is recorded even when the column is currently Float
                        // or DateTime.
                        TryParseInteger(item, out integerValue);
                        InvalidateColumnData(i, integerValue);
                    }
                    if (expectedDataType == currentDataType)
                    {
                        continue;
                    }
                    // A Float column absorbs integers and stays Float, while a date or text value
                    // makes it String. For example, "3", "2.5", "abc" move a column Int, Float,
                    // String in a culture with a dot decimal separator.
                    if (currentDataType== DataType.Float)
                    {
                        if (expectedDataType==DataType.DateTime)
                        {
                            _headerToTypes[i] = DataType.String;
                        }
                        if (expectedDataType == DataType.String)
                        {
                            _headerToTypes[i] = DataType.String;
                        }
                        continue;
                    }

                    // Reached only when an Int or DateTime column meets a value of another type,
                    // so such a column loses its filler flag here.
                    if (_isFourRowCandidate.ContainsKey(i))
                    {
                        _isFourRowCandidate.Remove(i);
                    }

                    // A DateTime column tolerates integer values, but any float or text value
                    // makes it String.
                    if (currentDataType == DataType.DateTime)
                    {
                        if (expectedDataType != DataType.Int)
                        {
                            _headerToTypes[i] = DataType.String;
                        }
                        continue;
                    }

                    // Only an Int column reaches this line, and it takes the new type outright, so
                    // a single empty cell turns an Int column into String.
                    _headerToTypes[i] = expectedDataType;
                }
                finally
                {
                    // Incrementing in finally keeps the position in step with the cell on every
                    // continue path.
                    i++;
                }
            }
            return stringDataCount;
        }

        private void InvalidateColumnData(int headerIndex, int value)
        {
            // Item2 is false only when the entry is created; GetSortedValues sets it once it has
            // sorted the list.
            if (!_distinctValues.ContainsKey(headerIndex))
            {
                _distinctValues.TryAdd(headerIndex, new Tuple<List<int>, bool>(new List<int>(), false));
            }
            // Linear Contains keeps the list free of repeats, so its Count is the number of
            // distinct integers seen.
            if (!_distinctValues[headerIndex].Item1.Contains(value))
            {
                _distinctValues[headerIndex].Item1.Add(value);
            }
        }

        private DataType GetDataType(string column)
        {
            if (string.IsNullOrEmpty(column))
            {
                return DataType.String;
            }

            column = PhysicalToDisplayConverter.TrimFillerChar(column);

            int integerValue;
            if (TryParseInteger(column, out integerValue))
            {
                return DataType.Int;
            }

            double doubleValue;
            // Tried only after the integer parse fails, so NumberStyles.Float catches decimals and
            // exponents such as "1e3". An all-digit string too large for int, like "12345678901",
            // is kept out of Float and falls through to the date check.
            if (double.TryParse(column, NumberStyles.Float, CultureInfo.CurrentCulture, out doubleValue) && !column.All(char.IsDigit))
            {
                return DataType.Float;
            }
            DateTime date;
            // Like the number parses, this uses the current culture, so the same file can be typed
            // differently under other regional settings.
            if (DateTime.TryParse(column, out date))
            {
                return DataType.DateTime;
            }
            return DataType.String;
        }

        /// <summary>
        /// Uses the same filler trimming and current-culture integer style as GetDataType, so both
        /// agree on what counts as an integer.
        /// </summary>
        private static bool TryParseInteger(string column, out int integerValue)
        {
            column = PhysicalToDisplayConverter.TrimFillerChar(column);

            if (int.TryParse(column, NumberStyles.Integer, CultureInfo.CurrentCulture, out integerValue))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Set only when a pair is backed by header names, a size companion or an exact row-count
        /// product; neighbour and fallback pairs leave it false.
        /// </summary>
        public bool FoundEligibleRangeRowCandidates { get; private set; }

        /// <summary>
        /// Returns (range, row) column names from the Int columns. It tries name patterns, then a
        /// companion whose size fits the row count, then distinct counts that multiply to the row
        /// count, then any columns. Throws via IntegerColumns if analysis has not run.
        /// </summary>
        public Tuple<string, string> FindBestRangeRowCandidates()
        {
            FoundEligibleRangeRowCandidates = false;
            var candidateColumns = IntegerColumns;

            // Groups are tried in order. A pattern prefixed with @ must equal the whole trimmed
            // header, and the others match anywhere in it, ignoring case, so "Range" also matches
            // "Arrangement".
            var rangePatterns = new List<string[]>
            {
                new[] { "Range", "RNG" },
                new[] { "ABSR" },
                new[] { Properties.Resource.Range },
                new[] { "@Y" }
            };

            var rowPatterns = new List<string[]>
            {
                new[] { "Row" },
                new[] { "ABSC" },
                new[] { Properties.Resource.Row },
                new[] { "@" + Properties.Resource.Plot, "PASS" },
                new[] { "COL" },
                new[] { "@PLOT", "@X" }
            };

            int rangePatternIndexMatch = FindBestCandidate(rangePatterns, candidateColumns);
            int rowPatternIndexMatch = FindBestCandidate(rowPatterns, candidateColumns);

            // When both are found by name the pair is accepted without any size check.
            if (rangePatternIndexMatch >= 0 && rowPatternIndexMatch >= 0)
            {
                FoundEligibleRangeRowCandidates = true;
                return new Tuple<string, string>(candidateColumns[rangePatternIndexMatch], candidateColumns[rowPatternIndexMatch]);
            }
            if (rangePatternIndexMatch >= 0)
            {
                string companionColumn = FindBestCompanion(candidateColumns, candidateColumns[rangePatternIndexMatch]);
                if (companionColumn != null)
                {
                    FoundEligibleRangeRowCandidates = true;
                    return new Tuple<string, string>(candidateColumns[rangePatternIndexMatch], companionColumn);
                }
                // With no companion, the next Int column is paired, else the previous one, else
                // the range column itself; none of these set the eligible flag.
                if (((rangePatternIndexMatch + 1) < candidateColumns.Count))
                {
                    return new Tuple<string, string>(candidateColumns[rangePatternIndexMatch], candidateColumns[rangePatternIndexMatch + 1]);
                }
                if (((rangePatternIndexMatch - 1) >= 0))
                {
                    return new Tuple<string, string>(candidateColumns[rangePatternIndexMatch], candidateColumns[rangePatternIndexMatch - 1]);
                }
                return new Tuple<string, string>(candidateColumns[rangePatternIndexMatch],candidateColumns[rangePatternIndexMatch]);
            }
            if (rowPatternIndexMatch >= 0)
            {
                string companionColumn = FindBestCompanion(candidateColumns, candidateColumns[rowPatternIndexMatch]);
                if (companionColumn != null)
                {
                    FoundEligibleRangeRowCandidates = true;
                    return new Tuple<string, string>(companionColumn, candidateColumns[rowPatternIndexMatch]);
                }
                // If the row column is the first Int column and has no companion, nothing is
                // returned here and the search falls through to the distinct-value check.
                if (((rowPatternIndexMatch - 1) >= 0))
                {
                    return new Tuple<string, string>(candidateColumns[rowPatternIndexMatch - 1], candidateColumns[rowPatternIndexMatch]);
                }
            }
            // examine distinct values to see if there is a matching block of data
            int totalPlotEstimate = Payload.Data.Count();
            // An exact product is preferred over one within a single row, and totalPlotEstimate
            // counts blank rows too.
            var bestPair = FindBestPair(candidateColumns, totalPlotEstimate, 0) ?? FindBestPair(candidateColumns, totalPlotEstimate, 1);
            if (bestPair != null)
            {
                return bestPair;
            }

            // get some numbers that are not the same
            for (int i = 0; i < candidateColumns.Count; i++)
            {
                // With no name match the first two Int columns are paired. If only a row match at
                // position 0 got this far, range also becomes 0 and the same column is returned
                // twice.
                if (rangePatternIndexMatch < 0)
                {
                    rangePatternIndexMatch = i;
                }
                else if (rowPatternIndexMatch < 0)
                {
                    if (i != rangePatternIndexMatch)
                    {
                        rowPatternIndexMatch = i;
                    }
                }
            }

            // At this point if we only found one index return it, convert doubles of the same index back to one, and return double zero if none were found
            // (both null when there are no Int columns at all)

            if (rangePatternIndexMatch >= 0 && rowPatternIndexMatch >= 0)
            {
                return new Tuple<string, string>(candidateColumns[rangePatternIndexMatch], candidateColumns[rowPatternIndexMatch]);
            }

            // A single Int column leaves row at -1; both are set to 0 below, so that one column is
            // returned for both.
            if (rangePatternIndexMatch < 0)
            {
                rangePatternIndexMatch = 0;
            }

            if (rowPatternIndexMatch < 0)
            {
                rowPatternIndexMatch = 0;
            }

            return new Tuple<string, string>(candidateColumns.ElementAtOrDefault(rangePatternIndexMatch), candidateColumns.ElementAtOrDefault(rowPatternIndexMatch));
        }

        /// <summary>
        /// Tries every ordered pair of tracked Int columns, including a column paired with itself,
        /// and returns the first whose distinct counts multiply to within tolerance of the
        /// estimate. For example, 120 rows and columns with 10 and 12 values match exactly and set
        /// the eligible flag.
        /// </summary>
        private Tuple<string, string> FindBestPair(IList<string> candidateColumns, int totalPlotEstimate, int tolerance = 1)
        {
            foreach (var xSet in _distinctValues)
            {
                if (xSet.Value.Item1 == null || xSet.Value.Item1.Count == 0 || !candidateColumns.Contains(Payload.Header[xSet.Key]))
                {
                    continue;
                }
                foreach (var ySet in _distinctValues)
                {
                    if (!candidateColumns.Contains(Payload.Header[ySet.Key]))
                    {
                        continue;
                    }
                    int possibleDataSize = xSet.Value.Item1.Count * ySet.Value.Item1.Count;
                    if (Math.Abs(totalPlotEstimate - possibleDataSize) <= tolerance)
                    {
                        if (totalPlotEstimate == possibleDataSize)
                        {
                            FoundEligibleRangeRowCandidates = true;
                        }
                        string xColumn = Payload.Header[xSet.Key];
                        string yColumn = Payload.Header[ySet.Key];
                        return new Tuple<string, string>(xColumn, yColumn);
                    }
                }
            }
            return null;
        }

        private string FindBestCompanion(IEnumerable<string> candidateColumns, string candidateColumn)
        {
            // For example, 200 rows and a candidate of size 10 give dataSize 20, so another
            // tracked Int column of size 19 to 21 is returned; a size of 1 never qualifies.
            int candidateColumnSize = DetermineSize(candidateColumn);
            var dataSize = Payload.Data.Count() / candidateColumnSize;
            foreach (string column in candidateColumns)
            {
                if (column == candidateColumn)
                {
                    continue;
                }
                int index = Payload.Header.IndexOf(column);
                if (!_distinctValues.ContainsKey(index))
                {
                    continue;
                }
                int size = DetermineSize(column);
                if (size > 1 && (size >= dataSize - 1 && size <= dataSize + 1))
                {
                    return column;
                }
            }
            return null;
        }

        /// <summary>
        /// Takes the match of each pattern group in order and stops at it, unless that column has
        /// more than 999 distinct values, in which case the next group is tried.
        /// </summary>
        private int FindBestCandidate(IEnumerable<string[]> patterns, IReadOnlyList<string> candidateColumns, int excludeIndex = -1)
        {
            int index = -1;
            foreach (var pattern in patterns)
            {
                index = FindIndex(candidateColumns, excludeIndex, pattern);
                if (index < 0)
                {
                    continue;
                }
                string identifiedColumn = candidateColumns[index];
                int dataIndex = Payload.Header.IndexOf(identifiedColumn);
                if (dataIndex >= 0 && _distinctValues.ContainsKey(dataIndex) && _distinctValues[dataIndex].Item1.Count > MaxSize)
                {
                    continue;
                }
                break; // choose the first thing that matches an arguably "correct" column
            }
            return index;
        }

        /// <summary>
        /// When several columns match, later positions overwrite earlier ones, so the last matching
        /// position is returned; -1 means none matched.
        /// </summary>
        private static int FindIndex(IReadOnlyList<string> candidateColumns, int excludeIndex, params string[] patterns)
        {
            int resultIndex = -1;
            var list = patterns.Select(item => item.ToUpperInvariant()).ToList();
            for (int i = 0; i < candidateColumns.Count; i++)
            {
                string column = candidateColumns[i];
                if (i == excludeIndex)
                {
                    continue;
                }
                // @ patterns compare the trimmed upper-case header for equality after dropping the
                // @; plain patterns test containment in the untrimmed upper-case header.
                if (list.Any(pattern => pattern.Contains("@") ? column.ToUpperInvariant().Trim().Equals(pattern.Replace("@", string.Empty)) : column.ToUpperInvariant().Contains(pattern)))
                {
                    resultIndex = i;
                }
            }
            return resultIndex;
        }

        /// <summary>
        /// Returns the gap between the two smallest distinct integers, so 2, 4, 6 gives 2. A lone
        /// value other than 0 or 1 is returned as it is, and blank or unknown columns give 1.
        /// </summary>
        public int DetermineIncrement(string column)
        {
            if (string.IsNullOrWhiteSpace(column))
            {
                return 1;
            }

            int headerIndex = Payload.Header.IndexOf(column); // also implicitly validate that the incoming column is in our header list
            if (headerIndex < 0)
            {
                return 1;
            }

            if (_distinctValues.ContainsKey(headerIndex))
            {
                List<int> sortedValues = GetSortedValues(headerIndex);

                if (sortedValues.Count > 1)
                {
                    return Math.Max(1, Math.Abs(sortedValues[1] - sortedValues[0]));
                }

                if (sortedValues.Count == 1)
                {
                    if (sortedValues[0] == 0 || sortedValues[0] == 1)
                    {
                        return 1;
                    }
                    return sortedValues[0];
                }
            }
            // Columns without recorded integers fall back to raw cells, using int.Parse on the
            // first non-negative value and the cell after it. Short rows are skipped, and a
            // non-numeric or empty cell gives 1.
            if (Payload.Data == null || !Payload.Data.Any())
            {
                return 1;
            }
            int previousValue = -1;
            try
            {
                foreach (var row in Payload.Data)
                {
                    if (row.Count <= headerIndex)
                    {
                        continue;
                    }
                    if (previousValue < 0)
                    {
                        previousValue = int.Parse(row[headerIndex]);
                        continue;
                    }
                    return Math.Max(1, Math.Abs(int.Parse(row[headerIndex]) - previousValue));
                }
            }
            catch (FormatException)
            {
                return 1;
            }
            return 1;
        }

        /// <summary>
        /// Gives how many positions a column spans: the distinct count after a full scan, and 1 for
        /// blank, unknown or untracked columns.
        /// </summary>
        public int DetermineSize(string column)
        {
            if (string.IsNullOrWhiteSpace(column))
            {
                return 1;
            }

            int headerIndex = Payload.Header.IndexOf(column);
            if (headerIndex < 0)
            {
                return 1;
            }

            // A partial scan may miss values, so size is worked out from the span rather than
            // counted. For example, values 1 to 40 with a step of 2 give (40-1)/2+1 = 20.
            // GetSortedValues throws if the column has no integer values.
            if (IsPartial)
            {
                var sortedValues = GetSortedValues(headerIndex);
                int size = sortedValues.Last() - sortedValues.First();
                int increment = DetermineIncrement(column);
                if (increment > 1)
                {
                    size /= increment;
                }
                size++;
                return size;
            }

            if (_distinctValues.ContainsKey(headerIndex))
            {
                return _distinctValues[headerIndex].Item1.Count;
            }

            return 1;
        }

        /// <summary>
        /// Sorts in place once and swaps in a new tuple to record it, since Tuple items are
        /// read-only. Callers get the stored list itself, and an untracked position throws
        /// KeyNotFoundException.
        /// </summary>
        private List<int> GetSortedValues(int headerIndex)
        {
            var items = _distinctValues[headerIndex].Item1;
            if (!_distinctValues[headerIndex].Item2)
            {
                items.Sort();
                _distinctValues[headerIndex] = new Tuple<List<int>, bool>(items, true);
            }
            return items;
        }

        /// <summary>
        /// Returns the smallest distinct integer, so 3, 1, 2 gives 1. Blank or unknown names give
        /// 1, and the column must have recorded integers.
        /// </summary>
        public int DetermineStart(string column)
        {
            if (string.IsNullOrWhiteSpace(column))
            {
                return 1;
            }

            int headerIndex = Payload.Header.IndexOf(column);
            if (headerIndex < 0)
            {
                return 1;
            }

            var distinctValues = GetSortedValues(headerIndex);

            if (distinctValues == null || distinctValues.Count==0)
            {
                return 1;
            }
            return distinctValues.First();
        }

        /// <summary>
        /// The null-conditional call does nothing when there are no subscribers; subclasses can
        /// override to intercept progress.
        /// </summary>
        protected virtual void RaiseProgressChanged(ProgressEventArgs e)
        {
            ProgressChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Unknown headers and columns never reached in the scan report String.
        /// </summary>
        public DataType GetHeaderType(string currentHeader)
        {
            int index = Payload.Header.IndexOf(currentHeader);
            if (index >= 0 && _headerToTypes.ContainsKey(index))
            {
                return _headerToTypes[index];
            }
            return DataType.String;
        }
        /// <summary>
        /// Compared against lower-cased cell text, so an upper-case X also matches.
        /// </summary>
        public const string FillerChar = "x";
        /// <summary>
        /// Name-matched columns with more distinct values than this are passed over in
        /// FindBestCandidate.
        /// </summary>
        private const int MaxSize = 999;
        /// <summary>
        /// Cap on rows read, blank rows included, before RunAnalysis stops and marks the result
        /// partial.
        /// </summary>
        private const int MaxLineAnalysis = 20000;

        private readonly ILogger _logger;
        /// <summary>
        /// Keyed by zero-based cell position, not by header name.
        /// </summary>
        private readonly Dictionary<int, DataType> _headerToTypes = new Dictionary<int, DataType>();
        /// <summary>
        /// Per position, Item1 holds the distinct integers and Item2 whether that list has been
        /// sorted.
        /// </summary>
        private readonly Dictionary<int, Tuple<List<int>, bool>> _distinctValues = new Dictionary<int, Tuple<List<int>, bool>>();
        /// <summary>
        /// Entries are removed rather than set to false, so presence alone marks a filler column.
        /// </summary>
        private readonly Dictionary<int, bool> _isFourRowCandidate = new Dictionary<int, bool>();

        /// <summary>
        /// Matched exactly and case-sensitively against headers; the list is public and mutable, so
        /// entries added before RunAnalysis are checked too.
        /// </summary>
        public readonly List<string> ReservedTraitList = new List<string>
        {
            "Weight", "Moisture", "TestWeight","HopperWeight", ReservedTraits.TestWeightTrait.DisplayName, "__QuickNote", "Harvest Sequence"
        };
    }
}
