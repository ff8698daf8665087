/*
 * Holds one named reference value entered by the user, with its units and allowed range, and flags
 * it invalid when it falls outside that range. Setting Value stores it and then validates it, so
 * IsInvalid follows the latest entry.
 */
using GalaSoft.MvvmLight;

namespace ELBELIA.Devices.Plugin.H2.ViewModels
{
    public class ReferenceValueEntryViewModel : ViewModelBase
    {
        private string _displayName;
        private bool _isInvalid;
        private readonly double _min;
        private readonly double _max;
        private double? _value;
        private string _displayUnits;

        public ReferenceValueEntryViewModel(string displayName, string displayUnits, double min, double max)
        {
            _displayName = displayName;
            _displayUnits = displayUnits;
            _min = min;
            _max = max;
        }

        public string DisplayName
        {
            get { return _displayName; }
            set { Set(ref _displayName, value); }
        }

        public string DisplayUnits
        {
            get { return _displayUnits; }
            set { Set(ref _displayUnits, value); }
        }

        public bool IsInvalid
        {
            get { return _isInvalid; }
            set { Set(ref _isInvalid, value); }
        }

        public double? Value
        {
            get { return _value; }
            set
            {
                Set(ref _value, value); 
                Validate();
            }
        }

        private void Validate()
        {
            // Lifted comparisons are false for null, so an empty entry counts as valid; the bounds
            // are inclusive, so with range 0 to 100, 100 is valid and 100.1 is invalid.
            IsInvalid = Value < _min || Value > _max;
        }
    }
}
