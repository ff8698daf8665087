/*
 * Defines six calibration kinds, implicitly numbered zero through five in declaration order.
 */
namespace ELBELIA.Devices.Plugin.H2
{
    public enum ChamberCalibrationType
    {
        /// <summary>
        /// Reordering or inserting members changes every following underlying number.
        /// </summary>
        MoistureCurve,
        MoistureAdjust,
        TestWeight,
        Full,
        M2Adjust,
        Prompt,
    }
}
