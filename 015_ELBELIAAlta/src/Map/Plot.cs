using System;
using System.Collections.Generic;

namespace ELBELIA.Alta.Map
{
    /// <summary>
    /// Container for information about a plot on the map.
    /// </summary>
    public class Plot
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Plot" /> class.
        /// </summary>
        /// <param name="range">The range.</param>
        /// <param name="row">The row.</param>
        public Plot( int range, int row )
        {
            // PlotPosition rejects negative values, so a negative range or row throws here. A plot
            // with no sub-plot uses the shared Empty position of 0,0.
            Position = new PlotPosition( range, row );
            SubPosition = PlotPosition.Empty;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Plot" /> class.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <exception cref="System.ArgumentNullException">position</exception>
        public Plot( PlotPosition position )
        {
            if ( position == null )
	        {
		        throw new ArgumentNullException("position");
	        }

            Position = position;
            SubPosition = PlotPosition.Empty;
        }

        /// <summary> Constructor for regular plot with subplot. </summary>
        /// <param name="position">          The original position. </param>
        /// <param name="subPosition"> The sub position of the main plot. </param>
        /// <exception cref="System.ArgumentNullException">position</exception>
        public Plot ( PlotPosition position, PlotPosition subPosition )
        {
            if ( position == null )
            {
                throw new ArgumentNullException("position");
            }

            if ( subPosition == null )
            {
                throw new ArgumentNullException("subPosition");
            }

            Position = position;
            SubPosition = subPosition;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Plot" /> class.
        /// </summary>
        /// <param name="range">The range.</param>
        /// <param name="row">The row.</param>
        /// <param name="subRange">The sub range.</param>
        /// <param name="subRow">The sub row.</param>
        public Plot( int range, int row, int subRange, int subRow )
        {
            Position = new PlotPosition( range, row );

            // A value of -1 in either sub coordinate means there is no sub-plot. Any other
            // negative value reaches PlotPosition and throws.
            if ( subRange == -1 || subRow == -1 )
            {
                SubPosition = PlotPosition.Empty;
            }
            else
            {
                SubPosition = new PlotPosition( subRange, subRow );
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Plot" /> class.
        /// </summary>
        /// <param name="plotKey">The combined plot key.</param>
        /// <exception cref="System.ArgumentNullException">plotKey</exception>
        public Plot( PlotKey plotKey )
        {
            if ( plotKey == null )
            {
                throw new ArgumentNullException("plotKey");
            }

            // A null plotKey is rejected first so that this dereference cannot fail. The sub
            // position follows the same -1 rule as the integer constructor.
            Position = new PlotPosition( plotKey.PlotRange, plotKey.PlotRow );

            if ( plotKey.PlotSubRange == -1 || plotKey.PlotSubRow == -1 )
            {
                SubPosition = PlotPosition.Empty;
            }
            else
            {
                SubPosition = new PlotPosition( plotKey.PlotSubRange, plotKey.PlotSubRow );
            }
        }

        /// <summary> Gets or sets the cycle count associated with this plot.</summary>
        /// <value> The cycles. </value>
        public int Cycles { get; set; }

        /// <summary>
        /// Gets or sets the cycles associated with a particular subsample.
        /// </summary>
        /// <value> Key is the subsample number, the value is the cycle count for
        /// that subsample. </value>
        public Dictionary<int, int> CycleSubSampleCount { get; set; }

        /// <summary>
        /// Gets or sets the flush cycle count.
        /// </summary>
        /// <value>The flush cycles.</value>
        public int FlushCycles { get; set; }

        /// <summary> Gets or sets the harvest sequence number.</summary>
        /// <value> The harvest sequence. </value>
        public int HarvestSequenceNumber { get; set; }

        /// <summary> Gets the plot key. </summary>
        /// <value> The key. </value>
        public PlotKey Key
        {
            // A new key is built on every read, so changing it never changes the plot. Keys from
            // equal plots compare equal by value.
            get { return new PlotKey( Position, SubPosition ); }
        }

        /// <summary> Gets or sets the latitude of the plot. </summary>
        /// <value> The latitude. </value>
        public double Latitude { get; set; }

        /// <summary> Gets or sets the longitude of the plot. </summary>
        /// <value> The longitude. </value>
        public double Longitude { get; set; }

        /// <summary>
        /// Gets or sets the note taking sequence number.
        /// </summary>
        /// <value> The note taking sequence. </value>
        public int NoteTakingSequenceNumber { get; set; }

        /// <summary> Gets or sets the observer. </summary>
        /// <value> The observer. </value>
        public int Observer { get; set; }

        /// <summary>
        /// Gets the plot position.
        /// </summary>
        /// <value>The position.</value>
        public PlotPosition Position { get; private set; }

        /// <summary> Gets or sets the plot status. </summary>
        /// <value> The status. </value>
        public PlotStatus Status { get; set; }

        /// <summary>
        /// Gets the plot's sub plot location.
        /// </summary>
        /// <value>The sub position.</value>
        public PlotPosition SubPosition { get; private set; }

        #region Operator Overrides
        /// <summary>
        /// Equality check for two <see cref="Plot"/> objects
        /// </summary>
        /// <param name="left">The left side of the == operator.</param>
        /// <param name="right">The right side of the == operator.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static bool operator ==( Plot left, Plot right )
        {
            return Equals( left, right );
        }

        /// <summary>
        /// Non-equality check for two <see cref="Plot"/> objects
        /// </summary>
        /// <param name="left">The left side of the != operator.</param>
        /// <param name="right">The right side of the != operator.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static bool operator !=( Plot left, Plot right )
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

            // If parameter can be cast as Plot compare the two
            if ( ReferenceEquals( this, obj ) )
            {
                return true;
            }

            // The exact type is compared, so subclasses of Plot never equal a Plot.
            if ( obj.GetType() != typeof( Plot ) )
            {
                return false;
            }

            return Equals( (Plot)obj );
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
                // Only the position and sub position take part in equality and hashing. Cycles,
                // status, coordinates and sequence numbers are ignored, so two plots with the same
                // location but different data are equal.
                return ( ( Position != null ? Position.GetHashCode() : 0 ) * 397 ) ^ ( SubPosition != null ? SubPosition.GetHashCode() : 0 );
            }
        }

        /// <summary>
        /// Determines whether the specified <see cref="Plot" /> is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="Plot" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="Plot" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals( Plot other )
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

            // The static object.Equals is used here so that a null position on either side
            // compares without throwing.
            return Equals( other.Position, Position ) && Equals( other.SubPosition, SubPosition );
        }
        #endregion
    }
}
