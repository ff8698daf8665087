using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using JS.Common.Extensions;

namespace ELBELIA.Alta.Navigation
{
    /// <summary>
    /// Contains the executed navigation data to allow storage of the executed navigator data in the Alta map.  Use this class to apply the prelim navigation algorithm that was used to collect data.
    /// </summary>
    [Serializable]
    public class ExecutedNavigationData : ISerializable
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ExecutedNavigationData"/> class.
        /// </summary>
        public ExecutedNavigationData()
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExecutedNavigationData"/> class.
        /// </summary>
        public ExecutedNavigationData(SerializationInfo info, StreamingContext context)
        {
            // Keys come from the property names, so renaming a property changes the stored key and
            // stops previously serialized data from loading.
            this.NavigationServiceName = info.GetString(ExpressionExtensions.GetPropertyName(() => this.NavigationServiceName));
            // NavigationOrder is read back through GetValue with the enum type to match how
            // GetObjectData wrote it with its runtime type.
            this.NavigationOrder = (NavigationOrder)info.GetValue(ExpressionExtensions.GetPropertyName(() => this.NavigationOrder), typeof(NavigationOrder));
            this.ExecutionTime = info.GetDateTime(ExpressionExtensions.GetPropertyName(() => this.ExecutionTime));
            this.SerializedNavigationData = info.GetString(ExpressionExtensions.GetPropertyName(() => this.SerializedNavigationData));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExecutedNavigationData"/> class.
        /// </summary>
        /// <param name="serviceName"></param>
        /// <param name="order"></param>
        /// <param name="executionTime"></param>
        /// <param name="navigationData"></param>
        public ExecutedNavigationData(string serviceName, NavigationOrder order, DateTime executionTime, string navigationData)
        {
            this.NavigationServiceName = serviceName;
            this.NavigationOrder = order;
            this.ExecutionTime = executionTime;
            this.SerializedNavigationData = navigationData;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the the name of the <see cref="INavigationService"/> that executed to collect the data
        /// </summary>
        /// <value>The name of the navigation service.</value>
        public string NavigationServiceName { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="NavigationOrder"/> that was applied when collecting data.
        /// </summary>
        /// <value>The navigation order.</value>
        public NavigationOrder NavigationOrder { get; set; }

        /// <summary>
        /// Gets or sets the date and time when the navigation started executing
        /// </summary>
        /// <value>The execution time.</value>
        public DateTime ExecutionTime { get; set; }

        /// <summary>
        /// Gets or sets the serialized navigation data.
        /// </summary>
        /// <value>The navigation data.</value>
        public string SerializedNavigationData { get; set; }
 
        #endregion

        #region Methods

        /// <summary>
        /// Deserializes the navigation data.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public T DeserializeNavigationData<T>() where T : NavigationData
        {
            // Both null and empty stored data yield default(T), which is null for these reference
            // types rather than an exception.
            if (string.IsNullOrEmpty(this.SerializedNavigationData))
            {
                return default(T);
            }

            return HelperMethods.Deserialize<T>(this.SerializedNavigationData, true);
        }

        #region ISerializable Members

        /// <summary>
        /// Populates the change info.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The <see cref="System.Runtime.Serialization.StreamingContext" /> for this serialization.</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // These four keys must stay identical to the ones read in the serialization
            // constructor, or round-tripping loses fields.
            info.AddValue(ExpressionExtensions.GetPropertyName(() => this.NavigationServiceName), this.NavigationServiceName);
            info.AddValue(ExpressionExtensions.GetPropertyName(() => this.NavigationOrder), this.NavigationOrder, this.NavigationOrder.GetType());
            info.AddValue(ExpressionExtensions.GetPropertyName(() => this.ExecutionTime), this.ExecutionTime);
            info.AddValue(ExpressionExtensions.GetPropertyName(() => this.SerializedNavigationData), this.SerializedNavigationData);
        }

        #endregion

        /// <summary>
        /// Determines whether the specified <see cref="ExecutedNavigationData" />, is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="ExecutedNavigationData" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="ExecutedNavigationData" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        protected bool Equals(ExecutedNavigationData other)
        {
            // ExecutionTime and SerializedNavigationData are left out, so two runs of the same
            // service and order compare equal.
            return string.Equals(this.NavigationServiceName, other.NavigationServiceName) && this.NavigationOrder == other.NavigationOrder;
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Requires the exact runtime type, so a derived instance never equals a base instance
            // even with matching fields.
            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            return Equals((ExecutedNavigationData)obj);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode()
        {
            unchecked
            {
                // Hashes only the same two fields that Equals compares, keeping equal instances at
                // equal hash codes; unchecked lets the multiply by 397 wrap instead of throwing on
                // overflow.
                return ((this.NavigationServiceName != null ? this.NavigationServiceName.GetHashCode() : 0) * 397) ^ (int)this.NavigationOrder;
            }
        }

        /// <summary>
        /// Implements the operator ==.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator ==(ExecutedNavigationData left, ExecutedNavigationData right)
        {
            // Calls the static object.Equals, which handles null on either side before reaching
            // the override.
            return Equals(left, right);
        }

        /// <summary>
        /// Implements the operator !=.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator !=(ExecutedNavigationData left, ExecutedNavigationData right)
        {
            return !Equals(left, right);
        }

        #endregion

    }
}
