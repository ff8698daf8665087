/*
 * Wraps EPPlus worksheets and rows behind the program's worksheet interfaces and models a
 * rectangular cell range as a pair of CellLocation corners. It also supplies an in-memory
 * ICellRange that records values and formatting without touching a worksheet. WorksheetAddress
 * normalises its corners with min/max, so range geometry does not depend on which corner came
 * first. The same type is the dictionary key through which CellRangeCache hands out one child
 * range per address. ExcelExtensions applies value, font, fill and alignment settings directly to
 * EPPlus ranges and translates between EPPlus alignment enums and ContentAlignment.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using OfficeOpenXml;
using OfficeOpenXml.Style;

namespace ELBELIA.Alta.Map.Excel
{
    /// <summary>
    /// Adapts one EPPlus worksheet to IWorksheet; the cell collection wrapper is built on first
    /// access and reused after that.
    /// </summary>
    internal class ExcelWorksheetWrapper : IWorksheet
    {
        #region Fields

        private readonly ExcelWorksheet _worksheet;
        private ICellRange _cells;

        #endregion

        public ExcelWorksheetWrapper(ExcelWorksheet worksheet)
        {
            _worksheet = worksheet;
        }

        #region IWorksheet Members

        public ICellRange Cells
        {
            get { return _cells ?? (_cells = new ExcelCellsWrapper(_worksheet)); }
        }

        public IWorksheetRow Row(int row)
        {
            // Creates a new wrapper on every call, so callers comparing rows should use == or
            // Equals, which compare the underlying EPPlus row rather than wrapper identity.
            return new RowWrapper(_worksheet.Row(row));
        }

        public string Name
        {
            get { return _worksheet.Name; }
        }

        #endregion

        #region Nested type: RowWrapper

        /// <summary>
        /// Equality is delegated to the wrapped EPPlus row through object.Equals, so two wrappers
        /// around the same row object are equal.
        /// </summary>
        public class RowWrapper : IWorksheetRow, IEquatable<RowWrapper>
        {
            private readonly ExcelRow _row;

            public RowWrapper(ExcelRow row)
            {
                _row = row;
            }

            #region IEquatable<RowWrapper> Members

            public bool Equals(RowWrapper other)
            {
                if (ReferenceEquals(other, null))
                    return false;
                if (ReferenceEquals(this, other))
                    return true;
                return Equals(_row, other._row);
            }

            #endregion

            #region IWorksheetRow Members

            public double Height
            {
                get { return _row.Height; }
                set { _row.Height = value; }
            }

            #endregion

            public override bool Equals(object obj)
            {
                if (obj == null)
                    return false;
                if (ReferenceEquals(this, obj))
                    return true;
                // Requires the exact same runtime type, so an instance of a derived class never
                // equals a plain RowWrapper.
                if (obj.GetType() != GetType())
                    return false;
                return Equals((RowWrapper)obj);
            }

            public override int GetHashCode()
            {
                return _row == null ? 0 : _row.GetHashCode();
            }

            /// <summary>
            /// The static object.Equals handles null on either side before reaching the overridden
            /// Equals, so two null wrappers compare equal and a null never equals a non-null one.
            /// </summary>
            public static bool operator ==(RowWrapper left, RowWrapper right)
            {
                return Equals(left, right);
            }

            public static bool operator !=(RowWrapper left, RowWrapper right)
            {
                return !Equals(left, right);
            }
        }

        #endregion
    }

    /// <summary>
    /// Value type describing a single cell or a rectangular range by two corners; From and To may
    /// be given in either order.
    /// </summary>
    public struct WorksheetAddress : IEquatable<WorksheetAddress>
    {
        private CellLocation _from;
        private CellLocation _to;

        /// <summary>
        /// Splits on ':' into From and To, as in "B2:D5"; a single cell such as "B2" becomes a
        /// one-cell range with both corners equal. A null string throws NullReferenceException from
        /// Contains, and any parts after the second are ignored.
        /// </summary>
        public WorksheetAddress(string address)
        {
            if (address.Contains(":"))
            {
                var parts = address.Split(':');
                _from = new CellLocation(parts[0]);
                _to = new CellLocation(parts[1]);
            }
            else
            {
                _from = new CellLocation(address);
                _to = new CellLocation(address);
            }
        }

        public WorksheetAddress(CellLocation location)
        {
            _from = location;
            _to = location;
        }

        #region Properties

        public CellLocation From
        {
            get { return _from; }
            set { _from = value; }
        }

        public CellLocation To
        {
            get { return _to; }
            set { _to = value; }
        }

        /// <summary>
        /// Takes the larger row and the smaller column of the two corners, so "D5:B2" and "B2:D5"
        /// both give B5. If either corner is unset, the From corner is returned unchanged, and the
        /// same holds for the other corner properties.
        /// </summary>
        public CellLocation BottomLeft
        {
            get
            {
                if (string.IsNullOrEmpty(_from.Address) || string.IsNullOrEmpty(_to.Address))
                    return _from;
                var row = _from.Row > _to.Row ? _from.Row : _to.Row;
                var col = _from.Column < _to.Column ? _from.Column : _to.Column;
                return new CellLocation(row, col);
            }
        }

        /// <summary>
        /// First row below the range: for "B2:D5" BottomLeft is B5, so this is 6.
        /// </summary>
        public int NextRow
        {
            get { return BottomLeft.Row + 1; }
        }

        /// <summary>
        /// First column to the right of the range: for "B2:D5" BottomRight is D5, so this is 5,
        /// column E.
        /// </summary>
        public int NextColumn
        {
            get { return BottomRight.Column + 1; }
        }

        /// <summary>
        /// Smallest row with largest column; for "B2:D5" this is D2.
        /// </summary>
        public CellLocation TopRight
        {
            get
            {
                if (string.IsNullOrEmpty(_from.Address) || string.IsNullOrEmpty(_to.Address))
                    return _from;
                var row = _from.Row < _to.Row ? _from.Row : _to.Row;
                var col = _from.Column > _to.Column ? _from.Column : _to.Column;
                return new CellLocation(row, col);
            }
        }

        public CellLocation TopLeft
        {
            get
            {
                if (string.IsNullOrEmpty(_from.Address) || string.IsNullOrEmpty(_to.Address))
                    return _from;
                var row = _from.Row < _to.Row ? _from.Row : _to.Row;
                var col = _from.Column < _to.Column ? _from.Column : _to.Column;
                return new CellLocation(row, col);
            }
        }

        public CellLocation BottomRight
        {
            get
            {
                if (string.IsNullOrEmpty(_from.Address) || string.IsNullOrEmpty(_to.Address))
                    return _from;
                var row = _from.Row > _to.Row ? _from.Row : _to.Row;
                var col = _from.Column > _to.Column ? _from.Column : _to.Column;
                return new CellLocation(row, col);
            }
        }

        /// <summary>
        /// Collapses to a single address when both corners are equal, so new
        /// WorksheetAddress("A1:A1").Address is "A1". Returns null if either corner is unset.
        /// </summary>
        public string Address
        {
            get
            {
                if (!string.IsNullOrEmpty(_from.Address) && !string.IsNullOrEmpty(_to.Address))
                {
                    if (_from == _to)
                        return _from.Address;
                    return _from.Address + ":" + _to.Address;
                }
                return null;
            }
            set
            {
                // Writes through the fields rather than the From and To properties because
                // CellLocation is a struct. The property getters return copies, while the fields
                // are modified in place.
                if (string.IsNullOrEmpty(value))
                {
                    _from.Address = null;
                    _to.Address = null;
                }
                else
                {
                    if (value.Contains(":"))
                    {
                        var parts = value.Split(':');
                        _from.Address = parts[0];
                        _to.Address = parts[1];
                    }
                    else
                    {
                        _from.Address = value;
                        _to.Address = value;
                    }
                }
            }
        }

        #endregion

        #region Implementation of IEquatable<WorksheetAddress>

        public bool Equals(WorksheetAddress other)
        {
            // Corner order matters here although geometry does not: "A1:B2" and "B2:A1" cover the
            // same cells but are unequal, so they become separate keys in CellRangeCache.
            return From.Equals(other.From) && To.Equals(other.To);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            return obj is WorksheetAddress && Equals((WorksheetAddress)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Combines the two corner hashes with multiply-and-xor. The unchecked block lets
                // the multiplication wrap instead of throwing on overflow, and the 397 factor
                // keeps swapped corners from hashing identically in general.
                return (From.GetHashCode()*397) ^ To.GetHashCode();
            }
        }

        #endregion

        #region Operators

        public static bool operator ==(WorksheetAddress left, WorksheetAddress right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(WorksheetAddress left, WorksheetAddress right)
        {
            return !left.Equals(right);
        }

        #endregion

        #region Overrides of ValueType

        /// <summary>
        /// Returns null, not an empty string, when either corner is unset.
        /// </summary>
        public override string ToString()
        {
            return Address;
        }

        #endregion
    }

    /// <summary>
    /// In-memory ICellRange: its setters only store values in properties, and each indexer returns
    /// a child CellRangeCache for the requested address. A child is created on first request and
    /// reused after that. Enumerating yields the direct children created so far, not this range
    /// itself and not grandchildren.
    /// </summary>
    public class CellRangeCache : ICellRange
    {
        #region Fields

        /// <summary>
        /// Child ranges keyed by address, so requesting an equal WorksheetAddress twice returns the
        /// same child object with its recorded settings.
        /// </summary>
        private readonly Dictionary<WorksheetAddress, ICellRange> _data = new Dictionary<WorksheetAddress, ICellRange>();
        private readonly WorksheetAddress _range;

        #endregion

        #region Ctor

        public CellRangeCache(WorksheetAddress range)
        {
            _range = range;
        }

        #endregion

        #region Implementation of ICellRange

        public ICellRange SetAlignment(ContentAlignment alignment)
        {
            Alignment = alignment;
            return this;
        }

        public object Value { get; set; }

        public float? FontSize { get; set; }

        public bool? Bold { get; set; }

        public bool? Underline { get; set; }

        public Color? FontColor { get; set; }

        public Color? Background { get; set; }

        public ContentAlignment Alignment { get; set; }

        public ICellRange NextColumnCell
        {
            get
            {
                // The one-cell range just right of this range on its bottom row: for "B2:D5" that
                // is E5.
                return Get(new WorksheetAddress(new CellLocation(_range.BottomRight.Row, _range.NextColumn)));
            }
        }

        public ICellRange this[string address]
        {
            get
            {
                var range = new WorksheetAddress(address);
                return Get(range);
            }
        }

        public ICellRange this[int row, int col]
        {
            get
            {
                // Column is assigned before Row because each setter reads the other coordinate
                // from the current address, which reads as 1 while still empty. For row 2, column
                // 3, this builds "C1" and then "C2". A row or column of zero or less throws
                // InvalidOperationException.
                var cell = new CellLocation
                {
                    Column = col,
                    Row = row
                };
                return Get(new WorksheetAddress(cell));
            }
        }

        public ICellRange this[int fromRow, int fromCol, int toRow, int toCol]
        {
            get
            {
                var from = new CellLocation { Row = fromRow, Column = fromCol };
                var to = new CellLocation { Row = toRow, Column = toCol };
                // From and To are set directly, so the corner order given here is kept and decides
                // which cached child is returned.
                return Get(new WorksheetAddress { From = from, To = to });
            }
        }

        public WorksheetAddress Range
        {
            get { return _range; }
        }

        /// <summary>
        /// Every call replaces all four properties, so omitted font arguments reset any earlier
        /// setting to null. The EPPlus SetValue extension below instead leaves settings untouched
        /// for null arguments.
        /// </summary>
        public ICellRange SetValue(object value, float? fontSize = null, bool? bold = null, bool? underline = null)
        {
            Value = value;
            FontSize = fontSize;
            Bold = bold;
            Underline = underline;
            return this;
        }

        public ICellRange SetFontColor(Color color)
        {
            FontColor = color;
            return this;
        }

        public ICellRange SetBackground(Color color)
        {
            Background = color;
            return this;
        }

        /// <summary>
        /// Yields only children created through the indexers and NextColumnCell; a range that was
        /// never indexed enumerates as empty.
        /// </summary>
        public IEnumerator<ICellRange> GetEnumerator()
        {
            return _data.Values.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region Utils

        /// <summary>
        /// Looks up by WorksheetAddress equality, meaning exact corner text and order. Otherwise it
        /// creates and stores an empty child for that address, so a later request with an equal
        /// address gets the same child.
        /// </summary>
        private ICellRange Get(WorksheetAddress range)
        {
            if (_data.ContainsKey(range))
                return _data[range];

            var retVal = new CellRangeCache(range);
            _data.Add(range, retVal);

            return retVal;
        }

        #endregion
    }

    public static class ExcelExtensions
    {
        /// <summary>
        /// Assigns the value unconditionally but applies only the font options that were passed,
        /// leaving the rest of the cell style as it was.
        /// </summary>
        public static ExcelRangeBase SetValue(this ExcelRangeBase cell,
                                              object value,
                                              float? fontSize = null,
                                              bool? bold = null,
                                              bool? underline = null)
        {
            cell.Value = value;
            if (fontSize != null)
                cell.Style.Font.Size = fontSize.Value;
            if (bold != null)
                cell.Style.Font.Bold = bold.Value;
            if (underline != null)
                cell.Style.Font.UnderLine = underline.Value;
            return cell;
        }

        public static ExcelRangeBase SetBackground(this ExcelRangeBase cell, Color color)
        {
            // The fill pattern is set to solid before the colour because EPPlus only accepts a
            // background colour on a patterned fill.
            cell.Style.Fill.PatternType = ExcelFillStyle.Solid;
            cell.Style.Fill.BackgroundColor.SetColor(color);
            return cell;
        }

        public static Color ToDrawingColor(this System.Windows.Media.Color color)
        {
            // Copies the alpha, red, green and blue bytes of a WPF colour into a System.Drawing
            // colour unchanged.
            return Color.FromArgb(color.A, color.R, color.G, color.B);
        }
        public static ExcelRangeBase SetFontColor(this ExcelRangeBase cell, Color color)
        {
            cell.Style.Font.Color.SetColor(color);
            return cell;
        }

        /// <summary>
        /// Maps the pair of EPPlus alignments onto the nine ContentAlignment positions. Vertical
        /// Justify counts as top and vertical Distributed as middle. Horizontal General, Fill and
        /// Justify count as left, while CenterContinuous and Distributed count as centre. Any enum
        /// value outside these cases throws ArgumentOutOfRangeException.
        /// </summary>
        public static ContentAlignment GetAlignment(this ExcelRangeBase cell)
        {
            switch (cell.Style.VerticalAlignment)
            {
                case ExcelVerticalAlignment.Top:
                case ExcelVerticalAlignment.Justify:
                    switch (cell.Style.HorizontalAlignment)
                    {
                        case ExcelHorizontalAlignment.General:
                        case ExcelHorizontalAlignment.Left:
                            return ContentAlignment.TopLeft;
                        case ExcelHorizontalAlignment.Center:
                        case ExcelHorizontalAlignment.CenterContinuous:
                            return ContentAlignment.TopCenter;
                        case ExcelHorizontalAlignment.Right:
                            return ContentAlignment.TopRight;
                        case ExcelHorizontalAlignment.Fill:
                            return ContentAlignment.TopLeft;
                        case ExcelHorizontalAlignment.Justify:
                            return ContentAlignment.TopLeft;
                        case ExcelHorizontalAlignment.Distributed:
                            return ContentAlignment.TopCenter;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                case ExcelVerticalAlignment.Center:
                case ExcelVerticalAlignment.Distributed:
                    switch (cell.Style.HorizontalAlignment)
                    {
                        case ExcelHorizontalAlignment.General:
                        case ExcelHorizontalAlignment.Left:
                            return ContentAlignment.MiddleLeft;
                        case ExcelHorizontalAlignment.Center:
                        case ExcelHorizontalAlignment.CenterContinuous:
                            return ContentAlignment.MiddleCenter;
                        case ExcelHorizontalAlignment.Right:
                            return ContentAlignment.MiddleRight;
                        case ExcelHorizontalAlignment.Fill:
                            return ContentAlignment.MiddleLeft;
                        case ExcelHorizontalAlignment.Justify:
                            return ContentAlignment.MiddleLeft;
                        case ExcelHorizontalAlignment.Distributed:
                            return ContentAlignment.MiddleCenter;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                case ExcelVerticalAlignment.Bottom:
                    switch (cell.Style.HorizontalAlignment)
                    {
                        case ExcelHorizontalAlignment.General:
                        case ExcelHorizontalAlignment.Left:
                            return ContentAlignment.BottomLeft;
                        case ExcelHorizontalAlignment.Center:
                        case ExcelHorizontalAlignment.CenterContinuous:
                            return ContentAlignment.BottomCenter;
                        case ExcelHorizontalAlignment.Right:
                            return ContentAlignment.BottomRight;
                        case ExcelHorizontalAlignment.Fill:
                            return ContentAlignment.BottomLeft;
                        case ExcelHorizontalAlignment.Justify:
                            return ContentAlignment.BottomLeft;
                        case ExcelHorizontalAlignment.Distributed:
                            return ContentAlignment.BottomCenter;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Writes only Left/Center/Right and Top/Center/Bottom, so GetAlignment on the result
        /// returns the same position. Any value outside the nine named positions throws
        /// ArgumentOutOfRangeException naming the alignment parameter.
        /// </summary>
        public static ExcelRangeBase SetAlignment(this ExcelRangeBase cell, ContentAlignment alignment)
        {
            switch (alignment)
            {
                case ContentAlignment.TopLeft:
                    cell.Style.HorizontalAlignment = ExcelHorizontalAlignment.Left;
                    cell.Style.VerticalAlignment = ExcelVerticalAlignment.Top;
                    break;
                case ContentAlignment.TopCenter:
                    cell.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                    cell.Style.VerticalAlignment = ExcelVerticalAlignment.Top;
                    break;
                case ContentAlignment.TopRight:
                    cell.Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
                    cell.Style.VerticalAlignment = ExcelVerticalAlignment.Top;
                    break;
                case ContentAlignment.MiddleLeft:
                    cell.Style.HorizontalAlignment = ExcelHorizontalAlignment.Left;
                    cell.Style.VerticalAlignment = ExcelVerticalAlignment.Center;
                    break;
                case ContentAlignment.MiddleCenter:
                    cell.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                    cell.Style.VerticalAlignment = ExcelVerticalAlignment.Center;
                    break;
                case ContentAlignment.MiddleRight:
                    cell.Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
                    cell.Style.VerticalAlignment = ExcelVerticalAlignment.Center;
                    break;
                case ContentAlignment.BottomLeft:
                    cell.Style.HorizontalAlignment = ExcelHorizontalAlignment.Left;
                    cell.Style.VerticalAlignment = ExcelVerticalAlignment.Bottom;
                    break;
                case ContentAlignment.BottomCenter:
                    cell.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                    cell.Style.VerticalAlignment = ExcelVerticalAlignment.Bottom;
                    break;
                case ContentAlignment.BottomRight:
                    cell.Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
                    cell.Style.VerticalAlignment = ExcelVerticalAlignment.Bottom;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("alignment");
            }
            return cell;
        }
    }
}
