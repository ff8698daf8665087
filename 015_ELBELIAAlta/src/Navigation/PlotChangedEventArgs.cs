/*
 * Event data for a plot change: the current observer plot and whether the pattern is complete,
 * both fixed at construction, plus a settable flag marking jumps rather than steps.
 */
using System;
using ELBELIA.Alta.Map;

namespace ELBELIA.Alta.Navigation
{
    public class PlotChangedEventArgs : AsyncEventArgs
    {
        public PlotChangedEventArgs(bool isPatternComplete, PlotPosition currentObserverPlot)
        {
            IsPatternComplete = isPatternComplete;
            CurrentObserverPlot = currentObserverPlot;
        }

        public PlotPosition CurrentObserverPlot { get; private set; }

        public bool IsPatternComplete { get; private set; }

        public bool IsLocationChange { get; set; }

    }
}
