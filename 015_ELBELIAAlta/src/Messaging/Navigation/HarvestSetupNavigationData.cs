/*
 * Adds harvest-specific navigation state to NavigationData: starting and current primary and
 * secondary directions, a pattern, a starting plot position and a random-navigation flag. The
 * state round-trips through ISerializable: GetObjectData writes each value under a key, the
 * protected constructor reads the same keys back, and Deserialize turns a stored string into an
 * instance or null. Equality, hashing and the == and != operators cover only the four directions,
 * the pattern and the starting position.
 */
using System;
using System.Runtime.Serialization;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Navigation;
using JetBrains.Annotations;
using JS.Common.Extensions;

namespace ELBELIA.Alta.Messaging.Navigation
{
    [Serializable]
    public class HarvestSetupNavigationData : NavigationData
    {
        /// <summary>
        /// Keys come from nameof, so renaming one of these properties changes its key, and data
        /// written before the rename then fails to load.
        /// </summary>
        protected HarvestSetupNavigationData(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            StartingPrimaryDirection = (NavigationDirection)info.GetValue(nameof(StartingPrimaryDirection), typeof(NavigationDirection));
            CurrentPrimaryDirection = (NavigationDirection)info.GetValue(nameof(CurrentPrimaryDirection), typeof(NavigationDirection));

            StartingSecondaryDirection = (NavigationDirection)info.GetValue(nameof(StartingSecondaryDirection), typeof(NavigationDirection));
            CurrentSecondaryDirection = (NavigationDirection)info.GetValue(nameof(CurrentSecondaryDirection), typeof(NavigationDirection));

            Pattern = (NavigationPattern)info.GetValue(nameof(Pattern), typeof(NavigationPattern));

            // The starting position is stored as two plain integers. It is rebuilt only when both
            // are positive: range 4 and row 2 give a PlotPosition, while 0 and 0, or range 4 with
            // row 0, leave StartingPlotPosition null.
            var startingRange = info.GetInt32("startingRange");
            var startingRow = info.GetInt32("startingRow");

            if (startingRange > 0 && startingRow > 0)
            {
                StartingPlotPosition = new PlotPosition(startingRange, startingRow);
            }

            // support serialized data from legacy version that doesn't have this property.
            try
            {
                // GetValue throws when the key is absent; the exception is swallowed and the flag
                // keeps its default of false.
                EnableRandomNavigation = (bool)info.GetValue(nameof(EnableRandomNavigation), typeof(bool));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The base receives the current position, not the starting one, plus a null final
        /// argument; each harvest-specific value is stored as passed, with no checks.
        /// </summary>
        public HarvestSetupNavigationData(string navigationName, NavigationOrder order, int numberOfObservers, PlotPosition startRangeRow,
            NavigationPattern pattern, NavigationDirection startingPrimary,
            NavigationDirection startingSecondary, PlotPosition currentPlotPosition,
            NavigationDirection currentPrimary, NavigationDirection currentSecondary,
            bool enableRandomNavigation)
            : base(navigationName, order, numberOfObservers, currentPlotPosition, null)
        {
            StartingPrimaryDirection = startingPrimary;
            StartingSecondaryDirection = startingSecondary;
            CurrentPrimaryDirection = currentPrimary;
            CurrentSecondaryDirection = currentSecondary;
            StartingPlotPosition = startRangeRow;
            Pattern = pattern;
            EnableRandomNavigation = enableRandomNavigation;
        }

        /// <summary>
        /// Starts a fresh navigation: the starting position and directions are also passed as the
        /// current ones, so both sets of properties begin equal and share the same PlotPosition
        /// instance.
        /// </summary>
        public HarvestSetupNavigationData(string navigationName, NavigationOrder order, int numberOfObservers,
                                        PlotPosition startRangeRow, NavigationPattern pattern,
            NavigationDirection startingPrimary, NavigationDirection startingSecondary,
            bool enableRandomNavigation)
            : this(navigationName, order, numberOfObservers, startRangeRow, pattern, startingPrimary,
                startingSecondary, startRangeRow, startingPrimary, startingSecondary, enableRandomNavigation)
        {
        }

        public NavigationDirection StartingPrimaryDirection { get; private set; }
        public NavigationDirection CurrentPrimaryDirection { get; private set; }
        public NavigationDirection StartingSecondaryDirection { get; private set; }
        public NavigationDirection CurrentSecondaryDirection { get; private set; }
        public NavigationPattern Pattern { get; private set; }
        public PlotPosition StartingPlotPosition { get; private set; }
        public bool EnableRandomNavigation { get; private set; }

        /// <summary>
        /// EnableRandomNavigation and everything inherited from NavigationData are left out, so two
        /// instances differing only there compare equal.
        /// </summary>
        protected bool Equals(HarvestSetupNavigationData other)
        {
            return StartingPrimaryDirection == other.StartingPrimaryDirection && CurrentPrimaryDirection == other.CurrentPrimaryDirection && StartingSecondaryDirection == other.StartingSecondaryDirection && CurrentSecondaryDirection == other.CurrentSecondaryDirection && Equals(StartingPlotPosition, other.StartingPlotPosition) && Pattern == other.Pattern;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact same runtime type, so an instance never equals one of a derived
            // type even when the fields match.
            if (obj.GetType() != GetType()) return false;
            return Equals((HarvestSetupNavigationData)obj);
        }

        /// <summary>
        /// Mixes the same six values Equals compares, multiplying by 397 between each; unchecked
        /// lets the products wrap on overflow instead of throwing. Any field added to Equals must
        /// be added here too.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (int)StartingPrimaryDirection;
                hashCode = (hashCode * 397) ^ (int)CurrentPrimaryDirection;
                hashCode = (hashCode * 397) ^ (int)StartingSecondaryDirection;
                hashCode = (hashCode * 397) ^ (int)CurrentSecondaryDirection;
                hashCode = (hashCode * 397) ^ (StartingPlotPosition != null ? StartingPlotPosition.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (int)Pattern;
                return hashCode;
            }
        }

        /// <summary>
        /// Delegates to the static object.Equals, which returns true for two nulls and false when
        /// only one side is null, before calling the override.
        /// </summary>
        public static bool operator ==(HarvestSetupNavigationData left, HarvestSetupNavigationData right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(HarvestSetupNavigationData left, HarvestSetupNavigationData right)
        {
            return !Equals(left, right);
        }

        [CanBeNull]
        public static HarvestSetupNavigationData Deserialize(string serializedData)
        {
            // Null or empty input yields null rather than an exception.
            if (string.IsNullOrEmpty(serializedData))
            {
                return null;
            }

            return serializedData.Deserialize<HarvestSetupNavigationData>(true);
        }

        /// <summary>
        /// Base data is written first; every key here must match what the protected constructor
        /// reads, and a null starting position goes out as range 0 and row 0.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue(nameof(StartingPrimaryDirection), StartingPrimaryDirection);
            info.AddValue(nameof(CurrentPrimaryDirection), CurrentPrimaryDirection);

            info.AddValue(nameof(StartingSecondaryDirection), StartingSecondaryDirection);
            info.AddValue(nameof(CurrentSecondaryDirection), CurrentSecondaryDirection);

            info.AddValue(nameof(Pattern), Pattern);

            info.AddValue("startingRange", StartingPlotPosition == null ? 0 : StartingPlotPosition.Range);
            info.AddValue("startingRow", StartingPlotPosition == null ? 0 : StartingPlotPosition.Row);
            info.AddValue(nameof(EnableRandomNavigation), EnableRandomNavigation);
        }
    }
}
