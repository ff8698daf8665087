using System;

namespace ELBELIA.Devices.HM800
{
    /// <summary>
    /// Used when an H2 device is going to plot the level detect and 
    /// informing the garbage can which observers remain.
    /// </summary>
    public class CurrentObserverChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Currently plotted observer.
        /// </summary>
        public int CurrentObserver { get; private set; }
        /// <summary>
        /// Event args for the garbage can. Current plotting observer is so the garbage can knows which observers remain.
        /// </summary>
        /// <param name="currentObserver"></param>
        public CurrentObserverChangedEventArgs(int currentObserver)
        {
            // Holds the observer that is about to be plotted; the value is not checked.
            CurrentObserver = currentObserver;
        }
    }
}
