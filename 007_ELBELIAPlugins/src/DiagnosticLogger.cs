/*
 * Writes diagnostic readings as CSV rows through log4net, keeping a header of column names that
 * always starts with Date and Time and only grows. LogData appends any name it has not seen to the
 * header, writes the header row again, then lays out the row in header order.
 * AddDiagnosticNameToHeader registers columns ahead of time without writing anything, and
 * WriteHeader writes them. The filename constructor copies the settings of the shared diagnostic
 * appender into a separate rolling file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using JS.Common.Csv;
using log4net;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using ELBELIA.Devices;

namespace ELBELIA.Plugins
{
    [SuppressMessage("ReSharper", "RedundantNameQualifier")]
    public class DiagnosticLogger : IDiagnosticLogger
    {
        private readonly ILog _logger;
        /// <summary>
        /// Null until the first LogData or AddDiagnosticNameToHeader call; columns keep the order
        /// in which they were added.
        /// </summary>
        private List<string> _header;
        private const string TIME_HEADER = "Time";
        private const string DATE_HEADER = "Date";

        public DiagnosticLogger()
        {
            _logger = LogManager.GetLogger("Diagnostics");
        }

        public DiagnosticLogger(string filename) : this()
        {
            // The appender is read from the Diagnostics logger set by this() before _logger is
            // replaced, so its settings can be copied.
            var rootAppender = (RollingFileAppender) ((Logger) _logger.Logger).GetAppender("DiagnosticAppender");

            _logger = LogManager.GetLogger(filename);

            // The new file goes in the same folder as the shared diagnostic file, e.g. a shared
            // file in Logs with filename x.csv gives Logs\x.csv.
            var directory = Path.GetDirectoryName(rootAppender.File);
            var newAppender = new RollingFileAppender
                              {
                                  AppendToFile = rootAppender.AppendToFile,
                                  Layout = rootAppender.Layout,
                                  MaximumFileSize = rootAppender.MaximumFileSize,
                                  MaxFileSize = rootAppender.MaxFileSize,
                                  File = Path.Combine(directory, filename),
                                  DatePattern = rootAppender.DatePattern,
                                  ImmediateFlush = rootAppender.ImmediateFlush,
                                  MaxSizeRollBackups = rootAppender.MaxSizeRollBackups,
                                  RollingStyle = rootAppender.RollingStyle,
                                  StaticLogFileName = rootAppender.StaticLogFileName
                              };

            // A log4net appender has to be activated after its properties are set before it can
            // open the file.
            newAppender.ActivateOptions();

            ((Logger) _logger.Logger).RemoveAllAppenders();

            ((Logger) _logger.Logger).AddAppender(newAppender);
        }

        public void LogData(Dictionary<string, string> data)
        {
            var headerChanged = false;

            if (_header == null)
                _header = GetDefaultHeader();

            // Each new key becomes a column at the end and the header is written once per call, so
            // a later row can have more columns than earlier ones.
            foreach (var key in data.Keys)
            {
                if (!_header.Contains(key))
                {
                    _header.Add(key);
                    headerChanged = true;
                }
            }

            if (headerChanged)
                WriteHeader();

            var dataList = new List<string>();
            // Values follow header order, e.g. header Date,Time,Temp with data {Temp:5} gives
            // today's date, the current time and 5.
            foreach (var headerItem in _header)
            {
                // A data key named Date or Time is ignored, because those columns are always
                // filled from the clock.
                if (headerItem == DATE_HEADER)
                {
                    dataList.Add(DateTime.Now.ToShortDateString());
                }
                else if (headerItem == TIME_HEADER)
                {
                    // "HH" is a 24-hour clock, so 1 PM logs as 13 and 1 AM as 01.
                    dataList.Add(DateTime.Now.ToString("HH:mm:ss.ff", CultureInfo.CurrentCulture));
                }
                else
                {
                    // A column that is not in this call's data is left empty.
                    dataList.Add(data.ContainsKey(headerItem) ? data[headerItem] : string.Empty);
                }
            }

            _logger.Info(CsvExporter.GetDelimitedCsvRow(dataList));
        }

        private static List<string> GetDefaultHeader()
        {
            return new List<string> {DATE_HEADER, TIME_HEADER};
        }

        #region Implementation of IDiagnosticLogger

        public DiagnosticLoggerStyle Style => DiagnosticLoggerStyle.CSV_Append;

        #endregion

        #region Implementation of IDiagnosticLogger

        /// <summary>
        ///   Use for adding data to the diagnostics file that will not get written to file right away. 
        ///   Includes the Date and Time in this name by default.
        /// </summary>
        /// <param name="name"> </param>
        public void AddDiagnosticNameToHeader(string name)
        {
            // This only extends the header in memory; nothing reaches the file until WriteHeader
            // runs or LogData sees a new key.
            if (_header == null)
                _header = GetDefaultHeader();
            if (_header.Contains(name))
                return;
            _header.Add(name);
        }

        /// <summary>
        ///   Writes the header to the File. 
        ///   Includes the Date and Time in this log file by default.
        /// </summary>
        public void WriteHeader()
        {
            // Before any column is registered there is nothing to write.
            if (_header == null)
                return;

            _logger.Info(CsvExporter.GetDelimitedCsvRow(_header));
        }

        #endregion
    }
}
