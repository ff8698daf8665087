using System;

namespace ELBELIA.Devices.HM800
{
    /// <summary>
    /// Resource names for images so that they can be resused across different views and plugins.
    /// </summary>
    public static class ImageNames
    {
        /// <summary>
        /// Classic DSP.
        /// </summary>
        public const String Classic = "Classic";

        /// <summary>
        /// Generic Device.
        /// </summary>
        public const String Generic = "Generic";

        /// <summary>
        /// Generic SubSampler.
        /// </summary>
        public const String GenericSubSampler = "GenericSubSampler";

        /// <summary>
        /// Single BDS HCGG TW.
        /// </summary>
        public const String SingleBdsHcgg = "SingleBdsHcgg";

        /// <summary>
        /// Single HCGG TW.
        /// </summary>
        public const String SingleHcgg = "SingleHcgg";

        /// <summary>
        /// Twin BDS HCGG TW.
        /// </summary>
        public const String TwinBdsHcgg = "TwinBdsHcgg";

        /// <summary>
        /// Twin HCGG TW.
        /// </summary>
        public const String TwinHcgg = "TwinHcgg";

        /// <summary>
        /// Single H2 device.
        /// </summary>
        public const String SingleH2 = "SingleH2";

        /// <summary>
        /// Tripple H2 device.
        /// </summary>
        public const String TripleH2 = "TripleH2";

        /// <summary>
        /// Twin H2 device.
        /// </summary>
        public const String TwinH2 = "TwinH2";

        /// <summary>
        /// Mini H2 device.
        /// </summary>
        public const String MiniH2 = "H2Classic";
    }
}
