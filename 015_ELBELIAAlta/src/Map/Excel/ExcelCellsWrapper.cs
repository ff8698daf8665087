/*
 * Exposes a whole EPPlus worksheet's cells through the ICellRange interface. Each indexer turns
 * its arguments into a WorksheetAddress and passes it to Get, which builds an ExcelRangeWrapper
 * for that range once and keeps it in _cache. Later lookups of an equal address return the same
 * wrapper, so colours stored on that wrapper survive between lookups. The Set methods record the
 * arguments in this object's own properties, apply them to the full Cells range through its
 * extension methods, and return this so calls can be chained.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using OfficeOpenXml;

namespace ELBELIA.Alta.Map.Excel
{
    internal class ExcelCellsWrapper : ICellRange
    {
        private readonly ExcelWorksheet _worksheet;
        /// <summary>
        /// Holds one wrapper per address. The wrappers keep their own FontColor and Background
        /// values, so sharing an instance keeps those values visible to later callers.
        /// </summary>
        private Dictionary<WorksheetAddress, ExcelRangeWrapper> _cache = new Dictionary<WorksheetAddress, ExcelRangeWrapper>();

        public ExcelCellsWrapper(ExcelWorksheet worksheet)
        {
            this._worksheet = worksheet;
        }

        public IEnumerator<ICellRange> GetEnumerator()
        {
            return new EnumeratorWrapper(_worksheet.Cells.GetEnumerator());
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        ICellRange ICellRange.this[string address] => Get(new WorksheetAddress(address));

        private ICellRange Get(WorksheetAddress worksheetAddress)
        {
            // Looks up the key before adding it, because Dictionary.Add throws on a duplicate key.
            if (_cache.ContainsKey(worksheetAddress))
            {
                return _cache[worksheetAddress];
            }
            _cache.Add(worksheetAddress, new ExcelRangeWrapper(_worksheet.Cells[worksheetAddress.Address]));
            return _cache[worksheetAddress];
        }

        /// <summary>
        /// A single cell becomes an address with only a location. For example, [2, 3] gives Row 2
        /// and Column 3.
        /// </summary>
        ICellRange ICellRange.this[int row, int col] => Get(new WorksheetAddress(new CellLocation
        {
            Row = row,
            Column = col
        }));
        
        ICellRange ICellRange.this[int fromRow, int fromCol, int toRow, int toCol] => Get(new WorksheetAddress
                    {
                        From = new CellLocation
                        {
                            Row = fromRow,
                            Column = fromCol
                        },
                        To = new CellLocation
                        {
                            Row = toRow,
                            Column = toCol
                        }
                    }
                );

        public WorksheetAddress Range { get; }

        /// <summary>
        /// The properties only remember what was passed here. They are not read back from the
        /// sheet.
        /// </summary>
        public ICellRange SetValue(object value, float? fontSize = null, bool? bold = null, bool? underline = null)
        {
            Value = value;
            FontSize = fontSize;
            Bold = bold;
            Underline = underline;
            _worksheet.Cells.SetValue(value, fontSize, bold, underline);
            return this;
        }

        public ICellRange SetFontColor(Color color)
        {
            FontColor = color;
            _worksheet.Cells.SetFontColor(color);
            return this;
        }

        public ICellRange SetBackground(Color color)
        {
            Background = color;
            _worksheet.Cells.SetBackground(color);
            return this;
        }

        public ICellRange SetAlignment(ContentAlignment alignment)
        {
            _worksheet.Cells.SetAlignment(alignment);
            return this;
        }


        public object Value { get; set; }

        public float? FontSize { get; set; }

        public bool? Bold { get; set; }

        public bool? Underline { get; set; }

        public Color? FontColor { get; set; }

        public Color? Background { get; set; }

        /// <summary>
        /// Unlike the stored properties above, this one reads and writes the worksheet's cells
        /// directly.
        /// </summary>
        public ContentAlignment Alignment
        {
            get => _worksheet.Cells.GetAlignment();
            set => _worksheet.Cells.SetAlignment(value);
        }

        internal class EnumeratorWrapper : IEnumerator<ICellRange>
        {
            private readonly IEnumerator<ExcelRangeBase> _enumerator;

            public EnumeratorWrapper(IEnumerator<ExcelRangeBase> enumerator)
            {
                this._enumerator = enumerator;
            }

            public void Dispose()
            {
                _enumerator.Dispose();
            }

            public bool MoveNext()
            {
                return _enumerator.MoveNext();
            }

            public void Reset()
            {
                _enumerator.Reset();
            }

            /// <summary>
            /// Each read of Current wraps the EPPlus cell in a fresh ExcelRangeWrapper. Styles set
            /// through it reach the sheet, but a colour it remembers is lost with that instance.
            /// </summary>
            public ICellRange Current => new ExcelRangeWrapper(_enumerator.Current);

            object IEnumerator.Current => Current;
        }
    }
}
