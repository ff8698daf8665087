/*
 * Holds a snapshot of a navigation run: its name, its order, an observer count, the current plot
 * and the primary observer's position. It supports binary-style serialization through
 * ISerializable and also a string form through HelperMethods. Both positions are stored as
 * separate range and row integers under short numeric keys. Name and Observers are keyed by the
 * names that ExpressionExtensions.GetPropertyName derives from their property expressions.
 * Equality compares all five values, and the hash code is built from the same values.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using JS.Common.Extensions;
using ELBELIA.Alta.Map;

namespace ELBELIA.Alta.Navigation
{
    [Serializable]
    public class NavigationData : ISerializable
    {
        /// <summary>
        /// These short keys must stay in step with the deserializing constructor; renaming one
        /// breaks reading of data written before the change.
        /// </summary>
        private const string CurrentPlotRangeKey = "1";
        private const string CurrentPlotRowKey = "2";
        private const string CurrentObserverRangeKey = "3";
        private const string CurrentObserverRowKey = "4";
        private const string NavigationOrderKey = "5";

        private readonly PlotPosition _currentPlotPosition;
        private readonly PlotPosition _currentPrimaryObserverPosition;
        private readonly string _name;
        private readonly NavigationOrder _navigationOrder;
        private int _observers;

        /// <summary>
        /// The name and the plot position must not be null. When no observer position is given, the
        /// plot position is reused for it, so a valid instance always has both positions.
        /// </summary>
        public NavigationData(string navigationName, NavigationOrder order, int numberOfObservers, PlotPosition currentPlotPosition, PlotPosition currentPrimaryObserverPosition = null)
        {
            if (navigationName == null) throw new ArgumentNullException("navigationName");
            if (currentPlotPosition == null) throw new ArgumentNullException("currentPlotPosition");

            _name = navigationName;
            _navigationOrder = order;
            _observers = numberOfObservers;
            _currentPlotPosition = currentPlotPosition;
            _currentPrimaryObserverPosition = currentPrimaryObserverPosition ?? CurrentPlotPosition;
        }

        /// <summary>
        /// This rebuilds new PlotPosition objects from the four stored integers instead of reading
        /// positions as objects. The observer position is therefore a distinct object even if it
        /// equalled the plot position when it was written.
        /// </summary>
        protected NavigationData(SerializationInfo info, StreamingContext context)
        {
            var plotRange = info.GetInt32(CurrentPlotRangeKey);
            var plotRow = info.GetInt32(CurrentPlotRowKey);
            var observerRange = info.GetInt32(CurrentObserverRangeKey);
            var observerRow = info.GetInt32(CurrentObserverRowKey);
            _currentPlotPosition = new PlotPosition(plotRange, plotRow);
            _currentPrimaryObserverPosition = new PlotPosition(observerRange, observerRow);
            _navigationOrder = (NavigationOrder)info.GetValue(NavigationOrderKey, typeof(NavigationOrder));

            // The key comes from the same GetPropertyName call that GetObjectData uses, so writing
            // and reading agree as long as the property keeps its name.
            _name = info.GetString(ExpressionExtensions.GetPropertyName<string>(() => Name));
            _observers = info.GetInt32(ExpressionExtensions.GetPropertyName<int>(() => Observers));
            
        }

        public PlotPosition CurrentPlotPosition
        {
            get { return _currentPlotPosition; }
        }

        public PlotPosition CurrentPrimaryObserverPosition
        {
            get { return _currentPrimaryObserverPosition; }
        }

        public string Name
        {
            get { return _name; }
        }

        public int Observers { get { return _observers; } set { _observers = value; } }
        public NavigationOrder NavigationOrder { get { return _navigationOrder; } }

        /// <summary>
        /// This is the write side of the key scheme read by the protected constructor. The observer
        /// range and row fall back to the plot position's values when the observer position is
        /// null.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue(ExpressionExtensions.GetPropertyName<string>(() => Name), Name);
            info.AddValue(ExpressionExtensions.GetPropertyName<int>(() => Observers), Observers);

            info.AddValue(CurrentPlotRangeKey, CurrentPlotPosition.Range);
            info.AddValue(CurrentPlotRowKey, CurrentPlotPosition.Row);
            info.AddValue(CurrentObserverRangeKey, CurrentPrimaryObserverPosition == null ? CurrentPlotPosition.Range : CurrentPrimaryObserverPosition.Range);
            info.AddValue(CurrentObserverRowKey, CurrentPrimaryObserverPosition == null ? CurrentPlotPosition.Row : CurrentPrimaryObserverPosition.Row);
            info.AddValue(NavigationOrderKey, NavigationOrder);
        }

        /// <summary>
        /// Positions are compared with the static object.Equals, so two null positions count as
        /// equal.
        /// </summary>
        protected bool Equals(NavigationData other)
        {
            return string.Equals(Name, other.Name) && Observers == other.Observers && NavigationOrder == other.NavigationOrder && Equals(CurrentPlotPosition, other.CurrentPlotPosition) && Equals(CurrentPrimaryObserverPosition, other.CurrentPrimaryObserverPosition);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact runtime type must match, so a derived instance never equals a base
            // instance with the same values.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((NavigationData)obj);
        }

        public override int GetHashCode()
        {
            // Unchecked lets the repeated multiply by 397 wrap on overflow instead of throwing.
            // Observers is settable and feeds this hash, so setting it changes the hash of an
            // existing instance.
            unchecked
            {
                int hashCode = (Name != null ? Name.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ Observers;
                hashCode = (hashCode * 397) ^ (int)NavigationOrder;
                hashCode = (hashCode * 397) ^ (CurrentPlotPosition != null ? CurrentPlotPosition.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (CurrentPrimaryObserverPosition != null ? CurrentPrimaryObserverPosition.GetHashCode() : 0);
                return hashCode;
            }
        }

        public static bool operator ==(NavigationData left, NavigationData right)
        {
            // The two-argument object.Equals returns true when both sides are null and false when
            // only one is. Otherwise it defers to the override above.
            return Equals(left, right);
        }

        public static bool operator !=(NavigationData left, NavigationData right)
        {
            return !Equals(left, right);
        }

        #region Serialization
        /// <summary>
        /// This forwards to the virtual SerializeToString, so a derived override also changes what
        /// Serialize returns.
        /// </summary>
        public string Serialize() => SerializeToString();

        public virtual string SerializeToString()
        {
            return HelperMethods.SerializeToString(this, true);
        }

        public static T Deserialize<T>(string serializedNavigationData)
        {
            return HelperMethods.Deserialize<T>(serializedNavigationData, true);
        }
        #endregion
    }
}
