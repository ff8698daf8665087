/*
 * A node in a linked grid of plots, with left, right, next and previous neighbours, navigation
 * directions, an observer count and a primary-observer flag. Setting PlotPosition derives
 * zero-based X and Y relative to MapDimensions.StartPosition, so MapDimensions must be set first,
 * as both constructors do.
 */
using ELBELIA.Alta.Map;

namespace ELBELIA.Alta.Navigation
{
    public class PlotCell
    {
        private int _x, _y;
        private const int DefaultLowestRange = 1;
        private const int DefaultLowestRow = 1;
        private const int DontCareAboutThisDimensionHere = 2;
        private PlotPosition _plotPosition;

        public int X
        {
            get { return _x; }
            set
            {
                // Negative values throw PlotException, so a position before the map start is
                // rejected. By the time this throws, the PlotPosition setter has already stored
                // the new position.
                if (value < 0)
                    throw new Exceptions.PlotException(Properties.Resource.NegativeNumberError);
                _x = value;
            }
        }

        public int Y
        {
            get { return _y; }
            set
            {
                if (value < 0)
                    throw new Exceptions.PlotException(Properties.Resource.NegativeNumberError);
                _y = value;
            }
        }

        public PlotCell LeftCell { get; set; }
        public PlotCell RightCell { get; set; }
        public bool IsPrimaryObserver { get; set; }
        public PlotCell NextCell { get; set; }
        public PlotCell PreviousCell { get; set; }
        public NavigationDirection PrimaryNavigationDirection { get; set; }
        public NavigationDirection SecondaryNavigationDirection { get; set; }
        public int Observers { get; set; }
        public MapDimensions MapDimensions { get; set; }

        public PlotPosition PlotPosition
        {
            get { return _plotPosition; }
            set
            {
                _plotPosition = value;
                // A range of 4 on a map starting at range 1 gives X 3.
                X = _plotPosition.Range - MapDimensions.StartPosition.Range;
                Y = _plotPosition.Row - MapDimensions.StartPosition.Row;                    
            }
        }

        public PlotCell(int x, int y)
        {
            // The default map starts at (1,1); this class never reads the end position.
            MapDimensions = new MapDimensions(new PlotPosition(DefaultLowestRange, DefaultLowestRow), new PlotPosition(DontCareAboutThisDimensionHere, DontCareAboutThisDimensionHere));
            // Turns zero-based x and y into a map position. With the default start, x 0 and y 2
            // give PlotPosition (1,3), which the setter turns back into X 0 and Y 2.
            PlotPosition = new PlotPosition(x + MapDimensions.StartPosition.Range, y + MapDimensions.StartPosition.Row);
            IsPrimaryObserver = false;
            PrimaryNavigationDirection = NavigationDirection.Up;
        }

        public PlotCell(int x, int y, MapDimensions mapDimensions)
        {
            MapDimensions = mapDimensions;
            PlotPosition = new PlotPosition(x + MapDimensions.StartPosition.Range, y + MapDimensions.StartPosition.Row);
            IsPrimaryObserver = false;
            PrimaryNavigationDirection = NavigationDirection.Up;
        }
    }
}
