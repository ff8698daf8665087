/*
 * Wraps one device property for display. It subscribes to the property's value-received and
 * query-error events, turns each received value into a string in display units, and exposes that
 * string with a short units label and a description for binding. The constructor fills the value
 * only when the property already holds one, and always tries the units. A query error replaces the
 * value with a localized error text and clears the units. Cleanup must be called to unsubscribe
 * both handlers, because the property's events hold references to this view model until then.
 */
using System;
using System.Linq.Expressions;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using ELBELIA.Devices;
using ELBELIA.Devices.DeviceProperties;

using JS.Common.Logging;

using Mvvm.Overlay;
using Mvvm.Overlay.Notification;


namespace ELBELIA.Alta.ViewModels
{
    /// <summary>
    /// ViewModel for a DeviceProperty.
    /// </summary>
    public partial class DevicePropertyViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        /// <summary>
        /// The wrapped property. Its events drive PropertyValue and PropertyUnits, and its Name
        /// keys the description lookup.
        /// </summary>
        private IDeviceProperty _property;
        private string _propertyUnits;
        private string _propertyValue;
        /// <summary>
        /// Stays null when the single-argument constructor is used, so PropertyDescription can then
        /// only return the property's own text or null.
        /// </summary>
        private readonly IDescriptionProvider _descriptions;
        /// <summary>
        /// Held only by the query-error handler, around its two assignments.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="DevicePropertyViewModel" /> class.
        /// </summary>
        /// <param name="property">The property.</param>
        public DevicePropertyViewModel(IDeviceProperty property)
        {
            _property = property;

            // Subscribed before the current value is read, so any value that arrives from this
            // point on refreshes the display.
            property.ValueReceived += PropertyValueReceived;

            property.QueryError += WhenPropertyQueryErrorOccurs;

            // With no value yet, PropertyValue stays null until the first ValueReceived event.
            if (property.Value != null)
            {
                GetPropertyValue();

            }

            GetPropertyUnits();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DevicePropertyViewModel" /> class.
        /// </summary>
        /// <param name="property">The property.</param>
        /// <param name="descriptions">The descriptions.</param>
        public DevicePropertyViewModel(IDeviceProperty property, IDescriptionProvider descriptions)
            : this(property)
        {
            // Runs after this(property) has already subscribed to the events and filled the value
            // and units.
            _descriptions = descriptions;
        }

        public string PropertyDisplayName
        {
            get
            {
                return _property.DisplayName;
            }
        }

        public string PropertyDescription
        {
            get
            {
                // Lookup order is the property's own non-blank description, then the provider by
                // property name and current application language, and otherwise null.
                if (!String.IsNullOrWhiteSpace(_property.Description))
                {
                    return _property.Description;
                }
                if (_descriptions == null)
                {
                    return null;
                }
                return _descriptions.GetDescription(_property.Name, AltaInstanceManager.CurrentApplicationTwoLetterIsoLanguageName);
            }
        }

        public bool HasDescription
        {
            get
            {
                // Recomputes PropertyDescription on every read, so this can go through the
                // provider lookup each time.
                return !string.IsNullOrEmpty(PropertyDescription);
            }
        }

        /// <summary>
        /// Gets or sets the property units.
        /// </summary>
        /// <value>The property units.</value>
        public string PropertyUnits
        {
            get
            {
                return this._propertyUnits;
            }
            set
            {
                this._propertyUnits = value;
                this.RaisePropertyChanged(() => this.PropertyUnits);
            }
        }

        /// <summary>
        /// Gets or sets the property value.
        /// </summary>
        /// <value>The property value.</value>
        public string PropertyValue
        {
            get
            {
                return this._propertyValue;
            }
            set
            {
                this._propertyValue = value;
                this.RaisePropertyChanged(() => this.PropertyValue);
            }
        }

        /// <summary>
        /// Cleanups this instance.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();

            // Both handlers are removed so the property no longer calls into this instance.
            this._property.ValueReceived -= PropertyValueReceived;

            this._property.QueryError -= WhenPropertyQueryErrorOccurs;
        }

        /// <summary>
        /// Gets the property units.
        /// </summary>
        void GetPropertyUnits()
        {
            // Without units on the property, PropertyUnits keeps its previous value, which is null
            // right after construction.
            if (_property.DevicePropertyUnits != null)
            {
                PropertyUnits = DevicePropertyFormatter
                    .ConvertToDisplayUnitsShort(_property.DevicePropertyUnits);
            }
        }


        /// <summary>
        /// Gets the actual value of the property, and formats it accordingly.
        /// </summary>
        void GetPropertyValue()
        {
            // The constructor and every ValueReceived event call this. It re-reads the property's
            // current Value and converts it with the property's own formatter and units.
            PropertyValue = DevicePropertyFormatter.GetConvertedValueAsStringInDisplayUnits(_property.Formatter, _property.DevicePropertyUnits, _property.Value);
        }


        void PropertyValueReceived(object sender, DevicePropertyValueReceivedEventArgs e)
        {
            // The event arguments are ignored and the value is read back from the property itself.
            GetPropertyValue();
        }

        void WhenPropertyQueryErrorOccurs(object sender, ExceptionEventArgs e)
        {
            lock (_lock)
            {
                PropertyUnits = string.Empty;
                // The error text overwrites whatever value was shown last. The next received value
                // replaces it but does not restore the units.
                PropertyValue = Properties.Resource.DiagnosticPropertyViewModel_WhenPropertyQueryErrorOccurs_Error;
            }
        }
    }
}
