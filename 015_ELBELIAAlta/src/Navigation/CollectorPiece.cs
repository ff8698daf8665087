using System;
using System.Collections.Generic;
using System.Linq;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Properties;

namespace ELBELIA.Alta.Navigation
{
    /// <summary>
    /// A Pattern Navigator represents the positions the crop observers move along while taking collections.
    /// This class represents all the valid positions within a pattern on the current navigation cycle of travel.
    /// </summary>
    public class CollectorPiece : ICollectorPiece
    {
        #region Private Members

        /// <summary>
        /// Reset and MoveToPosition both treat index 0 as the start of a piece.
        /// </summary>
        private const int FirstCollectorIndex = 0;

        private readonly List<PlotPosition> _collectors;
        private int _currentCollector;

        #endregion

        #region Constructor

        /// <summary>
        /// Initialize a new <see cref="CollectorPiece"/>.
        /// </summary>
        /// <param name="positions">Valid plot positions for this navigation cycle.</param>
        /// <param name="isFlipped">Represents if the current <see cref="CollectorPiece"/> is flipped.</param>
        public CollectorPiece(IEnumerable<PlotPosition> positions, bool isFlipped)
        {
            if (positions == null)
            {
                throw new ArgumentNullException("positions");
            }

            // The list is copied so that later changes to the caller's sequence do not affect the
            // piece; an empty piece is rejected because CurrentCollector and LastCollector need at
            // least one plot.
            var copy = new List<PlotPosition>(positions);
            if (copy.Count == 0)
            {
                throw new ArgumentOutOfRangeException("positions", Resource.CollectorPiece_CollectorPiece_positions_must_have_at_least_1_item_);
            }

            _collectors = copy;
            IsFlipped = isFlipped;
        }

        /// <summary>
        /// Intialize a new <see cref="CollectorPiece"/>.
        /// </summary>
        /// <param name="collectorPiece">The collector piece to coopy.</param>
        public CollectorPiece(CollectorPiece collectorPiece)
        {
            // Copying the list lets FlipCollectors on the copy leave the source untouched. Setting
            // CurrentCollector looks the position up, so duplicate positions resolve to the first
            // match.
            _collectors = new List<PlotPosition>(collectorPiece.Collectors);
            IsFlipped = collectorPiece.IsFlipped;
            CurrentCollector = collectorPiece.CurrentCollector;
        }

        #endregion

        /// <summary>
        /// Collection of <see cref="PlotPosition"/> positions that represnet the valid plots
        /// this navigation cycle.  The original order is maintained.
        /// </summary>
        public IReadOnlyList<PlotPosition> Collectors
        {
            get { return _collectors; }
        }

        /// <summary>
        /// The <see cref="PlotPosition"/> the crop observer is currently moving toward, if any.
        /// </summary>
        public PlotPosition CurrentCollector
        {
            get
            {
                // The index may point past either end after MoveNext or MovePrevious; the getter
                // returns null instead of throwing.
                if (_currentCollector < _collectors.Count && _currentCollector >= 0) return _collectors[_currentCollector];
                return null;
            }
            set
            {
                // A value not found in the piece is ignored and the index does not change.
                var index = _collectors.FindIndex(p => p == value);
                if (index >= 0)
                {
                    _currentCollector = index;
                }
            }
        }

        /// <summary>
        /// The <see cref="NavSounds.Sound"/> the crop observer is currently using, if any.
        /// </summary>
        public NavSounds.Sound CurrentCollectorSound { get; set; }

        /// <summary>
        /// Represents the left most <see cref="PlotPosition"/> if any.
        /// </summary>
        public PlotPosition CurrentPrimaryCollector
        {
            get
            {
                if(_collectors != null) return _collectors[0];
                return null;
            }
        }

        /// <summary>
        /// Represents whether the order of the current progression is reversed.
        /// </summary>
        public bool IsFlipped { get; private set; }

        /// <summary>
        /// The right most <see cref="PlotPosition"/> if any.
        /// </summary>
        public PlotPosition LastCollector
        {
            get
            {
                if (_collectors != null) return _collectors.Last();
                return null;
            }
        }

