/*
 * Writes a CSV backup log for one map, with one row per cycle, plot total, trait value or raw list
 * and a header row that grows as new columns appear. Initialize must run first: it picks the file
 * as the map name plus ".csv" and sets up the writer, and every logging path then reaches Write,
 * which checks the licence and the initialized state. The logging methods fill one field per entry
 * in HeaderColumns, mapping known column names to fixed values and other names to dependency or
 * additional data. When a row brings new names, the header is merged, re-sorted and written again
 * before that row. Static flags shared by all instances (weight, moisture, test weight, cycle
 * data, repetitive data) decide the default columns; GetHeaderColumnsFromTemplate and Initialize
 * set them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using ELBELIA.Alta.Logging;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Devices;
using ELBELIA.Devices.DeviceProperties;
using System.Threading.Tasks;
using ELBELIA.Alta.Core.Logging;
using ELBELIA.Alta.Plugins.Licensing;
using JS.Common.Logging;
using Mvvm.Overlay.Notification;
using Microsoft.Scripting.Utils;

namespace ELBELIA.Alta.Managers
{
    /// <summary>
    /// Handles the logging of the data from each plot as one line in a document
    /// </summary>
    public class BackupLog : IBackupLog
    {
        #region Constructor

        /// <summary>
        /// Only the logger is checked for null. A null licence manager is kept as is, and Write
        /// then skips every row.
        /// </summary>
        public BackupLog(IPluginLicenseManager licenseManager, ISettings settings, Microsoft.Extensions.Logging.ILogger<BackupLog> logger)
        {
            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }

            // The Microsoft logger is wrapped so the rest of the class logs through the adapter's
            // Error and WarnFormatted calls.
            _logger = new MicrosoftLoggerAdapter(logger);
            this._licenseManager = licenseManager;
            _settings = settings;
        }

        #endregion

        #region Properties

        public static string BackupLogRoot
        {
            get
            {
                // Reads the static application settings, while Initialize builds the file path
                // from the injected settings' BackupLogDirectory.
                return Settings.Default.BacklogsDirectory;
            }
        }

        public string FilePath
        {
            get
            {
                return _filePath;
            }
        }

        private IList<string> HeaderColumns
        {
            get
            {
                // Built on first read from SortHeader(null), so it starts as the default columns
                // followed by ID2, Trait Name and Trait Data.
                return _headerColumns ?? (_headerColumns = SortHeader(null));
            }
            set
            {
                // Assigning an equal sequence does nothing; any other list is re-sorted by
                // SortHeader, so the stored order may differ from the order assigned.
                if (!_headerColumns.SequenceEqual(value))
                {
                    _headerColumns = SortHeader(value);
                }
            }
        }

        public bool Initialized { get; private set; }

        public string MapName
        {
            get
            {
                return _mapName;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        ///   Called when the Backup log has to be initialized
        /// </summary>
        /// <param name="mapName"> Name for the log </param>
        /// <param name="writer"> the writer that will save this to the FileSystem </param>
        public void Initialize(String mapName, ICsvWriter writer)
        {
            // These flags are static, so resetting them here changes the default header of every
            // BackupLog instance and of the static header helpers.
            _hasRepetitiveData = false;

            _hasTestWeight = true;
            _hasMoisture = true;

            _mapName = mapName;

            // The name is checked after being stored, so a failed call still leaves _mapName set
            // to the rejected value.
            if (string.IsNullOrEmpty(mapName))
            {
                var error = new ArgumentNullException("mapName");
                _logger.Error(Resource.BackupLog_Initialize_The_Backuplog_requires_a_valid_mapName_to_be_used_as_the_log_file_name_, error);
                throw error;
            }

            if (writer == null)
            {
                // When the caller passes no writer, a CsvWriter is built from the same injected
                // settings.
                writer = new CsvWriter(_settings);
            }

            _csvWriter = writer;

            // For example, a map named North gives North.csv inside the settings'
            // BackupLogDirectory.
            _filePath = Path.Combine(_settings.BackupLogDirectory, mapName + ".csv");

            try
            {
                _csvWriter.Initialize(_filePath);
            }
            catch (IOException ex)
            {
                // The Retry action calls Initialize again with the same name and writer, which is
                // the newly created CsvWriter when none was passed.
                UserNotification.SendError(ex.Message, Resource.BackupLog_Initialize_Failed_to_initialize_backup_log,
                                           UserNotificationAction.ForAction(() => Initialize(mapName, writer), Resource.MessageBtnRetry),
                                           UserNotificationAction.NoOp(Resource.MessageBtn_Ignore));
            }

            // Set even when the writer's Initialize threw an IOException, because that exception
            // is caught above.
            Initialized = true;
        }

        /// <summary>
        ///   Logs the given CycleData as one line in the log
        /// </summary>
        /// <param name="time"> Time the given cycle data occured </param>
        /// <param name="data"> Data to log </param>
        /// <param name="cycleCount"> Which cycle we are currently on </param>
        /// <param name="range"> What range we are in, with what this cycle belongs to </param>
        /// <param name="row"> What row we are in, with what this cycle data belongs to </param>
        /// <param name="id2"> The ID2 of the current location/plot </param>
        public void LogCycle(DateTime time, CycleData data, int cycleCount, string range, string row, string id2)
        {
            CheckInitilization();

            var sortedData = new List<string>();

            // HeaderColumns is read through its getter, which builds the default header on first
            // use.
            if (HeaderColumns != null)
            {
                //Do we need to now write the updated header Columns
                IList<string> currentHeaderColumns = GetHeaderColumnsFromCycleData(data);

                // Union keeps the current order and appends only names not yet present, so a
                // larger count means the cycle brought new columns. For example, eight current
                // columns plus a new Protein dependency give nine, and the header is set,
                // re-sorted and written again.
                var combinedColumns = HeaderColumns.Union(currentHeaderColumns).ToList();
                if (combinedColumns.Count() != HeaderColumns.Count)
                {
                    HeaderColumns = combinedColumns;
                    // The header row is written into the file before the data row, so the file can
                    // hold several header rows as columns are added.
                    Write(HeaderColumns);
                }
            }
            else
            {
                //Redefine the headers
                WriteHeader(GetHeaderColumnsFromCycleData(data));
            }

            //Get the standard dependency values and them combine the additionaldata as the UDP
            var rawData = new Dictionary<string, IDeviceProperty>();
            var udpsAndValues = new Dictionary<string, object>();
            // Weight sources are read first, then moisture, then test weight, so with the indexer
            // a later source replaces an earlier one of the same display name.
            if (data.Weight != null && data.Weight.DependencyValues != null)
            {
                foreach (var rawValue in data.Weight.DependencyValues)
                {
                    // The indexer keeps the last value when two dependency values, or weight and
                    // moisture sources, share a display name.
                    rawData[rawValue.Key.DisplayName] = rawValue.Key;
                }

                foreach (var rawUDPAndValue in data.Weight.DependencyValues)
                {
                    udpsAndValues[rawUDPAndValue.Key.DisplayName] = rawUDPAndValue.Value;
                }
            }

            // Moisture values replace weight values with the same display name.
            if (data.Moisture != null && data.Moisture.DependencyValues != null)
            {
                foreach (var rawValue in data.Moisture.DependencyValues)
                {
                    rawData[rawValue.Key.DisplayName] = rawValue.Key;
                }

                foreach (var rawUDPAndValue in data.Moisture.DependencyValues)
                {
                    udpsAndValues[rawUDPAndValue.Key.DisplayName] = rawUDPAndValue.Value;
                }
            }

            // Test weight values are read last and replace both weight and moisture values with
            // the same display name.
            if (data.TestWeight != null && data.TestWeight.DependencyValues != null)
            {
                foreach (var rawValue in data.TestWeight.DependencyValues)
                {
                    rawData[rawValue.Key.DisplayName] = rawValue.Key;
                }

                foreach (var rawUDPAndValue in data.TestWeight.DependencyValues)
                {
                    udpsAndValues[rawUDPAndValue.Key.DisplayName] = rawUDPAndValue.Value;
                }
            }

            // Additional data only fills names not taken by a dependency value; a clash is logged
            // as a warning and the dependency value stays.
            foreach (var additionalData in data.AdditionalData)
            {
                if (rawData.ContainsKey(additionalData.Key.DisplayName) || udpsAndValues.ContainsKey(additionalData.Key.DisplayName))
                {
                    _logger.WarnFormatted("Cannot log dependency data from {0} with value {1} because value {2} already exists", additionalData.Key.DisplayName, additionalData.Value, udpsAndValues[additionalData.Key.DisplayName]);
                }
                else
                {
                    rawData.Add(additionalData.Key.DisplayName, additionalData.Key);
                    udpsAndValues.Add(additionalData.Key.DisplayName, additionalData.Value);
                }
            }

            foreach (var column in HeaderColumns)
            {
                // With repetitive data, a column such as Weight followed by a colon and the date
                // maps back to Weight, so it hits the case below.
                var cleanColumn = GetAdjustedColumn(column);
                switch (cleanColumn)
                {
                    case "__Date/Time":
                        sortedData.Add(time.ToString());
                        break;
                    case "Range":
                        sortedData.Add(range ?? string.Empty);
                        break;
                    case "Row":
                        sortedData.Add(row ?? string.Empty);
                        break;
                    case "ID2":
                        sortedData.Add(id2 ?? string.Empty);
                        break;
                    case "Cycle":
                        if (data is SubSampleData)
                        {
                            var subSampleData = (SubSampleData)data;
                            // A sub-sample joins cycle and sample number with a dot, so cycle 3,
                            // sample 2 gives 3.2.
                            sortedData.Add(cycleCount.ToString(CultureInfo.CurrentCulture) + "." + subSampleData.SampleNumber.ToString(CultureInfo.CurrentCulture));
                        }
                        else
                        {
                            sortedData.Add(cycleCount.ToString(CultureInfo.CurrentCulture));
                        }
                        break;
                    case "Weight":
                        if (data.Weight != null)
                        {
                            // Measured values use the backup log formatters with the units carried
                            // by the data itself.
                            sortedData.Add(DevicePropertyFormatter.GetConvertedValueAsStringInDisplayUnits(GrainGageDataUnits.WeightDataSourceBackupLogFormatter, data.Weight.Units, data.Weight.Data));
                        }
                        else
                        {
                            sortedData.Add(string.Empty);
                        }

                        break;
                    case "Moisture":
                        if (data.Moisture != null)
                        {
                            sortedData.Add(DevicePropertyFormatter.GetConvertedValueAsStringInDisplayUnits(GrainGageDataUnits.MoistureDataSourceBackupLogFormatter, data.Moisture.Units, data.Moisture.Data));
                        }
                        else
                        {
                            sortedData.Add(string.Empty);
                        }

                        break;
                    case "TestWeight":
                        if (data.TestWeight != null)
                        {
                            sortedData.Add(DevicePropertyFormatter.GetConvertedValueAsStringInDisplayUnits(GrainGageDataUnits.TestWeightDataSourceBackupLogFormatter, data.TestWeight.Units, data.TestWeight.Data));
                        }
                        else
                        {
                            sortedData.Add(string.Empty);
                        }

                        break;
                    default:
                        IDeviceProperty controllerProperty;
                        object udpValue;
                        // Lookup uses the raw column name; a column with no matching dependency or
                        // additional value gets an empty field so the row keeps one field per
                        // header column.
                        if (rawData.TryGetValue(column, out controllerProperty) && udpsAndValues.TryGetValue(column, out udpValue))
                        {
                            sortedData.Add(DevicePropertyFormatter.GetConvertedValueAsStringInDisplayUnits(controllerProperty.Formatter, controllerProperty.DevicePropertyUnits, udpValue));
                        }
                        else
                        {
                            sortedData.Add("");
                        }

                        break;
                }
            }

            // The row has exactly as many fields as HeaderColumns, in the same order.
            Write(sortedData);
        }

        public void LogCycle(DateTime time, CycleData data, int cycleCount, PlotPosition plot, PhysicalToDisplayConverter plotDisplayConverter, string id2)
        {
            // The physical range and row are turned into invariant-culture strings and then into
            // display positions before the string-based overload runs.
            LogCycle(time, data, cycleCount, plotDisplayConverter.CalculateDisplayRangePosition(plot.Range.ToString(CultureInfo.InvariantCulture)),
                plotDisplayConverter.CalculateDisplayRowPosition(plot.Row.ToString(CultureInfo.InvariantCulture)), id2);
        }

        public void LogData(DateTime time, Dictionary<string, string> data, PlotPosition plot, Identifier id2)
        {
            CheckInitilization();

            // New trait names below are appended with List.Add and do not pass through the setter,
            // so they land at the end without re-sorting.
            if (HeaderColumns == null)
            {
                HeaderColumns = new List<string>();
            }

            var writeHeader = false;

            // Any dictionary key not yet a column becomes one, and the header is written again
            // once, after all keys are checked.
            foreach (var trait in data.Keys)
            {
                if (!HeaderColumns.Contains(trait))
                {
                    HeaderColumns.Add(trait);
                    writeHeader = true;
                }
            }

            if (writeHeader)
            {
                Write(HeaderColumns);
            }

            var fields = new List<string>();
            foreach (var column in HeaderColumns)
            {
                var cleanColumn = GetAdjustedColumn(column);
                switch (cleanColumn)
                {
                    case "__Date/Time":
                        fields.Add(time.ToString());
                        break;
                    case "Range":
                        // Unlike the cycle and total paths, range and row here are the physical
                        // plot numbers in the current culture, with no display conversion.
                        fields.Add(plot.Range.ToString(CultureInfo.CurrentCulture));
                        break;
                    case "Row":
                        fields.Add(plot.Row.ToString(CultureInfo.CurrentCulture));
                        break;
                    case "Cycle":
                        // Trait rows carry no cycle or measured values, so these columns stay
                        // empty.
                        fields.Add("");
                        break;
                    case "ID2":
                        fields.Add(id2 != null ? id2.DisplayName : "");
                        break;
                    case "Weight":
                    case "Moisture":
                    case "TestWeight":
                        fields.Add("");
                        break;
                    default:
                        var currentColumn = column;
                        // When no key matches, FirstOrDefault yields a pair whose Value is null,
                        // which becomes an empty field.
                        var value = data.Where(trait => trait.Key == currentColumn).FirstOrDefault();
                        fields.Add(value.Value == null ? "" : value.Value);
                        break;
                }
            }

            Write(fields);
        }

        public void LogData(IList<string> data)
        {
            // Fields go straight to Write in the given order, with no check against the header.
            Write(data);
        }

        /// <summary>
        /// Logs the total plot with computed moisture/test weight data.
        /// </summary>
        /// <param name="time">Time the given PlotData data occurred.</param>
        /// <param name="data">Data to log.</param>
        /// <param name="plot">The plot being logged.</param>
        /// <param name="displayConverter">The PhysicalToDisplayConverter for logging display rows/ranges.</param>
        /// <param name="id2">The ID2 of the current location/plot.</param>
        public void LogPlotTotal(DateTime time, PlotData data, PlotPosition plot, PhysicalToDisplayConverter displayConverter, string id2)
        {
            CheckInitilization();

            var sortedData = new List<string>();

            if (HeaderColumns == null)
            {
                HeaderColumns = GetDefaultHeader();
            }

            var newColumns = GetHeaderColumnsFromPlotData(data);
            var combinedColumns = HeaderColumns.Union(newColumns).ToList();
            // SequenceEqual detects any change in columns or order, which is stricter than the
            // count check in LogCycle.
            if (!combinedColumns.SequenceEqual(HeaderColumns))
            {
                HeaderColumns = combinedColumns;
                Write(HeaderColumns);
            }

            //Get the standard dependency values and them combine the additionaldata as the UDP
            var rawData = new Dictionary<string, IDeviceProperty>();
            var udpsAndValues = new Dictionary<string, object>();

            // Here the first value for a display name is kept and later ones are ignored, unlike
            // LogCycle, which keeps the last.
            foreach (var dependencyValue in data.AdditionalData)
            {
                if (!rawData.ContainsKey(dependencyValue.Key.DisplayName))
                {
                    rawData.Add(dependencyValue.Key.DisplayName, dependencyValue.Key);
                }

                if (!udpsAndValues.ContainsKey(dependencyValue.Key.DisplayName))
                {
                    udpsAndValues.Add(dependencyValue.Key.DisplayName, dependencyValue.Value);
                }
            }

            foreach (var column in HeaderColumns)
            {
                var cleanColumn = GetAdjustedColumn(column);
                switch (cleanColumn)
                {
                    case "__Date/Time":
                        sortedData.Add(time.ToString());
                        break;
                    case "Range":
                        var displayRange = displayConverter.CalculateDisplayRangePosition(plot.Range.ToString(CultureInfo.InvariantCulture));
                        sortedData.Add(displayRange);
                        break;
                    case "Row":
                        var displayRow = displayConverter.CalculateDisplayRowPosition(plot.Row.ToString(CultureInfo.InvariantCulture));
                        sortedData.Add(displayRow);
                        break;
                    case "Cycle":
                        // A T in the Cycle column marks the row as a plot total rather than a
                        // numbered cycle.
                        sortedData.Add("T");
                        break;
                    case "ID2":
                        sortedData.Add(id2 ?? "");
                        break;
                    case "Weight":
                        // Weight, Moisture and TestWeight are each checked for null.
                        sortedData.Add(data.Weight != null && data.Weight.Data.HasValue ? DevicePropertyFormatter.GetConvertedValueAsStringInDisplayUnits(GrainGageDataUnits.WeightDataSourceFormatter, GrainGageDataUnits.WeightDataSourceUnits, data.Weight.Data.Value) : string.Empty);
                        break;
                    case "Moisture":
                        sortedData.Add(data.Moisture == null || !data.Moisture.Data.HasValue ? string.Empty : DevicePropertyFormatter.GetConvertedValueAsStringInDisplayUnits(GrainGageDataUnits.MoistureDataSourceFormatter, GrainGageDataUnits.MoistureDataSourceUnits, data.Moisture.Data.Value));
                        break;
                    case "TestWeight":
                        sortedData.Add(data.TestWeight == null || !data.TestWeight.Data.HasValue ? string.Empty : DevicePropertyFormatter.GetConvertedValueAsStringInDisplayUnits(GrainGageDataUnits.TestWeightDataSourceFormatter, GrainGageDataUnits.TestWeightDataSourceUnits, data.TestWeight.Data.Value));
                        break;
                    default:
                        IDeviceProperty controllerProperty;
                        object udpValue;
                        if (rawData.TryGetValue(column, out controllerProperty) && udpsAndValues.TryGetValue(column, out udpValue))
                        {
                            // The value is first converted into display units, and then the
                            // property's own formatter renders it as a string in those units.
                            object rawValue = DevicePropertyFormatter.GetConvertedValueInDisplayUnits(controllerProperty.DevicePropertyUnits, udpValue);
                            sortedData.Add(controllerProperty.Formatter.GetValueAsString(rawValue, DevicePropertyFormatter.DisplayUnits));
                        }
                        else
                        {
                            sortedData.Add("");
                        }
                        break;
                }
            }

            Write(sortedData);
        }

        public async Task LogTraitData(IMapStorageAccess mapStorageAccess, IIdentifierContext identifierContext, TraitDataKey dataKey, string value)
        {
            // No initialization check happens here directly; Write performs it when the licence
            // allows the row.
            var sortedData = new List<string>();

            // The row is stamped with the local time when it is logged, not a time carried by the
            // trait data.
            var timestamp = DateTime.Now;
            var plot = new PlotPosition(dataKey.PlotKey.PlotRange, dataKey.PlotKey.PlotRow);

            // Add the trait data to the **properly sorted fields** (OMG!)
            foreach (var column in HeaderColumns)
            {
                var cleanColumn = GetAdjustedColumn(column);
                switch (cleanColumn)
                {
                    case "__Date/Time":
                        sortedData.Add(timestamp.ToString());
                        break;
                    case "Range":
                        // Range and row come from the plot key and go through the map's display
                        // converter, as in LogPlotTotal.
                        var displayRange = mapStorageAccess.PlotDisplayConverter.CalculateDisplayRangePosition(plot.Range.ToString(CultureInfo.InvariantCulture));
                        sortedData.Add(displayRange);
                        break;
                    case "Row":
                        var displayRow = mapStorageAccess.PlotDisplayConverter.CalculateDisplayRowPosition(plot.Row.ToString(CultureInfo.InvariantCulture));
                        sortedData.Add(displayRow);
                        break;
                    case "ID2":
                        // The ID2 lookup is awaited only when the header holds an ID2 column.
                        var id2 = await identifierContext.GetId2Value(dataKey.PlotKey);
                        sortedData.Add(id2 ?? string.Empty);
                        break;
                    case "Trait Name":
                        sortedData.Add(dataKey.TraitName ?? string.Empty);
                        break;
                    case "Trait Data":
                        sortedData.Add(value ?? string.Empty);
                        break;
                    default:
                        // Cycle, Weight, Moisture, TestWeight and any other column stay empty on
                        // trait rows.
                        sortedData.Add(string.Empty);
                        break;
                }
            }

            Write(sortedData);
        }

        public Task LogTraitData(IMapStorageAccess mapStorageAccess, IIdentifierContext identifierContext, TraitData data)
        {
            // Convert the trait data to strings
            string traitValue;
            switch (data.DataType)
            {
                case DataType.Integer:
                    // An as-cast yields null when the boxed value has another type, so a
                    // mismatched or missing value logs as an empty string.
                    var intValue = data.Value as int?;
                    traitValue = intValue.HasValue ? intValue.Value.ToString(CultureInfo.CurrentCulture) : string.Empty;
                    break;
                case DataType.Numeric:
                    var doubleValue = data.Value as double?;
                    traitValue = doubleValue.HasValue ? doubleValue.Value.ToString(CultureInfo.CurrentCulture) : string.Empty;
                    break;
                case DataType.Date:
                    var dateValue = data.Value as DateTime?;
                    // Dates use the current culture's short date form, and numbers use the current
                    // culture too.
                    traitValue = dateValue.HasValue ? dateValue.Value.ToShortDateString() : string.Empty;
                    break;
                case DataType.Text:
                    traitValue = data.Value == null ? string.Empty : data.Value.ToString();
                    break;
                default:
                    // A DataType outside the four handled ones throws before anything is written.
                    throw new ArgumentOutOfRangeException();
            }

            return LogTraitData(mapStorageAccess, identifierContext, data.TraitKey, traitValue);
        }

        /// <summary>
        ///   Sorts the Header by how it was loaded
        /// </summary>
        /// <param name="newHeaders"> The new headers </param>
        /// <returns></returns>
        public IList<string> SortHeader(IEnumerable<string> newHeaders)
        {
            // GetDefaultHeader returns a new list on each call, so adding to it here does not
            // change later defaults.
            IList<string> headers = GetDefaultHeader();

            if (newHeaders != null)
            {
                // Header should be ordered by default and then any new headers in alphabetical order
                foreach (var newHeader in newHeaders.OrderBy(x => x).Where(value => !headers.Contains(value) && !GetEndingHeaders().Contains(value)))
                {
                    headers.Add(newHeader);
                }
            }

            // The ending columns always close the header, whatever was passed in.
            headers.AddRange(GetEndingHeaders());

            return headers;
        }

        /// <summary>
        ///   Re-Writes the header
        /// </summary>
        /// <param name="header"> The new header to write </param>
        public void WriteHeader(IList<string> header)
        {
            CheckInitilization();

            // The header is replaced only when the new one has a name that the current header
            // lacks. A new list that adds no columns is ignored.
            if (HeaderColumns != null && !header.Except(HeaderColumns).Any())
            {
                return;
            }

            // The assignment goes through the setter, so the written header is the SortHeader
            // order, not the order passed in.
            HeaderColumns = header;

            // An empty header is stored but no row is written for it.
            if (HeaderColumns != null && HeaderColumns.Count > 0)
            {
                Write(HeaderColumns);
            }
        }

        /// <summary>
        ///   Fetches The Fields from the given traits
        /// </summary>
        /// <param name="traits"> The traits we are going to use </param>
        /// <returns> </returns>
        public static IList<string> GetColumnNamesFromTraits(IList<Trait> traits)
        {
            // Display names keep the order of the given traits.
            return traits.Select(trait => trait.DisplayName).ToList();
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Read once when the type is first used, so later changes to the current culture do not
        /// affect it.
        /// </summary>
        public static readonly string ListSeperator = CultureInfo.CurrentCulture.TextInfo.ListSeparator;

        public static IList<string> GetDefaultHeader()
        {
            // These three columns open every default header.
            var header = new List<string> {"__Date/Time", "Range", "Row"};

            // Cycle appears when weight or per-plot cycle data is expected.
            if (_hasWeight || _hasCycleData)
            {
                header.Add("Cycle");
            }

            if (_hasWeight)
            {
                // Moisture and test weight columns are added only when weight is present. For
                // example, with weight and moisture but no test weight and no repetitive data, the
                // header is __Date/Time, Range, Row, Cycle, Weight, Moisture.
                header.Add("Weight" + GetRepId());

                if (_hasMoisture)
                {
                    header.Add("Moisture" + GetRepId());
                }

                if (_hasTestWeight)
                {
                    header.Add("TestWeight");
                }
            }

            return header;
        }

        public static IList<string> GetEndingHeaders()
        {
            // A new list is returned on each call, so callers may add to it freely.
            return new List<string> {"ID2", "Trait Name", "Trait Data"};
        }

        private static IList<string> GetHeaderColumnsFromPlotData(PlotData plotData)
        {
            var returnData = GetDefaultHeader().ToList();

            if (plotData.Weight != null && plotData.Weight.DependencyValues != null)
            {
                // Dependency names are added without checking for duplicates; callers merge with
                // Union, which drops repeats.
                returnData.AddRange(plotData.Weight.DependencyValues.Keys.Select(key => key.DisplayName));
            }

            if (plotData.Moisture != null && plotData.Moisture.DependencyValues != null)
            {
                returnData.AddRange(plotData.Moisture.DependencyValues.Keys.Select(key => key.DisplayName));
            }

            if (plotData.TestWeight != null && plotData.TestWeight.DependencyValues != null)
            {
                returnData.AddRange(plotData.TestWeight.DependencyValues.Keys.Select(key => key.DisplayName));
            }

            if (plotData.AdditionalData != null)
            {
                foreach (var value in plotData.AdditionalData)
                {
                    // Additional data names are added only once and after all dependency names.
                    if (!returnData.Contains(value.Key.DisplayName))
                    {
                        returnData.Add(value.Key.DisplayName);
                    }
                }
            }

            return returnData;
        }

        public static IList<string> GetHeaderColumnsFromCycleData(CycleData cycleData)
        {
            // Same steps as for plot data, applied to one cycle's sources.
            var returnData = GetDefaultHeader().ToList();

            if (cycleData.Weight != null && cycleData.Weight.DependencyValues != null)
            {
                returnData.AddRange(cycleData.Weight.DependencyValues.Keys.Select(key => key.DisplayName));
            }

            if (cycleData.Moisture != null && cycleData.Moisture.DependencyValues != null)
            {
                returnData.AddRange(cycleData.Moisture.DependencyValues.Keys.Select(key => key.DisplayName));
            }

            if (cycleData.TestWeight != null && cycleData.TestWeight.DependencyValues != null)
            {
                returnData.AddRange(cycleData.TestWeight.DependencyValues.Keys.Select(key => key.DisplayName));
            }

            if (cycleData.AdditionalData != null)
            {
                foreach (var value in cycleData.AdditionalData)
                {
                    if (!returnData.Contains(value.Key.DisplayName))
                    {
                        returnData.Add(value.Key.DisplayName);
                    }
                }
            }

            return returnData;
        }

        /// <summary>
        /// Get the column names from the given template, grain gage connection state and cycle data flag.
        /// </summary>
        /// <param name="template">The template containing the columns.</param>
        /// <param name="grainGageConnected"></param>
        /// <param name="hasCycleData">True if the template source has per plot cycle data such as per plot weight.</param>
        /// <returns>A list of string that are the columns.</returns>
        public static IList<string> GetHeaderColumnsFromTemplate(Template template, bool grainGageConnected, bool hasCycleData)
        {
            var dataCollectedColumns = new List<string>();

            // A null template returns an empty list and leaves every static flag unchanged.
            if (template == null)
            {
                return dataCollectedColumns;
            }

            // reset some settings to their default values
            _hasMoisture = false;
            _hasTestWeight = false;
            _hasCycleData = hasCycleData;

            // With no data sources weight is turned off; when sources exist but the gage is
            // connected and no weight source appears, _hasWeight keeps its previous value.
            if (template.DataSources == null || template.DataSources.Count == 0)
            {
                _hasWeight = false;
            }
            else
            {
                if (grainGageConnected == false)
                {
                    _hasWeight = false;
                }

                foreach (var dataSource in template.DataSources)
                {
                    // A weight source turns weight on even when the gage is not connected, since
                    // this check runs after the one above, and its Repetitive flag decides the
                    // date suffix on the Weight and Moisture columns.
                    if (dataSource.Key == ReservedTraits.WeightTrait)
                    {
                        _hasRepetitiveData = dataSource.Key.Repetitive;
                        _hasWeight = true;
                    }
                    else if (dataSource.Key == ReservedTraits.MoistureTrait)
                    {
                        _hasMoisture = true;
                    }
                    else if (dataSource.Key == ReservedTraits.TestWeightTrait)
                    {
                        _hasTestWeight = true;
                    }
                    else
                    {
                        // Reserved weight, moisture and test weight keys add no column of their
                        // own name here because GetDefaultHeader provides them.
                        dataCollectedColumns.Add(dataSource.Key.DisplayName);
                    }

                    // Each data source's own traits are added as columns, whether or not the
                    // source is reserved.
                    dataCollectedColumns.AddRange(dataSource.Value.Select(t => t.DisplayName));
                }
            }

            // The default header is built after the flags above are set, so it reflects this
            // template.
            var defaultAndCollectedColumns = GetDefaultHeader().ToList();
            defaultAndCollectedColumns.AddRange(dataCollectedColumns);
            return defaultAndCollectedColumns;
        }

        [Localizable(false)]
        public void Write(IList<string> fields)
        {
            // Without a licence manager nothing is ever written.
            if (_licenseManager == null)
            {
                ErrorLogger.Error("Failed to find a license provision and data will not be logged to backup log");
                return;
            }

            // The BackupLog feature must be enabled; otherwise the row is dropped with an info
            // message.
            if (!_licenseManager.IsFeatureEnabled("BackupLog"))
            {
                ErrorLogger.Info("Data won't be logged if the license is not active");
                return;
            }

            // The lock serializes writes on this instance, so rows and header rows from different
            // threads do not interleave.
            lock (_writeLocker)
            {
                // Checked inside the lock, so an uninitialized log throws
                // InvalidOperationException here rather than reaching the writer.
                CheckInitilization();
                try
                {
                    _csvWriter.Write(fields);
                }
                catch (IOException ex)
                {
                    // The Retry action sends the same fields to Write again, going through the
                    // licence and lock checks once more.
                    UserNotification.SendError(ex.Message, Resource.BackupLog_Write_Failed_to_write_to_backup_log, UserNotificationAction.ForAction(() => Retry(fields), Resource.MessageBtnRetry), UserNotificationAction.NoOp(Resource.MessageBtn_Ignore));
                }
            }
        }

        /// <summary>
        /// One lock per instance; separate BackupLog objects do not share it.
        /// </summary>
        private readonly object _writeLocker = new object();

        private static string GetRepId()
        {
            if (_hasRepetitiveData)
            {
                // For example, with repetitive data Weight becomes Weight, a colon and today's
                // short date, so each day gets its own column.
                return string.Format(":{0}",DateTime.Now.ToShortDateString());
            }

            return string.Empty;
        }
 
        private void CheckInitilization()
        {
            // Called by each public logging path and by Write, so use before Initialize fails with
            // both a log entry and an exception.
            if (!Initialized)
            {
                _logger.Error(Resource.BackupLog_CheckInitilization_The_backup_logger_must_be_initialized_before_performing_this_operation);
                throw new InvalidOperationException(Resource.BackupLog_CheckInitilization_The_backup_logger_must_be_initialized_before_performing_this_operation);
            }
        }

        private string GetAdjustedColumn(string column)
        {
            var cleanColumn = column;

            if (_hasRepetitiveData)
            {
                // Only with repetitive data are dated columns mapped back, so that the value
                // switch in each logging method still matches Weight and Moisture.
                if (column.Contains("Weight") && column.Contains(":"))
                {
                    cleanColumn = "Weight";
                }
                else if (column.Contains("Moisture") && column.Contains(":"))
                {
                    cleanColumn = "Moisture";
                }
            }

            return cleanColumn;
        }

        [Localizable(false)]
        private void Retry(IList<string> fields)
        {
            // Write may raise another notification if it fails again; the fields are then logged,
            // joined by spaces.
            Write(fields);
            var builder = new StringBuilder();

            foreach (var s in fields)
            {
                builder.Append(s + " ");
            }

            _logger.Error(@"Failed to write: " + builder);
        }

        #region Fields

        /// <summary>
        /// All the flags below are static and shared by every instance and by the static header
        /// builders.
        /// </summary>
        private static bool _hasMoisture;

        /// <summary>
        /// Adds a date suffix to the Weight and Moisture column names when true; set from the
        /// weight source in a template and cleared by Initialize.
        /// </summary>
        private static bool _hasRepetitiveData;

        private static bool _hasTestWeight;

        /// <summary>
        /// Starts true, so the default header includes Cycle and Weight until a template turns
        /// weight off.
        /// </summary>
        private static bool _hasWeight = true;
        /// <summary>
        /// Set from the template; adds the Cycle column even without weight.
        /// </summary>
        private static bool _hasCycleData;

        private readonly IPluginLicenseManager _licenseManager;

        private readonly ISettings _settings;

        /// <summary>
        /// Set by Initialize and used only under _writeLocker in Write.
        /// </summary>
        private ICsvWriter _csvWriter;

        private string _filePath;

        /// <summary>
        /// Backing list for HeaderColumns; LogData adds to it directly, while other paths replace
        /// it through the setter.
        /// </summary>
        private IList<string> _headerColumns;

        private ILogger _logger;

        /// <summary>
        /// Stores the name given to Initialize, which also names the CSV file.
        /// </summary>
        private string _mapName;

        #endregion

        #endregion
    }
}
