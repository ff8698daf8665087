/*
 * Represents one worksheet cell by its A1-style address string and derives the 1-based row and
 * column from that text on demand. Setting Row or Column rebuilds the address through EPPlus from
 * the new value and the other coordinate, and an unset address reads as row 1, column 1. Equality
 * and hashing use only the address text, so the struct can serve as a dictionary key for ranges.
 */
using System;
using System.Linq;
using OfficeOpenXml;

namespace ELBELIA.Alta.Map.Excel
{
    public struct CellLocation : IEquatable<CellLocation>
    {
        private string _address;

        public CellLocation(string address)
        {
            _address = address;
        }

        public CellLocation(int row, int col)
        {
            _address = ExcelCellBase.GetAddress(row, col);
        }

        public int Row
        {
            get
            {
                // A default struct has a null address, and reporting 1 here lets the setters fill
                // in one coordinate at a time. For example, setting Column = 3 first builds "C1",
                // and setting Row = 2 afterwards gives "C2".
                if (string.IsNullOrEmpty(_address))
                    return 1;
                // Concatenates every digit in the address, so "AB12" yields "12" and therefore row
                // 12.
                return Convert.ToInt32(
                    _address.Where(char.IsNumber)
                        .Aggregate(string.Empty, (current, ch) => current + ch.ToString()));
            }
            set
            {
                if (value <= 0)
                    throw new InvalidOperationException();
                _address = ExcelCellBase.GetAddress(value, Column);
            }
        }

        public int Column
        {
            get
            {
                if (string.IsNullOrEmpty(_address))
                    return 1;
                var number = _address.Where(char.IsNumber)
                    .Aggregate(string.Empty, (current, ch) => current + ch.ToString());

                // Removes the row digits to leave the column letters, e.g. "AB12" becomes "AB".
                return NumberFromExcelColumn(_address.Replace(number, string.Empty));
            }
            set
            {
                if (value <= 0)
                    throw new InvalidOperationException();
                _address = ExcelCellBase.GetAddress(Row, value);
            }
        }

        /// <summary>
        /// Reads the letters as base 26 with A = 1, working from the rightmost letter. For "AB", B
        /// contributes 2 × 1 and A contributes 1 × 26, giving column 28. Input is upper-cased
        /// first, so "ab" gives the same result.
        /// </summary>
        public static int NumberFromExcelColumn(string column)
        {
            int retVal = 0;
            string col = column.ToUpper();
            for (int iChar = col.Length - 1; iChar >= 0; iChar--)
            {
                char colPiece = col[iChar];
                int colNum = (int)colPiece - 64;
                retVal = retVal + colNum * (int)Math.Pow(26, (col.Length - (iChar + 1)));
            }

            return retVal;
        }

        #region Implementation of IEquatable<CellLocation>

        public string Address
        {
            get { return _address; }
            set { _address = value; }
        }

        public bool Equals(CellLocation other)
        {
            // Compares the address text exactly and case-sensitively, so "a1" and "A1" are unequal
            // even though Row and Column agree. Two default locations, both with null addresses,
            // are equal.
            return string.Equals(_address, other._address);
        }

        public override bool Equals(Object obj)
        {
            if (obj == null)
                return false;
            return obj is CellLocation && Equals((CellLocation)obj);
        }

        public override int GetHashCode()
        {
            return Address == null ? 0 : Address.GetHashCode();
        }

        #endregion

        #region Operators

        public static bool operator ==(CellLocation left, CellLocation right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(CellLocation left, CellLocation right)
        {
            return !left.Equals(right);
        }

        #endregion

        #region Overrides of ValueType

        public override string ToString()
        {
            return string.Format("{0}", _address);
        }

        #endregion
    }
}
