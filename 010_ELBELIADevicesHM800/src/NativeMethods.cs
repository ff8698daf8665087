using System;
using System.Runtime.InteropServices;

namespace ELBELIA.Devices.HM800
{
    #region Native Methods

    /// <summary>
    /// Native calibration retrieve HM800 module.
    /// </summary>
    /// <remarks>
    /// Import is done with DllImport of (entry method) APIs in ELBELIA.800.DeviceHandler.dll
    /// </remarks>
    internal class NativeMethods
    {
        #region Constructor

        /// <summary>
        /// The private constructor keeps this class from being created; it only holds static
        /// P/Invoke declarations. The int results are returned as they are, with no checking here.
        /// The coefficient structs are passed by reference, so their managed layout must match what
        /// the native entry points expect.
        /// </summary>
        private NativeMethods()
        {
        }

        #endregion

        #region Calibration

        /// <summary>
        /// Native Reset Chassis Calibration method
        /// </summary>
        /// <param name="ggType">Type of device</param>
        /// <returns></returns>
        [DllImport("ELBELIA.800.DeviceHandler.dll", EntryPoint = "ResetChassisCalibration")]
        internal static extern int ResetChassisCalibration(byte ggType);

        /// <summary>
        /// Native Reset Module Calibration method
        /// </summary>
        /// <param name="ggType">Type of device</param>
        /// <returns></returns>
        [DllImport("ELBELIA.800.DeviceHandler.dll", EntryPoint = "ResetModuleCalibration")]
        internal static extern int ResetModuleCalibration(byte ggType);

        /// <summary>
        /// Native Retrieve Chassis Calibration method
        /// </summary>
        /// <returns></returns>
        [DllImport("ELBELIA.800.DeviceHandler.dll", EntryPoint = "RetrieveChassisCalibration")]
        internal static extern int RetrieveChassisCalibration();

        /// <summary>
        /// Native Retrieve Module Calibration method
        /// </summary>
        /// <returns></returns>
        [DllImport("ELBELIA.800.DeviceHandler.dll", EntryPoint = "RetrieveModuleCalibration")]
        internal static extern int RetrieveModuleCalibration();

        /// <summary>
        /// Native Store Chassis Calibration method
        /// </summary>
        /// <returns></returns>
        [DllImport("ELBELIA.800.DeviceHandler.dll", EntryPoint = "StoreChassisCalibration")]
        internal static extern int StoreChassisCalibration(ref CHASSIS_CALIBRATION_COEFFICIENTS pCoefficients);

        /// <summary>
        /// Native Store Module Calibration method
        /// </summary>
        /// <returns></returns>
        [DllImport("ELBELIA.800.DeviceHandler.dll", EntryPoint = "StoreModuleCalibration")]
        internal static extern int StoreModuleCalibration(ref MODULE_CALIBRATION_COEFFICIENTS pCoefficients);

        #endregion
    }

    #endregion
}
