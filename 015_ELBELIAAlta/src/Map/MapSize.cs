using System;
using ELBELIA.Alta.Exceptions;

namespace ELBELIA.Alta.Map
{
    /// <summary> Data class for containing a map's size </summary>
    public class MapSize
    {
        /// <summary> 
        /// Gets or sets the depth of the map (number of ranges).
        /// </summary>
        /// <value> Depth of the map (number of ranges). </value>
        /// <exception cref="MapSizeException"> Thrown when assigned a non positive value.</exception>
        public int RangesDeep
        {
            get { return _rangesDeep; }
            set
                    {
                        // Zero is rejected as well as negatives, so a map is always at least one
                        // range deep once this setter has run.
                        if (value <= 0 )
                        {
                            throw new MapSizeException( Properties.Resource.ZeroOrNegativeNumberError );
                        }
                        _rangesDeep = value;
                    }
        }

        /// <summary>
        /// Gets or sets the width of the map (number of rows).
        /// </summary>
        /// <value> The width of the map (number of rows). </value>
        /// <exception cref="MapSizeException"> Thrown when assigned a non positive value.</exception>
        public int RowsWide
        {
                get { return _rowsWide; }
                set
                {
                    // As with RangesDeep, zero is rejected, so a constructed MapSize is at least 1
                    // x 1.
                    if (value <= 0)
                    {
                        throw new MapSizeException(Properties.Resource.ZeroOrNegativeNumberError);
                    }

                    _rowsWide = value;
                }
        }

        public MapSize(int rangesDeep, int rowsWide)
        {
            // Both values go through the setters, so a non-positive argument throws
            // MapSizeException from the constructor, and the range check runs before the row
            // check.
            RangesDeep = rangesDeep;
            RowsWide = rowsWide;
        }

        #region Object overrides
        /// <summary>
        /// Determines whether the specified <see cref="System.Object" /> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals( object obj )
        {
            // If parameter is null return false.
            if ( obj == null )
            {
                return false;
            }

            // If parameter can be cast as MapSize compare the two
            if ( ReferenceEquals( this, obj ) )
            {
                return true;
            }

            // The exact type is compared rather than using "is", so an instance of a derived class
            // never equals a plain MapSize.
            if ( obj.GetType() != typeof( MapSize ) )
            {
                return false;
            }

            return Equals( (MapSize)obj );
        }

        /// <summary>
        /// Determines whether the specified <see cref="MapSize" /> is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="MapSize" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="MapSize" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals( MapSize other )
        {
            // If parameter is null return false.
            if ( ReferenceEquals( other, null ) )
            {
                return false;
            }

            if ( ReferenceEquals( this, other ) )
            {
                return true;
            }

            // The backing fields are compared directly, and both are always positive once
            // construction succeeds.
            return other._rangesDeep == _rangesDeep && other._rowsWide == _rowsWide;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode()
        {
            unchecked
            {
                // Example: 3 ranges by 4 rows hashes to (3 * 397) ^ 4 = 1191 ^ 4 = 1187. The
                // unchecked block lets very large sizes wrap instead of throwing.
                return ( _rangesDeep * 397 ) ^ _rowsWide;
            }
        }

        /// <summary>
        /// Equality check for two <see cref="MapSize"/> objects
        /// </summary>
        /// <param name="left">The left side of the == operator.</param>
        /// <param name="right">The right side of the == operator.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static bool operator ==( MapSize left, MapSize right )
        {
            // This calls object.Equals(left, right), which handles nulls and then dispatches to
            // the override, so two nulls compare equal and a single null never does.
            return Equals( left, right );
        }


        /// <summary>
        /// Non-equality check for two <see cref="MapSize"/> objects
        /// </summary>
        /// <param name="left">The left side of the != operator.</param>
        /// <param name="right">The right side of the != operator.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static bool operator !=( MapSize left, MapSize right )
        {
            return !Equals( left, right);
        }
        #endregion

        private int _rangesDeep;
        private int _rowsWide;
    }
}
