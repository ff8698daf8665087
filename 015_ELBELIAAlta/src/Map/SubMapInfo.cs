using System;
using System.ComponentModel;
using ELBELIA.Alta.Exceptions;
using ELBELIA.Alta.Storage.Map;

namespace ELBELIA.Alta.Map
{
    /// <summary>
    /// Container class for a sub map's state
    /// </summary>
    public class SubMapInfo
    {
        private const int MaximumStringLength = 50;

        private string _name;

        /// <summary>
        /// Initializes a new instance of the <see cref="SubMapInfo" /> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="mapType">Type of the map.</param>
        /// <param name="startPlotPosition">The start plot position.</param>
        /// <param name="endPlotPosition">The end plot position.</param>
        /// <exception cref="System.ArgumentNullException">name, startPlotPosition or endPlotPosition</exception>
        /// <exception cref="MapException">name.Length > Resource.NameLengthError</exception>
        public SubMapInfo( string name, SubMapType mapType, PlotPosition startPlotPosition, PlotPosition endPlotPosition )
        {
            // An empty name is reported as ArgumentNullException here, before the Name setter can
            // throw MapException for the same case.
            if ( string.IsNullOrEmpty( name ) )
            {
                throw new ArgumentNullException("name");
            }

            if ( startPlotPosition == null )
            {
                throw new ArgumentNullException("startPlotPosition");
            }

            if ( endPlotPosition == null )
            {
                throw new ArgumentNullException("endPlotPosition");
            }

            StartPlotPosition = startPlotPosition;
            EndPlotPosition = endPlotPosition;
            SubMapType = mapType;

            // The name is set last, so an over-long name throws only after the positions and type
            // have been assigned to this partly built object.
            Name = name;
        }

        /// <summary> Gets the map size.</summary>
        /// <value> The size of the map. </value>
        public MapSize MapSize
        {
            // The bounds are inclusive. Example: start 2,3 and end 5,4 give 4 ranges by 2 rows. If
            // the end lies before the start, MapSize throws MapSizeException on every read.
            get { return new MapSize( EndPlotPosition.Range - StartPlotPosition.Range + 1, EndPlotPosition.Row - StartPlotPosition.Row + 1 ); }
        }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description { get; set; }

        /// <summary>
        /// Gets the end plot position.
        /// </summary>
        /// <value>The end plot position.</value>
        public PlotPosition EndPlotPosition { get; private set; }

        /// <summary> Gets the name of the <see cref="SubMapInfo"/> template. It is the primary identifier of the template. </summary>
        /// <exception cref="MapException"> Thrown when assigned a name length of zero. </exception>
        /// <exception cref="MapException"> Thrown when assigned a name length greater than Resource.NameLengthError.Length</exception>
        /// <value> The name of the map. </value>
        public SubMapIdentifier Identifier => Name;

        public string Name
        {
            get { return _name; }
            private set
            {
                // The limit is 50 characters inclusive, so exactly 50 is accepted.
                if ( value.Length > MaximumStringLength || value.Length == 0 )
                {
                    throw new MapException(Properties.Resource.NameLengthError);
                }
                _name = value;
            }
        }

        /// <summary>
        /// Gets the start plot position.
        /// </summary>
        /// <value>The start plot position.</value>
        public PlotPosition StartPlotPosition { get; private set; }

        /// <summary> Gets the type of the map. </summary>
        /// <value> The type of the map. </value>
        public SubMapType SubMapType { get; private set; }

