/*
 * All common enums used across the H2 devices should be put in this file.
 */

namespace ELBELIA.Devices.Plugin.H2.ChamberCalibration
{
    /// <summary>
    /// Calibration kinds that can be recorded in the calibration log.
    /// </summary>
    public enum ChamberCalibrationType
    {
        MoistureCurve,   // The moisture curve and the depop
        MoistureAdjust,  // The moisture curve - offset
        TestWeight,      // The testweight
        Full,             // A full calibration, moisture curve, depop and testweight adjust
        M2Adjust,
        ScioAdjust,       

        // If we find we need chamberCalibration to write to the log a "prompt" then really it
        // is an error and should be filtered out and not written. This will allow apps like the
        // EUGC to determine if a q-value can be sent to the device promptlessly.
        Prompt
    }

    /// <summary>
    /// Moisture model kinds.
    /// </summary>
    public enum MoistureModelType
    {
        EM2,
        M2,
        SCiO
    }
}
