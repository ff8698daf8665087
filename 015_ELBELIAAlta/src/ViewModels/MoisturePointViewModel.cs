using GalaSoft.MvvmLight;
using ELBELIA.Devices;

namespace ELBELIA.Alta.ViewModels
{
    /// <summary>
    /// View Model for MoisturePoint
    /// </summary>
    public class MoisturePointViewModel : ViewModelBase
    {
        double _moisture;
        double _voltage;

        /// <summary>
        /// Initializes a new instance of the <see cref="MoisturePointViewModel"/> class.
        /// </summary>
        /// <param name="point">The point.</param>
        public MoisturePointViewModel(ELBELIA.Devices.MoisturePoint point)
        {
            // Both constructors go through the property setters, so a change notification is
            // raised even during construction; nothing can be bound yet, so it has no effect.
            this.Moisture = point.Moisture;
            this.Voltage = point.Voltage;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MoisturePointViewModel"/> class.
        /// </summary>
        /// <param name="moisture">The moisture.</param>
        /// <param name="volts">The volts.</param>
        public MoisturePointViewModel(double moisture, double volts)
        {
            this.Moisture = moisture;
            this.Voltage = volts;
        }

        /// <summary>
        /// The Moisture Point Voltage
        /// </summary>
        public double Voltage
        {
            get
            {
                return this._voltage;
            }
            set
            {
                // Set compares old and new value and raises PropertyChanged only when they differ;
                // the false skips the MVVM Light broadcast message.
                this.Set<double>(ref _voltage, value, false, "Voltage");
            }
        }

        /// <summary>
        /// The Moisture Point moisture
        /// </summary>
        public double Moisture
        {
            get
            {
                return this._moisture;
            }
            set
            {
                this.Set<double>(ref _moisture, value, false, "Moisture");
            }
        }

        /// <summary>
        /// Gets the moisture point. (Convenience Method, so there doesn't need to be converters from
        /// MoisturePointViewModel to MoisturePoint.
        /// </summary>
        /// <value>
        /// The moisture point.
        /// </value>
        public MoisturePoint MoisturePoint
        {
            get
            {
                // A new MoisturePoint is built on every read, so edits made to the returned object
                // never reach this view model.
                return new MoisturePoint(this.Moisture, this.Voltage);
            }
        }
    }
}
