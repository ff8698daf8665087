using System;
using System.Globalization;

namespace ELBELIA.Alta.Map
{
    /// <summary>
    /// Container for plot number and subplot numbers for a plot
    /// </summary>
    public class PlotKey
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PlotKey" /> class.
        /// </summary>
        /// <param name="range">The range.</param>
        /// <param name="row">The row.</param>
        public PlotKey( int range, int row )
        {
            // This constructor leaves the sub fields at 0, not -1. Plot(PlotKey) therefore treats
            // such a key as having a real sub position of 0,0, which matches PlotPosition.Empty.
            PlotRange = range;
            PlotRow = row;
        }
       
        /// <summary>
        /// Initializes a new instance of the <see cref="PlotKey" /> class.
        /// </summary>
        /// <param name="position">The position of the key.</param>
        /// <exception cref="System.ArgumentNullException">position</exception>
        public PlotKey(PlotPosition position)
        {
            // Unlike PlotPosition, a key does no range checks, so negative values, including -1
            // for no sub-plot, can be stored.
            if (position == null)
            {
                throw new ArgumentNullException("position");
            }

            PlotRange = position.Range;
            PlotRow = position.Row;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PlotKey" /> class.
        /// </summary>
        /// <param name="range">The range.</param>
        /// <param name="row">The row.</param>
        /// <param name="subRange">The sub range.</param>
        /// <param name="subRow">The sub row.</param>
        public PlotKey( int range, int row, int subRange, int subRow )
            : this( range, row )
        {
            PlotSubRange = subRange;
            PlotSubRow = subRow;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PlotKey" /> class.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="subPosition">The sub position of the plot.</param>
        /// <exception cref="System.ArgumentNullException">subPosition</exception>
        public PlotKey (PlotPosition position, PlotPosition subPosition)
            : this(position)
        {
            // The position is checked first, by the chained constructor, so a null position throws
            // before a null subPosition does.
            if ( subPosition == null )
            {
                throw new ArgumentNullException("subPosition");
            }

            PlotSubRange = subPosition.Range;
            PlotSubRow = subPosition.Row;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PlotKey" /> class.
        /// </summary>
        /// <param name="plot">The plot.</param>
        public PlotKey( Plot plot )
        {
            // Only the main position is copied, so the sub fields stay 0 and the plot's own sub
            // position is dropped. A null plot throws NullReferenceException here rather than
            // ArgumentNullException.
            PlotRange = plot.Position.Range;
            PlotRow = plot.Position.Row;
        }

        /// <summary> Gets or sets the plot range. </summary>
        /// <value> The range of the plot. </value>
        public int PlotRange { get; set; }

        /// <summary>
        /// Gets or sets the plot row.
        /// </summary>
        /// <value> The row of the plot. </value>
        public int PlotRow { get; set; }

        /// <summary>
        /// Gets or sets the plot sub range.
        /// </summary>
        /// <value>
        /// The sub range of the plot.
        /// </value>
        public int PlotSubRange { get; set; }

        /// <summary> Gets or sets the plot sub row. </summary>
        /// <value> The sub row of the plot. </value>
        public int PlotSubRow { get; set; }

        #region Operator Overrides
        /// <summary>
        /// Equality check for two <see cref="PlotKey"/> objects
        /// </summary>
        /// <param name="left">The left side of the == operator.</param>
        /// <param name="right">The right side of the == operator.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static bool operator ==( PlotKey left, PlotKey right )
        {
            return Equals( left, right );
        }

        /// <summary>
        /// Non-equality check for two <see cref="PlotKey"/> objects
        /// </summary>
        /// <param name="left">The left side of the != operator.</param>
        /// <param name="right">The right side of the != operator.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static bool operator !=( PlotKey left, PlotKey right )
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

            // If parameter can be cast as PlotKey compare the two
            if ( ReferenceEquals( this, obj ) )
            {
                return true;
            }

            // The exact type is compared, so subclasses never equal a PlotKey.
            if ( obj.GetType() != typeof( PlotKey ) )
            {
                return false;
            }

            return Equals( (PlotKey)obj );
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
                // All four parts are folded in, so keys that differ only in their sub-plot hash
                // differently. The settable properties mean a key must not be changed while it is
                // stored in a hashed collection.
                int result = PlotRange;
                result = ( result * 397 ) ^ PlotRow;
                result = ( result * 397 ) ^ PlotSubRange;
                result = (result*397) ^ PlotSubRow;
                return result;
            }
        }

        /// <summary>
        /// Determines whether the specified <see cref="PlotKey" /> is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="PlotKey" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="PlotKey" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals( PlotKey other )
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

            return other.PlotRange == PlotRange && other.PlotRow == PlotRow && other.PlotSubRange == PlotSubRange && other.PlotSubRow == PlotSubRow;
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Example: range 2, row 5 with sub 1,0 gives "2, 5,  sub: 1,0". The invariant culture
            // keeps the digits the same whatever the locale.
            return string.Format( CultureInfo.InvariantCulture,
                                  "{0}, {1},  sub: {2},{3}",
                                  PlotRange, PlotRow, PlotSubRange, PlotSubRow );
        }
        #endregion
    }
}
