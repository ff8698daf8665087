// Stands in for DorneBex.Core.Csv.CsvImporter of the maker's core library: reads a CSV text (first line the header, quoted fields allowed) and reports progress.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using DorneBex.Core.Diagnostics;
using JS.Common.Csv;

namespace DorneBex.Core.Csv
{
    public sealed class CsvImporter
    {
        private const int ProgressInterval = 500;
        private readonly TextReader _reader;

        public CsvImporter(TextReader reader)
        {
            _reader = reader ?? throw new ArgumentNullException(nameof(reader));
        }

        public char Delimiter { get; set; } = ',';

        public event EventHandler<ProgressEventArgs>? ProgressChanged;

        /// <summary>
        /// Reads all rows. A row with more fields than the header is kept without the extra fields and reported; a
        /// short row is padded with empty fields. The total work is estimated from the stream length when it is known.
        /// </summary>
        public CsvExtraction ExtractCsvPayload()
        {
            var header = ReadRecord() ?? new List<string>();
            var rows = new List<IList<string>>();
            var errors = new List<CsvPayloadImportError>();
            long line = 1;

            for (var record = ReadRecord(); record != null; record = ReadRecord())
            {
                line++;
                if (record.Count == 1 && record[0].Length == 0) continue;
                if (record.Count > header.Count)
                {
                    errors.Add(new CsvPayloadImportError(record, header, header.Count, $"Line {line} has {record.Count} fields, the header {header.Count}.", false));
                    record = record.GetRange(0, header.Count);
                }
                while (record.Count < header.Count) record.Add(string.Empty);
                rows.Add(record);

                if (line % ProgressInterval == 0) ProgressChanged?.Invoke(this, new ProgressEventArgs(line, EstimateTotal(line)));
            }

            ProgressChanged?.Invoke(this, new ProgressEventArgs(line, line));
            return new CsvExtraction(new CsvPayload(header, rows), errors.Count == 0 ? null : errors);
        }

        private long EstimateTotal(long linesRead)
        {
            if (_reader is StreamReader { BaseStream: { CanSeek: true } stream } && stream.Position > 0)
                return Math.Max(linesRead, (long)(linesRead * ((double)stream.Length / stream.Position)));
            return linesRead;
        }

        private List<string>? ReadRecord()
        {
            var first = _reader.Peek();
            if (first < 0) return null;

            var fields = new List<string>();
            var field = new StringBuilder();
            var quoted = false;
            while (true)
            {
                var c = _reader.Read();
                if (c < 0)
                {
                    fields.Add(field.ToString());
                    return fields;
                }

                var ch = (char)c;
                if (quoted)
                {
                    if (ch == '"')
                    {
                        if (_reader.Peek() == '"')
                        {
                            _reader.Read();
                            field.Append('"');
                        }
                        else quoted = false;
                    }
                    else field.Append(ch);
                }
                else if (ch == '"' && field.Length == 0) quoted = true;
                else if (ch == Delimiter)
                {
                    fields.Add(field.ToString());
                    field.Clear();
                }
                else if (ch == '\r' || ch == '\n')
                {
                    if (ch == '\r' && _reader.Peek() == '\n') _reader.Read();
                    fields.Add(field.ToString());
                    return fields;
                }
                else field.Append(ch);
            }
        }
    }
}
