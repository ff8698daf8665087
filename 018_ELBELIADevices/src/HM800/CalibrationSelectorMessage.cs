using Mvvm.Overlay.Lightboxes;
using System.Threading;

namespace ELBELIA.Devices.HM800
{
	/// <summary>
	/// Created by the Calibration Workflow plugin when the chamber calibrator needs to know what calibration curve to use as base.
	/// </summary>
	public class CalibrationSelectorMessage : LightboxMessage<CalibrationSelectorToolbox>
	{
		/// <summary>
		/// Initializes a new instance of the CalibrationSelectorMessage class.
		/// </summary>
		/// <param name="configurable">An instance of the grain gage, used to provide calibrations to select.</param>
		/// <param name="reason">The reason the lightbox was opened, used as the title.</param>
		public CalibrationSelectorMessage(IMoistureCurveConfigurable configurable, string reason)
		{
			Reason = reason;
			MoistureCurveConfigurable = configurable;
			ViewModelType = typeof(CalibrationSelectorViewModel);
		}

		/// <summary>
		/// Gets the reason the lightbox was opened.
		/// </summary>
		public string Reason { get; }

		/// <summary>
		/// Gets or sets the moisture curve selected by the user.
		/// </summary>
		public MoistureCurve SelectedCalibration { get; set; }

		/// <summary>
		/// Gets the grain gage instance.
		/// </summary>
		public IMoistureCurveConfigurable MoistureCurveConfigurable { get; }


		/// <summary>
		/// Shorthand method for selecting a curve.
		/// </summary>
		/// <param name="configurable">An instance of the grain gage, used to provide calibrations to select.</param>
		/// <param name="selectionReason">The reason the lightbox was opened, used as title.</param>
		/// <returns>The moisture curve the user selected.</returns>
		public static MoistureCurve SelectCalibration(IMoistureCurveConfigurable configurable, string selectionReason)
		{
			// This blocks the calling thread until the lightbox hides, so calling it from the
			// thread that must show the lightbox would deadlock.
			var done = new ManualResetEvent(false);
			var message = new CalibrationSelectorMessage(configurable, selectionReason);
			message.Hidden += (sender, args) => done.Set();
			message.Send(null);
			done.WaitOne();
			// This is whatever the view model set before hiding, and is null if nothing was
			// chosen.
			return message.SelectedCalibration;
		}
	}
}
