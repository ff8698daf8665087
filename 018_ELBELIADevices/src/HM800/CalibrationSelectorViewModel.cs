/*
 * Builds a pick list of moisture calibration curves inside a lightbox and hands the chosen curve
 * back through the lightbox message. On load, it reads the curve names from the message's
 * configurable source and wraps each curve in a CalibrationViewModel. It preselects and flags the
 * curve whose name matches the active one. The OK command can run only while an item is selected.
 * Running it writes the selected curve onto the current message and closes the lightbox with an Ok
 * result.
 */
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight.Command;
using ELBELIA.Alta.Properties;
using ELBELIA.Devices;
using Mvvm.Overlay;
using Mvvm.Overlay.Lightboxes;
using System.Windows.Input;

namespace ELBELIA.Devices.HM800
{
    public class CalibrationSelectorViewModel : LightboxViewModel<CalibrationSelectorMessage>
    {
        private CalibrationViewModel _selectedItem;
        private ICommand _okCommand;
        private IList<string> _calibrationNames;
        private string _reason;
        private IList<CalibrationViewModel> _calibrations;

        protected override void OnLightboxLoad(CalibrationSelectorMessage msg)
        {
            // ToList takes the names once, so the loop below and any binding on CalibrationNames
            // work from the same list.
            CalibrationNames = msg.MoistureCurveConfigurable.GetAvailableMoistureCurveNames().ToList();
            Reason = msg.Reason;

            var calibrations = new List<CalibrationViewModel>();
            foreach (var curveName in CalibrationNames)
            {
                var curve = msg.MoistureCurveConfigurable.GetCurve(curveName);
                var calibration = new CalibrationViewModel(curve);
                calibrations.Add(calibration);
                // The active curve is matched by Name, not by reference. With no active curve,
                // nothing is preselected and SelectedItem keeps whatever value it already had. If
                // several curves share the active name, each is flagged active and the last one
                // becomes SelectedItem.
                if (msg.MoistureCurveConfigurable.ActiveCurve != null && 
                    msg.MoistureCurveConfigurable.ActiveCurve.Name == curve.Name)
                {
                    SelectedItem = calibration;
                    calibration.IsActive = true;
                }
            }
            // The list is assigned only after it is filled, because a plain List raises no
            // collection change events, so items added later would not reach a bound view.
            Calibrations = calibrations;
        }

        public string Reason
        {
            get { return _reason; }
            set { Set(ref _reason, value); }
        }

        public IList<string> CalibrationNames
        {
            get { return _calibrationNames; }
            set { Set(ref _calibrationNames, value); }
        }

        public IList<CalibrationViewModel> Calibrations
        {
            get { return _calibrations; }
            set { Set(ref _calibrations, value); }
        }

        public CalibrationViewModel SelectedItem
        {
            get { return _selectedItem; }
            set { Set(ref _selectedItem, value); }
        }

        public string HeaderText => Resource.CalibrationSelectorViewModel_HeaderText_Select_Calibration;
        //Commands
        public ICommand OkCommand
        {
            // The command is created on first read and then cached. Its can-execute check keeps OK
            // disabled while SelectedItem is null.
            get { return _okCommand ?? (_okCommand = new RelayCommand(SelectOk, () => SelectedItem != null)); }
        }

        private void SelectOk()
        {
            // The can-execute check normally guarantees a selection here. If the command runs
            // without one anyway, SelectedCalibration is set to null.
            CurrentLightboxMessage.SelectedCalibration = SelectedItem?.Curve;

            HideLightbox(OverlayMessageResult.Ok);
        }
    }
}
