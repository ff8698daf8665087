/*
 * Pairs each calibration kind with a Python script file name, that name without the .py extension,
 * and a string from the project resources. Callers only read these static fields; each is set once
 * when the class is first used and cannot be reassigned.
 */
namespace ELBELIA.Devices.HM800
{
    using System;
    using ELBELIA.Devices.Properties;


    public static class CalibrationConfigurations
    {
        /// <summary>
        /// Item1 is the script file, Item2 repeats it without the extension and Item3 comes from
        /// Resource; every field below keeps this order.
        /// </summary>
        public static readonly Tuple<string, string, string> BDSSMCalibration =
            Tuple.Create("BDSSMCalibrator.py", "BDSSMCalibrator", Resource.Cal_BDSSMCalibration);

        /// <summary>
        /// Shares its Item3 resource with GHMTestWeightCalibration, so the two differ only in the
        /// script they name.
        /// </summary>
        public static readonly Tuple<string, string, string> BDSTestWeightCalibration =
            Tuple.Create("BDSTestWeightCalibrator.py", "BDSTestWeightCalibrator", Resource.Cal_TestWeightCalibration);

        public static readonly Tuple<string, string, string> H2TestWeightCalibration =
            Tuple.Create("H2TestWeightCalibrator.py", "H2TestWeightCalibrator",
                Resource.Cal_DspTestWeightVolumeCalibration);

        public static readonly Tuple<string, string, string> BDSWeightCalibration =
            Tuple.Create("BDSWeightCalibrator.py", "BDSWeightCalibrator", Resource.Cal_BDSWeightCalibration);

        public static readonly Tuple<string, string, string> H2TestWeightLoadCellCalibration =
            Tuple.Create("H2TestWeightLoadCellCalibrator.py", "H2TestWeightLoadCellCalibrator", Resource.Cal_DspTestWeightLoadCellCalibration);

        /// <summary>
        /// ClassicWeightCalibration, HiCapWeightCalibration and H2WeightCalibration all use
        /// Cal_BucketWeightCalibration but name different scripts.
        /// </summary>
        public static readonly Tuple<string, string, string> ClassicWeightCalibration =
            Tuple.Create("WeighPanCalibrator.py", "WeighPanCalibrator", Resource.Cal_BucketWeightCalibration);

        public static readonly Tuple<string, string, string> GHMTestWeightCalibration =
            Tuple.Create("AnalogVolumeTestWeightCalibrator.py", "AnalogVolumeTestWeightCalibrator", Resource.Cal_TestWeightCalibration);

        public static readonly Tuple<string, string, string> AnalogSMCalibration =
            Tuple.Create("SMCalibrator.py", "SMCalibrator", Resource.Cal_BucketSMCalibration);

        public static readonly Tuple<string, string, string> HiCapWeightCalibration =
            Tuple.Create("WeightCalibrator.py", "WeightCalibrator", Resource.Cal_BucketWeightCalibration);

        public static readonly Tuple<string, string, string> H2WeightCalibration =
            Tuple.Create("H2WeightCalibrator.py", "H2WeightCalibrator", Resource.Cal_BucketWeightCalibration);

        /// <summary>
        /// Names the same script as BDSSMCalibration; only the Item3 resource differs.
        /// </summary>
        public static readonly Tuple<string, string, string> SubSamplerSMCalibration =
            Tuple.Create("BDSSMCalibrator.py", "BDSSMCalibrator", Resource.Cal_SubSampleSMCalibration);
    }
}
