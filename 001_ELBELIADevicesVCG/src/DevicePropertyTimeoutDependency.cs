using System;
using ELBELIA.Devices.DeviceProperties;
using JS.Common;

namespace ELBELIA.Devices.VCG
{
    
    /// <summary>
    /// Predicated TimeoutDependency based on Device Property.
    /// </summary>
    public class DevicePropertyTimeoutDependency : TimeoutDependency
    {
        private readonly Predicate<DeviceProperty> _expression;
        private readonly DeviceProperty _property;

        /// <summary>
        /// Initializes a new instance of the <see cref="DevicePropertyTimeoutDependency"/> class.
        /// </summary>
        /// <param name="property">The property.</param>
        /// <param name="expression">The expression.</param>
        /// <exception cref="System.NullReferenceException"></exception>
        public DevicePropertyTimeoutDependency(DeviceProperty property, Predicate<DeviceProperty> expression)
        {
            // Both arguments are checked before the handler is attached, so a null argument throws
            // before any subscription is made.
            expression.ThrowIfNull(new NullReferenceException(nameof(expression)));
            property.ThrowIfNull(new NullReferenceException(nameof(property)));
            

            this._expression = expression;
            this._property = property;

            // The handler stays attached for the life of the property, so this dependency stays
            // reachable from the property.
            this._property.ValueReceived += OnPropertyValueChanged;
        }

        /// <summary>
        /// Called when [property value changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="DevicePropertyValueReceivedEventArgs"/> instance containing the event data.</param>
        private void OnPropertyValueChanged(object sender, DevicePropertyValueReceivedEventArgs e)
        {
            // Every received value, not only a changed one, sets the halted state again from the
            // predicate.
            this.IsHalted = this._expression(this._property);
        }
    }


    /// <summary>
    /// Wraps generic expression to DevicePropertyTimeout dependency expression.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class DevicePropertyTimeoutDependency<T> : DevicePropertyTimeoutDependency
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DevicePropertyTimeoutDependency{T}" /> class.
        /// </summary>
        /// <param name="property">The property.</param>
        /// <param name="expression">The expression.</param>
        public DevicePropertyTimeoutDependency(DeviceProperty<T> property, Predicate<DeviceProperty<T>> expression)
            : base(property,
                prop => expression(property))
        {
        }
    }
}
