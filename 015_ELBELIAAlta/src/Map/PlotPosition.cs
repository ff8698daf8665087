using System;
using ELBELIA.Alta.Exceptions;
using ELBELIA.Alta.Storage.Map;

namespace ELBELIA.Alta.Map
{
    /// <summary>
    /// Container class for a plot's range and row.
    /// </summary>
    public class PlotPosition
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PlotPosition" /> class.
        /// </summary>
        /// <param name="range">The range.</param>
        /// <param name="row">The row.</param>
        /// <exception cref="PlotPositionRangeException">Thrown when the range is negative.</exception>
        /// <exception cref="PlotPositionRowException">Thrown when the row is negative.</exception>
        public PlotPosition ( int range, int row )
        {
            // Both values pass through the private setters, which throw on negatives. Zero is
            // allowed, although only Empty is meant to hold 0,0.
            Range = range;
            Row = row;
        }

        /// <summary>Gets a PlotPosition that indicates Plot 0,0.  This is not a valid Plot Position</summary>
        /// <value>An empty plot position</value>
        public static PlotPosition Empty
        {
            get
            {
                // The instance is created lazily without a lock, so concurrent first calls may
                // build separate instances. They still compare equal by value.
                if ( _empty == null )
                {
                    // It is built with 1,1 and then has its fields overwritten with zeros, which
                    // avoids the setters. Zero would pass those checks anyway.
                    _empty = new PlotPosition( 1, 1 )
                        {
                            _range = 0,
                            _row = 0
                        };
                }

                return _empty;
            }
        }

        /// <summary>
        /// Gets the position's range.
        /// </summary>
        /// <value> The range. </value>
        /// <exception cref="PlotPositionRangeException">Thrown when value is less than 0.</exception>
        public int Range
        {
            get { return _range; }
            private set
            {
                if ( value < 0 )
                {
                    throw new PlotPositionRangeException(Properties.Resource.ZeroOrNegativeNumberError);
                }
                _range = value;
            }
        }

        /// <summary> Gets the position's row. </summary>
        /// <value> The row. </value>
        /// <exception cref="PlotPositionRowException">Thrown when value is less than 0.</exception>
        public int Row
        {
            get { return _row; }
            private set
            {
                if ( value < 0 )
                {
                    throw new PlotPositionRowException( Properties.Resource.ZeroOrNegativeNumberError);
                }
                _row = value;
            }
        }

        #region Operator Overrides

        /// <summary>
        /// Equality check for two <see cref="PlotPosition"/> objects
        /// </summary>
        /// <param name="left">The left side of the == operator.</param>
        /// <param name="right">The right side of the == operator.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static bool operator ==( PlotPosition left, PlotPosition right )
        {
            return Equals( left, right );
        }

        /// <summary>
        /// Non-equality check for two <see cref="PlotPosition"/> objects
        /// </summary>
        /// <param name="left">The left side of the != operator.</param>
        /// <param name="right">The right side of the != operator.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static bool operator !=( PlotPosition left, PlotPosition right )
        {
            return !Equals( left, right );
        }
        #endregion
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

            // If parameter can be cast as PlotPosition compare the two
            if ( ReferenceEquals( this, obj ) )
            {
                return true;
            }

            if ( obj.GetType() != typeof( PlotPosition ) )
            {
                return false;
            }

            return Equals( (PlotPosition)obj );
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
                // Example: 4,7 hashes to (4 * 397) ^ 7 = 1588 ^ 7 = 1587.
                return ( _range*397 ) ^ _row;
            }
        }

        /// <summary>
        /// Converts the PlotPosition to Range, Row string
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return Range + ", " + Row;
        }

        /// <summary>
        /// Determines whether the specified <see cref="PlotPosition" /> is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="PlotPosition" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="PlotPosition" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals( PlotPosition other )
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

            return other._range == _range && other._row == _row;
        }
        #endregion
        
        /// <summary> Convert this position into a display position for the given <paramref name="mapStorageAccess"/>. </summary>
        /// <param name="mapStorageAccess"> Provides access to the current saved map, note and job storage. This allows you to determine where this plot should be shown
        /// on the screen and can potentially include information about plots already collected in this job and submap (run). </param>
        /// <returns> Null if this <see cref="PlotPosition"/> cannot be shown on the current screen. Otherwise
        /// a plot position that represents the range and row that should be shown on the screen to represent this plot. </returns>
        public string ToDisplay( IMapStorageAccess mapStorageAccess )
        {
            // The converter may return null when the plot is not shown on screen. In that case the
            // result is null.
            PlotPosition converted = mapStorageAccess.PlotDisplayConverter.CalculateDisplayPosition(this);
            string displayView = converted != null ? converted.ToString() : null;

            // On four-row maps, even rows get an "x" suffix. Example: a converted position of 3, 2
            // with row 4 shows as "3, 2x". The parity test uses the stored row, not the converted
            // one.
            if (displayView != null && mapStorageAccess.MapContext.MapType == MapType.FourRow && Row % 2 == 0)
            {
                displayView = string.Format("{0}{1}", displayView, "x");
            }

            return displayView;
        }

        private static PlotPosition _empty;

        private int _range;
        private int _row;
    }
}
