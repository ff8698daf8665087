/*
 * Names the columns of the moisture curve sample table as bit flags, so one value can hold any set
 * of columns.
 */
using System;

namespace ELBELIA.Alta.ViewModels
{
    /// <summary>
    /// The columns of the moisture curve sample table.
    /// </summary>
    [Flags]
    public enum MoistureCurveSampleColumns
    {
        /// <summary>
        /// Values start at 1 and there is no zero member, so a set with no columns is the default
        /// value 0.
        /// </summary>
        Sample = 1,
        Moisture = 1 << 1,
        EMMoisture = 1 << 2,
        MoistureRef = 1 << 3,
        Voltage = 1 << 4,
        Weight = 1 << 5,
        TestWeight = 1 << 6,
        TestWeightRef = 1 << 7,
        ChamberWeight = 1 << 8,
        CompensatedChamberVolume = 1 << 9,
        Temperature = 1 << 10,
        Offset = 1 << 11
    }
}
