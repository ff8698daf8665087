/*
 * Maps a NavigationPattern value to a new navigator built with its parameterless constructor. Any
 * value not listed throws ArgumentOutOfRangeException.
 */
using System;

namespace ELBELIA.Alta.Navigation
{
    public class PatternNavigatorFactory
    {
        public static IPatternNavigator CreatePatternNavigator(NavigationPattern pattern)
        {
            IPatternNavigator navigator = null;

            switch (pattern)
            {
                case NavigationPattern.Serpentine:
                // None falls back to the serpentine navigator.
                case NavigationPattern.None:
                    navigator = new SerpentinePatternNavigator();
                    break;
                case NavigationPattern.Sequential:
                    navigator = new SequentialPatternNavigator();
                    break;
                case NavigationPattern.Circular:
                    // No logger is passed here, so this navigator uses its DebugLogger fallback.
                    navigator = new NewCircularPatternNavigator();
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(pattern));
            }

            return navigator;
        }
    }
}