        public static bool IsOutSideSubMap ( PlotPosition plotPosition, SubMapInfo subMapInfo )
        {
            // A null sub map counts as no restriction, so nothing is outside it. A null position,
            // by contrast, is always outside.
            if ( ReferenceEquals( subMapInfo, null ) )
            {
                return false;
            }

            if ( plotPosition == null )
            {
                return true;
            }

            // The start and end positions are inclusive bounds on both axes.
            if ( plotPosition.Range > subMapInfo.EndPlotPosition.Range || plotPosition.Range < subMapInfo.StartPlotPosition.Range )
            {
                return true;
            }

            if ( plotPosition.Row > subMapInfo.EndPlotPosition.Row || plotPosition.Row < subMapInfo.StartPlotPosition.Row )
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A null context is allowed and makes both axis checks pass, so the result depends only on
        /// whether the position is null.
        /// </summary>
        public static bool IsOutSideSubMap ( PlotPosition plotPosition, MapContext subMapContext )
        {
            if (plotPosition == null)
            {
                return true;
            }

            if ( IsRangeOutsideSubmap( plotPosition.Range, subMapContext ) )
            {
                return true;
            }

            if ( IsRowOutsideSubmap( plotPosition.Row, subMapContext ) )
            {
                return true;
            }

            return false;
        }

        public static bool IsRowOutsideSubmap ( int row, MapContext mapContext )
        {
            if (mapContext == null)
            {
                return false;
            }

            // A nested submap context takes priority over the map's own bounds. Only one level is
            // followed.
            if ( mapContext.SubmapContext != null )
            {
                mapContext = mapContext.SubmapContext;
            }

            if ( row > mapContext.EndRow || row < mapContext.StartRow )
            {
                return true;
            }

            return false;
        }

        public static bool IsRangeOutsideSubmap ( int range, MapContext mapContext )
        {
            if (mapContext == null)
            {
                return false;
            }

            if ( mapContext.SubmapContext != null )
            {
                mapContext = mapContext.SubmapContext;
            }

            if ( range > mapContext.EndRange || range < mapContext.StartRange)
            {
                return true;
            }

            return false;
        }

        #region Operator Overrides
        /// <summary>
        /// Equality check for two <see cref="SubMapInfo" /> objects
        /// </summary>
        /// <param name="left">The left side of the == operator.</param>
        /// <param name="right">The right side of the == operator.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static bool operator ==(SubMapInfo left, SubMapInfo right)
        {
            return Equals(left, right);
        }

        /// <summary>
        /// Non-equality check for two <see cref="SubMapInfo" /> objects
        /// </summary>
        /// <param name="left">The left side of the != operator.</param>
        /// <param name="right">The right side of the != operator.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static bool operator !=(SubMapInfo left, SubMapInfo right)
        {
            return !Equals(left, right);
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

            // If parameter can be cast as SubMapInfo compare the two
            if ( ReferenceEquals( this, obj ) )
            {
                return true;
            }

            if ( obj.GetType() != typeof( SubMapInfo ) )
            {
                return false;
            }

            return Equals( (SubMapInfo)obj );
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
                // Description is not part of equality or hashing. The name and SubMapType are the
                // identity together with the two corner positions.
                int result = ( ( _name != null ? _name.GetHashCode() : 0 ) * 397 ) ^ (EndPlotPosition != null ? EndPlotPosition.GetHashCode() : 0);
                result = ( result * 397 ) ^ ( StartPlotPosition != null ? StartPlotPosition.GetHashCode() : 0 );
                result = ( result * 397 ) ^ ( SubMapType.GetHashCode() );
                return result;
            }
        }

        /// <summary>
        /// Determines whether the specified <see cref="SubMapInfo" /> is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="SubMapInfo" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="SubMapInfo" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals( SubMapInfo other )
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

            return Equals( other._name, _name ) &&
                Equals( other.EndPlotPosition, EndPlotPosition ) &&
                Equals( other.StartPlotPosition, StartPlotPosition ) &&
                Equals( other.SubMapType, SubMapType);
        }
        #endregion
        public bool IsOutSideSubMap( PlotPosition plotPosition )
        {
            return IsOutSideSubMap(plotPosition, this);
        }
        public bool IsOutSideSubMap(PlotKey key)
        {
            // Sub range and sub row are ignored, so only the main plot location is tested. A null
            // key throws NullReferenceException, and negative values throw from PlotPosition.
            PlotPosition plotPosition = new PlotPosition(key.PlotRange, key.PlotRow);

            return IsOutSideSubMap(plotPosition, this);
        }
    }
}
