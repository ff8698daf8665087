using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using ELBELIA.Alta.Map;
using JS.Common;

namespace ELBELIA.Alta.Navigation
{
    /// <summary>
    ///     Class that handles transforming a <see cref="MapSize" /> when both the primary and secondary directions aren't
    ///     up/right.
    /// </summary>
    public class MapTransformer
    {
        /// <summary>
        /// Values are distinct bits, but each property holds one value at a time rather than a
        /// combination.
        /// </summary>
        public enum Transformation
        {
            NoChange = 0,
            FlippedVertical = 1 << 0,
            FlippedHorizontal = 1 << 1,
            RotatedLeft = 1 << 2,
            RotatedRight = 1 << 3
        }

        private readonly MapSize _mapsize;
        private readonly NavigationDirection _primaryDirection;
        private readonly NavigationDirection _secondaryDirection;
        private readonly Dictionary<PlotPosition, PlotPosition> _actualToTransformed;
        private readonly Dictionary<PlotPosition, PlotPosition> _transfromedToActual;
        private readonly bool _noTransformNeccessary;
        private readonly Transformation _primaryTransformation;
        private readonly Transformation _secondaryTransfromation;
        private MapSize _transformedMapSize;

        /// <summary>
        /// Initializes a new instance of the <see cref="MapTransformer"/> class which converts the <paramref name="mapsize"/>
        /// into a new <see cref="MapSize"/> based on the navigation <paramref name="primaryDirection"/> and <paramref name="secondaryDirection"/>.
        /// For example if the original map is 3 ranges by 4 posts, 
        /// the <paramref name="primaryDirection"/> is Left and the <paramref name="secondaryDirection"/> id down the 
        /// transtormed Mapsize will be 4 ranges by 3 posts.
        /// No matter what valid primary and secondary values, if the primary is up and secondary is right, 
        /// The transformed map will not be transformed. 
        /// For example, if the original map is 3 ranges by 4 posts and the primary and secondary relationship is down and right, 
        /// the transformed map will be flipped vertically which means the transformed 
        /// map size will be 3 by 4.
        /// <para/> 
        /// This class contains functionality to return a <see cref="PlotPosition"/> in the transformed map given an original position
        /// and vice versa.
        /// It can also return the chart movement transformation that should be applied to move the movement in the original map to the new map.
        /// You will need to set the WPF PlotArea.LayoutTransform property. 
        /// <para/>
        /// 
        /// Note the use of the term original here refers to the original map where there primary direction is up and secondary is right.
        /// </summary>
        /// <param name="mapsize">Original/expected map size</param>
        /// <param name="primaryDirection">Primary direction</param>
        /// <param name="secondaryDirection">Secondary Direction</param>
        /// <exception cref="InvalidOperationException">If the same direction is specified for pimary and secondary</exception>
        /// <exception cref="InvalidOperationException">
        /// If the primary direction does not match the secondary direction in the correct way. For example if the primary direction is up, secondary must be left or right.
        /// </exception>
        /// <exception cref="System.ArgumentOutOfRangeException"><paramref name="secondaryDirection" /> is not one of the NavigationDirection values.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException"><paramref name="primaryDirection" /> is not one of the NavigationDirection values.</exception>
        public MapTransformer(MapSize mapsize, NavigationDirection primaryDirection, NavigationDirection secondaryDirection)
        {
            // Fields are set before the early return so the direction properties are valid even
            // when no mapping tables are built.
            _mapsize = mapsize;
            _primaryDirection = primaryDirection;
            _secondaryDirection = secondaryDirection;

            // No transform neccesary if primary is up, and secondary is right.
            if (primaryDirection == NavigationDirection.Up && secondaryDirection == NavigationDirection.Right)
            {
                // Both position lookups return their input unchanged in this case, so the mapping
                // dictionaries stay null and are never read.
                _noTransformNeccessary = true;
                return;
            }

            // Builds the 1-based range and row numbers, for example 1, 2, 3 for three ranges,
            // which are then reversed or swapped to give the transformed numbering.
            var ranges = new int[_mapsize.RangesDeep];

            for (int i = 1; i <= _mapsize.RangesDeep; i++)
            {
                ranges[i - 1] = i;
            }

            var rangeList = new List<int>(ranges);

            var rows = new int[_mapsize.RowsWide];

            for (int i = 1; i <= _mapsize.RowsWide; i++)
            {
                rows[i - 1] = i;
            }

            var rowsList = new List<int>(rows);
            
            
            switch (_primaryDirection)
                {
                    case NavigationDirection.Up:
                        // A vertical navigation keeps the map's width and depth, so the
                        // transformed size equals the original.
                        _transformedMapSize = mapsize;
                        _primaryTransformation = Transformation.NoChange;
                        switch (_secondaryDirection)
                        {  
                            case NavigationDirection.Up:
                                throw new InvalidOperationException(Properties.Resource.SecondaryDirectionCannotMatchPrimaryDirection);
                            case NavigationDirection.Down:
                                throw new InvalidOperationException(Properties.Resource.SecondaryDirectionMustBeRightOrLeftWhenPrimaryIsUp_MapTransformer_MapTransformer);
                            case NavigationDirection.Left:
                                _secondaryTransfromation = Transformation.FlippedHorizontal;
                                // Moving left along rows means the last row becomes row 1, for
                                // example rows 1, 2, 3, 4 become 4, 3, 2, 1.
                                rowsList.Reverse();
                                break;
                            case NavigationDirection.Right:
                                _secondaryTransfromation = Transformation.NoChange;
                              break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                        break;
                    case NavigationDirection.Down:
                        _transformedMapSize = mapsize;
                        _primaryTransformation = Transformation.FlippedVertical;
                        // Moving down means the last range becomes range 1 in the transformed map.
                        rangeList.Reverse();

                        switch (_secondaryDirection)
                        {
                            case NavigationDirection.Up:
                                throw new InvalidOperationException(Properties.Resource.SecondaryDirectionMustBeRightOrLeftWhenPrimaryIsDown_MapTransformer_MapTransformer);
                            case NavigationDirection.Down:
                                throw new InvalidOperationException(Properties.Resource.SecondaryDirectionCannotMatchPrimaryDirection);
                            case NavigationDirection.Left:
                                _secondaryTransfromation = Transformation.FlippedHorizontal;
                                rowsList.Reverse();
                                break;
                            case NavigationDirection.Right:
                                _secondaryTransfromation = Transformation.NoChange;
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                        break;
                    case NavigationDirection.Left:
                        // A horizontal primary direction rotates the map, so a map 3 ranges deep
                        // and 4 rows wide becomes 4 ranges deep and 3 rows wide.
                        _transformedMapSize = new MapSize(_mapsize.RowsWide, _mapsize.RangesDeep);
                        // After the swap, rangeList holds the row numbers and rowsList holds the
                        // range numbers, matching the rotated size.
                        SwapRangeRow(ref rangeList, ref rowsList);
                        _primaryTransformation = Transformation.RotatedRight;
                        switch (_secondaryDirection)
                        {
                            case NavigationDirection.Up:
                                _secondaryTransfromation = Transformation.RotatedLeft;
                                // rangeList now holds row numbers, so this reverses the original
                                // rows to make the last row the first transformed range.
                                rangeList.Reverse();
                                break;
                            case NavigationDirection.Down:
                                _secondaryTransfromation = Transformation.RotatedRight;
                                // Both lists are reversed, so transformed position (1, 1) maps
                                // from the last range and the last row of the original map.
                                rowsList.Reverse();
                                rangeList.Reverse();
                                break;

                            case NavigationDirection.Left:
                                throw new InvalidOperationException(Properties.Resource.SecondaryDirectionCannotMatchPrimaryDirection);
                            case NavigationDirection.Right:
                                throw new InvalidOperationException(Properties.Resource.SecondaryDirectionMustBeUpOrDownWhenPrimaryIsLeft_MapTransformer_MapTransformer);
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                        break;
                    case NavigationDirection.Right:
                        _transformedMapSize = new MapSize(_mapsize.RowsWide, _mapsize.RangesDeep);
                        SwapRangeRow(ref rangeList, ref rowsList);
                         _primaryTransformation = Transformation.RotatedLeft;
                        switch (_secondaryDirection)
                        {
                            case NavigationDirection.Up:
                                _secondaryTransfromation = Transformation.RotatedRight;
                                break;
                            case NavigationDirection.Down:
                                _secondaryTransfromation = Transformation.RotatedLeft;
                                // rowsList holds the original range numbers after the swap, so
                                // this reverses the ranges only.
                                rowsList.Reverse();
                                break;
                            case NavigationDirection.Left:
                                throw new InvalidOperationException(Properties.Resource.SecondaryDirectionMustBeUpOrDownWhenPrimaryIsRight_MapTransformer_MapTransformer);
                            case NavigationDirection.Right:
                                throw new InvalidOperationException(Properties.Resource.SecondaryDirectionCannotMatchPrimaryDirection);
                                default:
                                throw new ArgumentOutOfRangeException();
                        }
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

            // Positions are built over the original range and row counts; i and j index the lists,
            // which may have been swapped and reversed above.
            _actualToTransformed = new Dictionary<PlotPosition, PlotPosition>();
            _transfromedToActual = new Dictionary<PlotPosition, PlotPosition>();
            for (var i = 0; i < _mapsize.RangesDeep; i++)
            {
                for (var j = 0; j < _mapsize.RowsWide; j++)
                {
                    var actual = new PlotPosition(i + 1, j + 1);
                    PlotPosition transformed;

                    if (PrimaryTransformation == Transformation.RotatedRight ||
                        PrimaryTransformation == Transformation.RotatedLeft)
                    {
                        // For rotations the lists were swapped, so rangeList[j] is the transformed
                        // range and rowsList[i] the transformed row. For example, for a 3 by 4
                        // map with primary Right and secondary Up, actual (2, 3) maps to
                        // transformed (3, 2).
                        transformed = new PlotPosition(rangeList[j], rowsList[i]);
                    }
                    else
                    {
                        transformed = new PlotPosition(rangeList[i], rowsList[j]);
                    }

                    // Each actual position gets exactly one transformed position and the reverse
                    // table is filled in the same pass, so the two stay inverse; Add throws if a
                    // position would repeat.
                    _actualToTransformed.Add(actual, transformed);
                    _transfromedToActual.Add(transformed, actual);
                }
            }
        }

        /// <summary>
        /// Only swaps the two list references; the contents are not copied.
        /// </summary>
        private void SwapRangeRow(ref List<int> ranges, ref List<int> rows)
        {
            var tmp = ranges;
            ranges = rows;
            rows = tmp;
        }

        /// <summary>
        /// The map size as given in the constructor.
        /// </summary>
        public MapSize MapSize { get { return _mapsize; } }

        /// <summary>
        /// Gets the transformation that must be applied to a move in the primary direction.
        /// </summary>
        public Transformation PrimaryTransformation { get { return _primaryTransformation; } }

        /// <summary>
        /// Gets the transformation that must be applied to a move in the secondary direction.
        /// </summary>
        public Transformation SecondaryTransformation { get { return _secondaryTransfromation; } }

        /// <summary>
        /// Gets the primary direction that the transformer was created with.
        /// </summary>
        public NavigationDirection OriginalPrimary { get { return _primaryDirection; } }

        /// <summary>
        /// Gets the secondary direction that the transformer was created with.
        /// </summary>
        public NavigationDirection OriginalSecondary { get { return _secondaryDirection; } }

        /// <summary>
        /// Converts a position from the transformed map to a position in the actual map.
        /// </summary>
        /// <param name="pos">The position from the transformed map.</param>
        /// <returns>The position in the actual map.</returns>
        /// <remarks>
        /// Call ActualToTransformed to convert actual position to transformed position.
        /// </remarks>
        public PlotPosition TransformedToActual(PlotPosition pos)
        {
            // Without a transform the input is returned as is, including null or positions outside
            // the map.
            if (_noTransformNeccessary)
            {
                return pos;
            }

            // A position not in the table returns null instead of throwing.
            PlotPosition value;
            _transfromedToActual.TryGetValue(pos, out value);
            return value;
        }

        /// <summary>
        /// Converts a direction in the actual map back to the direction in the transformed map.
        /// </summary>
        /// <param name="direction">The direction in the original map.</param>
        /// <param name="isPrimary">Whether its the primary or secondary direction.</param>
        /// <returns>The direction in the transfromed map.</returns>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// <paramref name="direction" /> is not a valid navigation direction.
        /// </exception>
        public NavigationDirection ActualToTransformed(NavigationDirection direction, bool isPrimary)
        {
            // The primary and secondary branches map directions in the same way; only the
            // transformation they read differs.
            NavigationDirection directionToCompare;
            if (isPrimary)
            {
                switch (_primaryTransformation)
                {
                    // With no change, only directions on the same axis as the original direction
                    // are accepted and returned unchanged; the other axis throws.
                    case Transformation.NoChange:
                        directionToCompare = OriginalPrimary;
                        switch (directionToCompare)
                        {
                            case ELBELIA.Alta.Navigation.NavigationDirection.Up:
                            case ELBELIA.Alta.Navigation.NavigationDirection.Down:
                                switch (direction)
                                {
                                    case ELBELIA.Alta.Navigation.NavigationDirection.Up:
                                    case ELBELIA.Alta.Navigation.NavigationDirection.Down:
                                        return direction;
                                    default:
                                        throw new ArgumentOutOfRangeException("direction");
                                }
                                break;
                            case ELBELIA.Alta.Navigation.NavigationDirection.Left:
                            case ELBELIA.Alta.Navigation.NavigationDirection.Right:
                                switch (direction)
                                {
                                    case ELBELIA.Alta.Navigation.NavigationDirection.Left:
                                    case ELBELIA.Alta.Navigation.NavigationDirection.Right:
                                        return direction;
                                    default:
                                        throw new ArgumentOutOfRangeException("direction");
                                }
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                        break;
                    // A flip only reverses moves along its own axis, so a direction on the other
                    // axis throws here.
                    case Transformation.FlippedVertical:
                        switch (direction)
                        {
                            case NavigationDirection.Up:
                                return NavigationDirection.Down;
                            case NavigationDirection.Down:
                                return NavigationDirection.Up;
                            default:
                                throw new ArgumentOutOfRangeException("direction");
                        }
                        break;
                    case Transformation.FlippedHorizontal:
                        switch (direction)
                        {
                            case NavigationDirection.Left:
                                return NavigationDirection.Right;
                            case NavigationDirection.Right:
                                return NavigationDirection.Left;
                            default:
                                throw new ArgumentOutOfRangeException("direction");
                        }
                        break;
                    // A rotation maps every direction, turning it a quarter turn, for example Up
                    // to Left.
                    case Transformation.RotatedLeft:
                        switch (direction)
                        {
                            case NavigationDirection.Up:
                                return NavigationDirection.Left;
                            case NavigationDirection.Down:
                                return NavigationDirection.Right;
                            case NavigationDirection.Left:
                                return NavigationDirection.Down;
                            case NavigationDirection.Right:
                                return NavigationDirection.Up;
                            default:
                                throw new ArgumentOutOfRangeException("direction");
                        }
                        break;
                    case Transformation.RotatedRight:
                        switch (direction)
                        {
                            case NavigationDirection.Up:
                                return NavigationDirection.Right;
                            case NavigationDirection.Down:
                                return NavigationDirection.Left;
                            case NavigationDirection.Left:
                                return NavigationDirection.Up;
                            case NavigationDirection.Right:
                                return NavigationDirection.Down;
                            default:
                                throw new ArgumentOutOfRangeException("direction");
                        }
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            else
            {
                switch (_secondaryTransfromation)
                {
                    case Transformation.NoChange:
                        directionToCompare = OriginalSecondary;
                        switch (directionToCompare)
                        {
                            case ELBELIA.Alta.Navigation.NavigationDirection.Up:
                            case ELBELIA.Alta.Navigation.NavigationDirection.Down:
                                switch (direction)
                                {
                                    case ELBELIA.Alta.Navigation.NavigationDirection.Up:
                                    case ELBELIA.Alta.Navigation.NavigationDirection.Down:
                                        return direction;
                                    default:
                                        throw new ArgumentOutOfRangeException("direction");
                                }
                                break;
                            case ELBELIA.Alta.Navigation.NavigationDirection.Left:
                            case ELBELIA.Alta.Navigation.NavigationDirection.Right:
                                switch (direction)
                                {
                                    case ELBELIA.Alta.Navigation.NavigationDirection.Left:
                                    case ELBELIA.Alta.Navigation.NavigationDirection.Right:
                                        return direction;
                                    default:
                                        throw new ArgumentOutOfRangeException("direction");
                                }
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                        break;
                    case Transformation.FlippedVertical:
                        switch (direction)
                        {
                            case NavigationDirection.Up:
                                return NavigationDirection.Down;
                            case NavigationDirection.Down:
                                return NavigationDirection.Up;
                            default:
                                throw new ArgumentOutOfRangeException("direction");
                        }
                        break;
                    case Transformation.FlippedHorizontal:
                        switch (direction)
                        {
                            case NavigationDirection.Left:
                                return NavigationDirection.Right;
                            case NavigationDirection.Right:
                                return NavigationDirection.Left;
                            default:
                                throw new ArgumentOutOfRangeException("direction");
                        }
                        break;
                    case Transformation.RotatedLeft:
                        switch (direction)
                        {
                            case NavigationDirection.Up:
                                return NavigationDirection.Left;
                            case NavigationDirection.Down:
                                return NavigationDirection.Right;
                            case NavigationDirection.Left:
                                return NavigationDirection.Down;
                            case NavigationDirection.Right:
                                return NavigationDirection.Up;
                            default:
                                throw new ArgumentOutOfRangeException("direction");
                        }
                        break;
                    case Transformation.RotatedRight:
                        switch (direction)
                        {
                            case NavigationDirection.Up:
                                return NavigationDirection.Right;
                            case NavigationDirection.Down:
                                return NavigationDirection.Left;
                            case NavigationDirection.Left:
                                return NavigationDirection.Up;
                            case NavigationDirection.Right:
                                return NavigationDirection.Down;
                            default:
                                throw new ArgumentOutOfRangeException("direction");
                        }
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Converts a position from the actual map to a position in the transformed map.
        /// </summary>
        /// <param name="pos">The position in the actual map.</param>
        /// <returns>The position in the transformed map.</returns>
        public PlotPosition ActualToTransformed(PlotPosition pos)
        {
            // Without a transform the input is returned unchanged, including null or positions
            // outside the map.
            if (_noTransformNeccessary)
            {
                return pos;
            }

            // A position not in the table returns null instead of throwing.
            PlotPosition value;
            _actualToTransformed.TryGetValue(pos, out value);
            return value;
        }
    }
}
