namespace ELBELIA.Devices.HM800
{
    /// <summary>The twelve tilt sensor coefficients of a DSP module (A to D for each axis).</summary>
    public class ModuleCalibrationCoefficients
    {
        public double AX { get; set; }

        public double BX { get; set; }

        public double CX { get; set; }

        public double DX { get; set; }

        public double AY { get; set; }

        public double BY { get; set; }

        public double CY { get; set; }

        public double DY { get; set; }

        public double AZ { get; set; }

        public double BZ { get; set; }

        public double CZ { get; set; }

        public double DZ { get; set; }
    }
}
