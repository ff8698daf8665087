// Stand-in for JS.Common.Csv.CsvExporter: writes a CsvPayload as comma-separated lines, quoting fields as RFC 4180 does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace JS.Common.Csv
{
    public class CsvExporter
    {
        private readonly TextWriter _writer;
        private volatile bool _cancelled;
        private readonly ManualResetEventSlim _idle = new ManualResetEventSlim(true);

        public CsvExporter(TextWriter writer)
        {
            _writer = writer ?? throw new ArgumentNullException(nameof(writer));
        }

        public event EventHandler<ProgressEventArgs> ProgressChanged;

        /// <summary>
        /// Writes the header and then each row; progress counts the rows written against the row
        /// count when the data is a collection. Stops after the current row once cancelled.
        /// </summary>
        public void ExportCsvPayload(CsvPayload payload)
        {
            if (payload == null) throw new ArgumentNullException(nameof(payload));
            _idle.Reset();
            try
            {
                _writer.WriteLine(GetDelimitedCsvRow(payload.Header));
                long total = (payload.Data as System.Collections.ICollection)?.Count ?? 0;
                long rows = 0;
                foreach (var row in payload.Data)
                {
                    if (_cancelled) break;
                    _writer.WriteLine(GetDelimitedCsvRow(row));
                    ProgressChanged?.Invoke(this, new ProgressEventArgs(++rows, total));
                }

                _writer.Flush();
            }
            finally
            {
                _idle.Set();
            }
        }

        /// <summary>
        /// Asks a running export to stop and waits up to the timeout (ms) for it to end.
        /// </summary>
        public void Cancel(int timeout)
        {
            _cancelled = true;
            _idle.Wait(timeout);
        }

        public static string GetDelimitedCsvRow(IEnumerable<string> fields)
        {
            return string.Join(",", fields.Select(Quote));
        }

        private static string Quote(string field)
        {
            if (field == null) return string.Empty;
            if (field.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0) return field;
            return "\"" + field.Replace("\"", "\"\"") + "\"";
        }
    }
}
