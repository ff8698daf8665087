using System;
using ELBELIA.Alta.Exceptions;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Properties;

namespace ELBELIA.Alta.Map
{
    /// <summary>
    /// Layout settings for a field map; equality covers name, size, pattern and start position
    /// only.
    /// </summary>
    public class MapInfo
    {
        #region Public Constants
        #region Default Values
        /// <summary>
        /// Alley length and plot width are held in millimetres, but plot length in metres.
        /// </summary>
        public const double DefaultAlleyLength = 914.4; // 3 Feet in mm
        public const double DefaultPlotLength = 6.096; // 20 Feet in m
        /// <summary>
        /// The default plot width of 304.8 mm is 1 foot.
        /// </summary>
        public const double DefaultPlotWidth = 304.8; // 1Feet in mm
        #endregion
        #endregion
        #region Private Fields
        private const int MaximumDescriptionLength = 200;
        private const int MaximumStringLength = 50;
        private string _description;
        private string _name;
        private int _plotIncrement = 1;
        /// <summary>
        /// Only PlotsPerRep among the integer settings has no range check, so zero or negative
        /// values are accepted.
        /// </summary>
        private int _plotsPerRep = 10;
        private int _rangeIncrement = 1;
        private int _repIncrement = 100;
        private int _rowIncrement = 1;
        /// <summary>
        /// Plot numbering starts at 101 by default, e.g. with a rep increment of 100 the next rep
        /// starts at 201.
        /// </summary>
        private int _startingPlotId = 101;

        private double _alleyLength = DefaultAlleyLength;
        private double _plotLength = DefaultPlotLength;
        private double _plotWidth = DefaultPlotWidth;

        #endregion

        public MapInfo(string name, MapSize mapSize, PlotPosition startPlotPosition)
        {
            #region Code

            Name = name;
            HarvestDate = DateTime.Now;
            MapType = MapType.RangeRow;
            PatternDirection = PatternDirection.Horizontal;
            LayoutPattern = LayoutPattern.Sequential;
            MapSize = mapSize;
            StartPlotPosition = startPlotPosition;

            #endregion
        }

        public double AlleyLength
        {
            get { return _alleyLength; }
            set { _alleyLength = value; }
        }

        /// <summary>
        /// Gets or sets the base left latitude.
        /// </summary>
        public double BaseLeftLatitude { get; set; }

        /// <summary>
        /// Gets or sets the base left longitude.
        /// </summary>
        public double BaseLeftLongitude { get; set; }

        /// <summary>
        /// Gets or sets the base right latitude.
        /// </summary>
        public double BaseRightLatitude { get; set; }

        /// <summary>
        /// Gets or sets the base right longitude.
        /// </summary>
        public double BaseRightLongitude { get; set; }

        #region Public Properties
        public string Description
        {
            get { return _description; }
            set
            {
                #region Code
                // Assigning null is ignored and keeps the previous description; the limit is 200
                // characters.
                if (value != null)
                {
                    if (value.Length > MaximumDescriptionLength)
                    {
                        throw new MapException(Resource.DescriptionLengthError);
                    }
                    _description = value;
                }
                #endregion
            }
        }

        public double FieldDepth
        {
            // Plot length times ranges deep, e.g. 6.096 m by 10 ranges gives 60.96.
            get { return PlotLength * MapSize.RangesDeep; }
        }

        public double FieldWidth
        {
            get
            {
                // Using the values of plotWidth and NumberOfRows, the width of the field is calculated.
                return PlotWidth * MapSize.RowsWide * 0.001; // Product of PlotWidth and NumberOfRows.
            }
        }

        public DateTime HarvestDate { get; set; }

