/*
 * Carries a request for NumberOfPositions navigation positions, starting at StartPosition and
 * running in a given sequence direction. The inputs are fixed at construction, and the handler
 * writes its answer into NavigationList.
 */
using System;
using System.Collections.Generic;

namespace ELBELIA.Alta.Navigation
{
    public class NavigationListRequestEventArgs : EventArgs
    {
        public NavigationListRequestEventArgs(NavPosition startPosition, int numberOfPositions, NavigationSequenceDirection direction)
        {
            StartPosition = startPosition;
            NavigationSequenceDirection = direction;
            NumberOfPositions = numberOfPositions;
        }

        public NavigationSequenceDirection NavigationSequenceDirection { get; private set; }

        public NavPosition StartPosition { get; private set; }

        public int NumberOfPositions { get; private set; }

        // Required to be set by requesting code.
        public IList<NavPosition> NavigationList { get; set; }
    }
}
