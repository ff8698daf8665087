using System.Runtime.CompilerServices;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Navigation;

namespace ELBELIA.Alta.Navigation
{
    /// <summary>
    /// The map dimensions. We use this so we can pass one object to the pattern navigator and not every property.
    /// </summary>
    public class MapDimensions
    {
        /// <summary>
        /// The start position of the map.
        /// </summary>
        public PlotPosition StartPosition { get; set; }

        /// <summary>
        /// The end position of the map
        /// </summary>
        public PlotPosition EndPosition { get; set; }
        #region Constructors

        /// <summary>
        /// Initialize a new <see cref="MapDimensions"/> object.
        /// </summary>
        /// <param name="startPosition">The <see cref="StartPosition"/> value.</param>
        /// <param name="endPosition">The <see cref="EndPosition"/> value.</param>
        public MapDimensions(PlotPosition startPosition, PlotPosition endPosition)
        {
            this.StartPosition = startPosition;
            this.EndPosition = endPosition;
        }

        /// <summary>
        /// Initialize a new <see cref="MapDimensions"/> object.
        /// </summary>
        /// <param name="endPosition">The <see cref="EndPosition"/> value.</param>
        /// <remarks>
        /// The Default <see cref="StartPosition"/> is set the a 1,1.
        /// </remarks>
        public MapDimensions(PlotPosition endPosition)
        {
            this.EndPosition = endPosition;
            // The map is numbered from 1, which matches the lower bounds the navigator checks.
            this.StartPosition = new PlotPosition(1,1);
        }

        #endregion        
    }
}