        /// <summary>
        /// The number of <see cref="PlotPosition"/> in this pattern navigation.
        /// </summary>
        public int NumberOfCollecters
        {
            get { return _collectors.Count; }
        }

        #region Public Methods

        protected bool Equals(CollectorPiece other)
        {
            //This is a performance improvment so we don't do a complete loop of the collectors if they are not equal
            if (!IsFlipped.Equals(other.IsFlipped)) return false;
            // This uses the static object.Equals, so the lists are compared by reference.
            if (Equals(_collectors, other._collectors)) return true;
            if (_collectors.Count != other.Collectors.Count) return false;
            // This is a set comparison that ignores order, so pieces holding the same plots in a
            // different order but with the same flip state are equal.
            if (_collectors.Any(collector => !other.Collectors.Contains(collector))) return false;
            return true;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((CollectorPiece)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The hash uses only the count and flip state, which Equals requires to match, so
                // equal pieces always share a hash code regardless of plot order.
                return ((_collectors != null
                                    ? _collectors.Count
                                    : 0) * 397) ^ IsFlipped.GetHashCode();
            }
        }

        public static bool operator ==(CollectorPiece left, CollectorPiece right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(CollectorPiece left, CollectorPiece right)
        {
            return !Equals(left, right);
        }

        /// <summary>
        /// Flip the order of <see cref="Collectors"/>
        /// </summary>
        public void FlipCollectors()
        {
            // The current index does not change, so after a flip it points at the plot that was
            // mirrored into that slot.
            _collectors.Reverse();
            IsFlipped = IsFlipped ? false : true;
        }

        /// <summary>
        /// Moves forward in the navigation sequence.
        /// </summary>
        /// <returns>True if the <see cref="CurrentCollector"/> is there is another plot in this collector, False otherwise. </returns>
        public bool MoveNext()
        {
            // The index keeps growing past the end; callers call Reset before reusing the piece.
            _currentCollector++;
            if (_currentCollector < _collectors.Count)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Moves backward in the navigation sequence.
        /// </summary>
        /// <returns>True if the <see cref="CurrentCollector"/> is there is another plot in this collector, False otherwise. </returns>
        public bool MovePrevious()
        {
            _currentCollector--;
            if (_currentCollector >= 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Move to the last collector available.
        /// </summary>
        /// <returns>True if there was a collector, False otherwise</returns>
        public bool MoveToLastCollector()
        {
            if (_collectors != null && _collectors.Count > 0)
            {
                // IndexOf returns the first match, so if a position appears twice the index lands
                // on that earlier entry.
                _currentCollector = _collectors.IndexOf(_collectors.Last());
                return true;
            }
            return false;            
        }

        /// <summary>
        /// Return whether the <see cref="CollectorPiece"/> has a <see cref="PlotPosition"/> with its Range value
        /// equal to the one given.
        /// </summary>
        /// <param name="range">Range value to searh for</param>
        /// <returns>True if there is a plot position with the given range value, false otherwise</returns>
        public bool PrimaryInRange(int range)
        {
            if (_collectors.FindIndex(p => p.Range == range) < 0) return false;
            return true;
        }

        /// <summary>
        /// Return whether the <see cref="CollectorPiece"/> has a <see cref="PlotPosition"/> with its Row value
        /// equal to the one given.
        /// </summary>
        /// <param name="row">Row value to searh for</param>
        /// <returns>True if there is a plot position with the given row value, false otherwise</returns>
        public bool PrimaryInRow(int row)
        {
            if (_collectors.FindIndex(p => p.Row == row) < 0) return false;
            return true;
        }

        /// <summary>
        /// Reset the <see cref="CollectorPiece"/> to its original state.
        /// </summary>
        public void Reset()
        {
            _currentCollector = FirstCollectorIndex;
        }

        /// <summary>
        /// ReverseChanges the current collector in its progression,
        /// and reverses the collection to the opposite direction.
        /// </summary>
        public void ReversePieceDirection()
        {
            // Mirrors the index so it still points at the same plot after the order is reversed.
            // For example, index 0 of 3 becomes 2.
            _currentCollector = (_collectors.Count - 1) - _currentCollector;
            FlipCollectors();
        }

        #endregion
    }
}
