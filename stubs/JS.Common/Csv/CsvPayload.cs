// Stand-in for JS.Common.Csv.CsvPayload and CsvPayloadImportError: a CSV table as header and rows, and a row that could not be imported.
using System;
using System.Collections.Generic;

namespace JS.Common.Csv
{
    public class CsvPayload
    {
        public CsvPayload(IList<string> header, IEnumerable<IList<string>> data)
        {
            Header = header ?? throw new ArgumentNullException(nameof(header));
            Data = data ?? throw new ArgumentNullException(nameof(data));
        }

        public IList<string> Header { get; }

        public IEnumerable<IList<string>> Data { get; }
    }

    public class CsvPayloadImportError : EventArgs
    {
        public CsvPayloadImportError(IList<string> row, IList<string> header, int column, string errorMessage, bool rowSkipped)
        {
            Row = row;
            Header = header;
            Column = column;
            ErrorMessage = errorMessage;
            RowSkipped = rowSkipped;
        }

        public IList<string> Row { get; }

        public IList<string> Header { get; }

        public int Column { get; }

        public string ErrorMessage { get; }

        public bool RowSkipped { get; }
    }
}
