/*
 * Wraps one MoistureCurve for display in the calibration list. It exposes the curve's name, a
 * formatted summary of its point count and effective cup volume, and an IsActive flag that raises
 * change notification.
 */
using GalaSoft.MvvmLight;
using ELBELIA.Alta.Properties;
using ELBELIA.Devices;
using ELBELIA.Devices.DeviceProperties;
using JS.Common.Units;

namespace ELBELIA.Devices.HM800
{
    public class CalibrationViewModel : ViewModelBase
    {
        private bool _isActive;

        public CalibrationViewModel(MoistureCurve curve)
        {
            Curve = curve;
        }

        public MoistureCurve Curve { get; }

        public string Name => Curve.Name;

        public string Description
        {
            get
            {
                // The summary is rebuilt on every read. The volume is formatted with "0.##" in the
                // current display units, giving at most two decimals with trailing zeros dropped,
                // followed by the short unit label.
                var unit = new DevicePropertyUnits(Unit.CubicCentimeters, Unit.CubicCentimeters, Unit.CubicInches);
                var volume = Curve.EffectiveCupVolume;
                string displayVolume = DevicePropertyFormatter.GetConvertedValueAsStringInDisplayUnits("0.##", unit, volume);
                string displayUnits = DevicePropertyFormatter.ConvertToDisplayUnitsShort(unit);
                return string.Format(Resource.CalibrationViewModel_Description_Curve_Points___0__Sample_Volume___1___2_, Curve.MoisturePoints.Count, displayVolume, displayUnits);
            }
        }

        public bool IsActive
        {
            get { return _isActive; }
            set { Set(ref _isActive, value); }
        }
    }
}
