using ELBELIA.Alta;
using ELBELIA.Devices.VCG.Calibration;
using JS.Common.Logging;

namespace ELBELIA.Devices.Plugin.H2.ChamberCalibration
{
	/// <summary>
	/// Represents the state of the chamber calibration process.
	/// </summary>
	public abstract class ChamberCalibrationState : H2CalibrationState
	{
		/// <summary>
		/// Default constructor
		/// </summary>
		/// <param name="serviceProvider">The application services provider</param>
		protected ChamberCalibrationState(IApplicationServiceProvider serviceProvider)
		{
			ServiceProvider = serviceProvider;
			// Every chamber calibration state shares the "H2ChamberCalibration" logger name, so
			// their entries group together.
			Logger = serviceProvider.GetLogger("H2ChamberCalibration");
		}

		/// <summary>
		/// The services provided by the application
		/// </summary>
		public IApplicationServiceProvider ServiceProvider { get; }

		/// <summary>
		/// Convenience logger
		/// </summary>
		public ILogger Logger { get; }
	}
}