        /// <summary>
        /// Returns true if the parameters of the left base are not equal to the default value of 0.
        /// </summary>
        public bool HasLeftBasePoint
        {
            get
            {
                // if either latitude or longitude equals zero, the base point has not been set
                if (Math.Abs(BaseLeftLatitude - 0) < double.Epsilon || Math.Abs(BaseLeftLongitude - 0) < double.Epsilon)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Returns true if the parameters of the right base are not equal to the default value of 0.
        /// </summary>
        public bool HasRightBasePoint
        {
            get
            {
                // if either latitude or longitude equals zero, the base point has not been set
                if (Math.Abs(BaseRightLatitude - 0) < double.Epsilon || Math.Abs(BaseRightLongitude - 0) < double.Epsilon)
                {
                    return false;
                }

                return true;
            }
        }

        public LayoutPattern LayoutPattern { get; set; }

        public MapSize MapSize { get; set; }

        public MapType MapType { get; set; }

        /// <summary>
        /// The last observation sequence number each device used in the map's cloud project; a map
        /// of this device alone has none.
        /// </summary>
        public System.Collections.Generic.Dictionary<Guid, long> SequenceNumberBundle { get; set; } = new System.Collections.Generic.Dictionary<Guid, long>();

        public string Name
        {
            get { return _name; }
            set
            {
                #region Code

                // Names must be 1 to 50 characters; a null name throws NullReferenceException.
                if (value.Length > MaximumStringLength ||
                    value.Length == 0)
                {
                    throw new MapException(Resource.NameLengthError);
                }

                _name = value;

                #endregion
            }
        }

        public PatternDirection PatternDirection { get; set; }

        public double PlotLength
        {
            get { return _plotLength; }
            set { _plotLength = value; }
        }

        public int PlotIncrement
        {
            get { return _plotIncrement; }
            set
            {
                // Increments must be at least 1; zero would give every plot the same number.
                if (value <= 0)
                {
                    throw new MapException(Resource.ZeroOrNegativeNumberError);
                }

                _plotIncrement = value;
            }
        }

        public double PlotWidth
        {
            get { return _plotWidth; }
            set { _plotWidth = value; }
        }

        public int PlotsPerRep
        {
            get { return _plotsPerRep; }
            set { _plotsPerRep = value; }
        }

        public int RangeIncrement
        {
            get { return _rangeIncrement; }
            set
            {
                if (value <= 0)
                {
                    throw new MapException(Resource.ZeroOrNegativeNumberError);
                }

                _rangeIncrement = value;
            }
        }

        public int RepIncrement
        {
            get { return _repIncrement; }
            set
            {
                if (value <= 0)
                {
                    throw new MapException(Resource.ZeroOrNegativeNumberError);
                }

                _repIncrement = value;
            }
        }

        public int RowIncrement
        {
            get { return _rowIncrement; }
            set
            {
                if (value <= 0)
                {
                    throw new MapException(Resource.ZeroOrNegativeNumberError);
                }

                _rowIncrement = value;
            }
        }

        public PlotPosition StartPlotPosition { get; set; }

        public int StartingPlotIdentifier
        {
            get { return _startingPlotId; }
            set
            {
                // Zero is allowed as a starting plot id; only negative values are rejected.
                if (value < 0)
                {
                    throw new MapException(Resource.NegativeNumberError);
                }

                _startingPlotId = value;
            }
        }

        public int TotalPlots
        {
            // Ranges deep times rows wide, e.g. 10 by 4 gives 40.
            get { return MapSize.RangesDeep * MapSize.RowsWide; }
        }
        #endregion

        #region Public Methods
        #region Override Basic Methods
        /// <summary>
        /// This method will compare if two objects are equal.
        /// </summary>
        /// <param name="left">The first object to compare.</param>
        /// <param name="right">The second object to compare.</param>
        /// <returns>True if the objects are the same, false otherwise</returns>
        public static bool operator ==(MapInfo left, MapInfo right)
        {
            #region Code
            return Equals(left, right);
            #endregion
        }

        /// <summary>
        /// This method will compare if two objects are not equal.
        /// </summary>
        /// <param name="left">The first object to compare.</param>
        /// <param name="right">The second object to compare.</param>
        /// <returns>True if the objects are not the same, false otherwise</returns>
        public static bool operator !=(MapInfo left, MapInfo right)
        {
            #region Code
            return Equals(left, right) == false;
            #endregion
        }

        /// <summary>
        /// This method will compare if two objects are equal.
        /// </summary>
        /// <param name="obj">The object to compare.</param>
        /// <returns>True if the object is the same, false otherwise</returns>
        public override bool Equals(object obj)
        {
            #region Code
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Exact type check: a subclass instance never equals a MapInfo.
            if (obj.GetType() != typeof(MapInfo))
            {
                return false;
            }

            return Equals((MapInfo)obj);
            #endregion
        }

        public override int GetHashCode()
        {
            #region Code
            unchecked
            {
                // There will be many instances of MapInfo - so create a hashcode that utilizes the
                // maximum number of available fields.
                int result = (_name != null ? _name.GetHashCode() : 0);
                result = (result * 397) ^ (MapSize != null ? MapSize.GetHashCode() : 0);
                result = (result * 397) ^ PatternDirection.GetHashCode();
                result = (result * 397) ^ LayoutPattern.GetHashCode();
                result = (result * 397) ^ (StartPlotPosition != null ? StartPlotPosition.GetHashCode() : 0);
                return result;
            }
            #endregion
        }

        public bool Equals(MapInfo other)
        {
            #region Code
            if (ReferenceEquals(null, other))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return Equals(other._name, _name)
                && Equals(other.MapSize, MapSize)
                && Equals(other.PatternDirection, PatternDirection)
                && Equals(other.LayoutPattern, LayoutPattern)
                && Equals(other.StartPlotPosition, StartPlotPosition);
            #endregion
        }
        #endregion
        #endregion
    }
}
