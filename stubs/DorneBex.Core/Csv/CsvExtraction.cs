// Stands in for DorneBex.Core.Csv.CsvExtraction of the maker's core library: the header and rows read from a CSV file and the rows that could not be read.
using System.Collections.Generic;
using JS.Common.Csv;

namespace DorneBex.Core.Csv
{
    public sealed class CsvExtraction
    {
        public CsvExtraction(CsvPayload csvPayload, IReadOnlyList<CsvPayloadImportError>? parseErrors)
        {
            CsvPayload = csvPayload;
            ParseErrors = parseErrors;
        }

        public CsvPayload CsvPayload { get; }

        /// <summary>Null when every row was read.</summary>
        public IReadOnlyList<CsvPayloadImportError>? ParseErrors { get; }
    }
}
