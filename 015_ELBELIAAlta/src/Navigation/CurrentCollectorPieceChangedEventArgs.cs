/*
 * Read-only event data for a collector piece change: the previous and current pieces, whether the
 * change was a jump rather than a step, and whether the primary observer's piece changed.
 */
using System;

namespace ELBELIA.Alta.Navigation
{
    public class CurrentCollectorPieceChangedEventArgs : AsyncEventArgs
    {
        private readonly ICollectorPiece _current;
        private readonly ICollectorPiece _previous;
        private readonly bool _isLocationChange;

        /// <summary>
        /// Both flags default to false. The Navigator here passes only the first three arguments,
        /// so PrimaryChanged stays false for its events.
        /// </summary>
        public CurrentCollectorPieceChangedEventArgs(ICollectorPiece previous, ICollectorPiece current, bool isLocationChange = false, bool primaryChanged = false)
        {
            PrimaryChanged = primaryChanged;
            _previous = previous;
            _current = current;
            _isLocationChange = isLocationChange;
        }

        public ICollectorPiece Current
        {
            get { return _current; }
        }

        public ICollectorPiece Previous
        {
            get { return _previous; }
        }

        /// <summary>
        /// Set for jumps through MoveToAnyLocation and false for step moves.
        /// </summary>
        /// <summary>Whether the primary observer's piece changed.</summary>
        public bool PrimaryChanged { get; }

        public bool IsLocationChange
        {
            get { return _isLocationChange; }
        }
    }
}
