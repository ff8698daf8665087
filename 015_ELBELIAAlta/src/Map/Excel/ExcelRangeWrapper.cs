/*
 * Adapts one EPPlus range (a cell or a block) to ICellRange. Font size, bold, underline, value and
 * alignment are read from and written to the range's style. Font colour and background are also
 * written there, but the read side returns the last value set on this wrapper instance. The
 * indexers address cells relative to the range and return new, uncached wrappers each time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using OfficeOpenXml;

namespace ELBELIA.Alta.Map.Excel
{
    internal class ExcelRangeWrapper : ICellRange
    {
        private readonly ExcelRangeBase _range;
        private Color? _color;
        private Color? _bgColor;

        public ExcelRangeWrapper(ExcelRangeBase range)
        {
            this._range = range;
        }

        /// <summary>
        /// This is null when the range is only an ExcelRangeBase, such as a cell produced by
        /// enumeration. In that case all three indexers return null.
        /// </summary>
        private ExcelRange ExcelRange => _range as ExcelRange;

        public IEnumerator<ICellRange> GetEnumerator()
        {
            // EPPlus's ExcelRangeBase is its own enumerator, so the range object is passed
            // straight in. Its iteration state lives on the range itself.
            return new ExcelCellsWrapper.EnumeratorWrapper(_range);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        ICellRange ICellRange.this[string address] => ExcelRange == null ? null : new ExcelRangeWrapper(ExcelRange[address]);

        ICellRange ICellRange.this[int row, int col] => ExcelRange == null ? null : new ExcelRangeWrapper(ExcelRange[row, col]);
        ICellRange ICellRange.this[int fromRow, int fromCol, int toRow, int toCol] => ExcelRange == null ? null : new ExcelRangeWrapper(ExcelRange[fromRow, fromCol, toRow, toCol]);

        /// <summary>
        /// The address is rebuilt from the range on every read.
        /// </summary>
        public WorksheetAddress Range => new WorksheetAddress(_range.Address);

        /// <summary>
        /// Assigning the properties writes to the range style, and null style arguments leave the
        /// existing setting unchanged. The arguments are then also passed on to the range's
        /// SetValue extension.
        /// </summary>
        public ICellRange SetValue(object value, float? fontSize = null, bool? bold = null, bool? underline = null)
        {
            Value = value;
            FontSize = fontSize;
            Bold = bold;
            Underline = underline;
            _range.SetValue(value, fontSize, bold, underline);
            return this;
        }

        public ICellRange SetFontColor(Color color)
        {
            FontColor = color;
            _range.SetFontColor(color);
            return this;
        }

        public ICellRange SetBackground(Color color)
        {
            Background = color;
            _range.SetBackground(color);
            return this;
        }
        public ICellRange SetAlignment(ContentAlignment alignment)
        {
            _range.SetAlignment(alignment);
            return this;
        }


        public object Value
        {
            get => _range.Value;
            set => _range.Value = value;
        }

        public float? FontSize
        {
            get => _range.Style.Font.Size;
            set
            {
                // A null value means "leave unchanged", so the current font size stays as it is.
                if (value != null)
                {
                    _range.Style.Font.Size = value.Value;
                }
            }
        }

        public bool? Bold
        {
            get => _range.Style.Font.Bold;
            set
            {
                if (value != null)
                {
                    _range.Style.Font.Bold = value.Value;
                }
            }
        }

        public bool? Underline
        {
            get => _range.Style.Font.UnderLine;
            set
            {
                if (value != null)
                {
                    _range.Style.Font.UnderLine = value.Value;
                }
            }
        }

        public Color? FontColor
        {
            // This returns the cached value, not the cell's colour. A new wrapper over an already
            // coloured cell reports null.
            get => _color;
            set
            {
                _color = value;
                if (value != null)
                {
                    _range.Style.Font.Color.SetColor(value.Value);
                }
            }
        }

        public Color? Background
        {
            get => _bgColor;
            set
            {
                _bgColor = value;
                if (value != null)
                {
                    // EPPlus does not accept a background colour unless a fill pattern is set, so
                    // the pattern is set to Solid first.
                    _range.Style.Fill.PatternType = OfficeOpenXml.Style.ExcelFillStyle.Solid;
                    _range.Style.Fill.BackgroundColor.SetColor(value.Value);
                }
            }
        }

        public ContentAlignment Alignment
        {
            get => _range.GetAlignment();
            set => _range.SetAlignment(value);
        }
    }
}
