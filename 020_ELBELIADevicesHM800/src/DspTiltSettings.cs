/*
 * Holds twenty double coefficients and moves them between an XML file and a DspTiltSettingsModule.
 * The twelve module values form an A–D by X–Z grid, and the test and plot weights are two sets of
 * four values, A–D. GetSettingsFromModule reads the module's properties into a new instance, and
 * LoadAllSettings writes each value back through SetSetting. Serialize and Deserialize store the
 * instance as XML under a fixed root namespace. Three status properties grade calibration from the
 * A and D values, using static tolerances that ChassisSettingsEqual also uses, while Equals,
 * GetHashCode and the operators compare all twenty values exactly.
 */
namespace ELBELIA.Devices.HM800
{
    using System;
    using System.IO;
    using System.Xml.Serialization;
    using ELBELIA.Devices.HM800.Modules;

    /// <summary>
    /// The root namespace here must match the URI registered in Serialize, and Deserialize only
    /// accepts documents whose root element has this name and namespace.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "DspTiltSettings", 
             Namespace = "urn:example:alta:dsptiltsettings", IsNullable = false)]
    public class DspTiltSettings
    {
        /// <summary>
        /// Gets the serializable module AX
        /// </summary>
        public double ModuleAx { get; set; }

        /// <summary>
        /// Gets the serializable module AY
        /// </summary>
        public double ModuleAy { get; set; }

        /// <summary>
        /// Gets the serializable module AZ
        /// </summary>
        public double ModuleAz { get; set; }

        /// <summary>
        /// Gets the serializable module BX
        /// </summary>
        public double ModuleBx { get; set; }

        /// <summary>
        /// Gets the serializable module BY
        /// </summary>
        public double ModuleBy { get; set; }

        /// <summary>
        /// Gets the serializable module BZ
        /// </summary>
        public double ModuleBz { get; set; }

        /// <summary>
        /// Gets the serializable module CX
        /// </summary>
        public double ModuleCx { get; set; }

        /// <summary>
        /// Gets the serializable module CY
        /// </summary>
        public double ModuleCy { get; set; }

        /// <summary>
        /// Gets the serializable module CZ
        /// </summary>
        public double ModuleCz { get; set; }

        /// <summary>
        /// Gets the serializable module DX
        /// </summary>
        public double ModuleDx { get; set; }

        /// <summary>
        /// Gets the serializable module DY
        /// </summary>
        public double ModuleDy { get; set; }

        /// <summary>
        /// Gets the serializable module DZ
        /// </summary>
        public double ModuleDz { get; set; }

        /// <summary>
        /// Gets the serializable test weightA
        /// </summary>
        public double TestWeightA { get; set; }

        /// <summary>
        /// Gets the serializable test weightB
        /// </summary>
        public double TestWeightB { get; set; }

        /// <summary>
        /// Gets the serializable test weightC
        /// </summary>
        public double TestWeightC { get; set; }

        /// <summary>
        /// Gets the serializable test weightD
        /// </summary>
        public double TestWeightD { get; set; }

        /// <summary>
        /// Gets the serializable plot weightA
        /// </summary>
        public double PlotWeightA { get; set; }

        /// <summary>
        /// Gets the serializable plot weightB
        /// </summary>
        public double PlotWeightB { get; set; }

        /// <summary>
        /// Gets the serializable plot weightC
        /// </summary>
        public double PlotWeightC { get; set; }

        /// <summary>
        /// Gets the serializable plot weightD
        /// </summary>
        public double PlotWeightD { get; set; }

        /// <summary>
        /// These are mutable statics, so changing either one changes every status check and every
        /// ChassisSettingsEqual result at once; D values get the looser tolerance.
        /// </summary>
        public static double CoefficientDEpsilon = 0.01;
        public static double CoefficientAbcEpsilon = 0.0001;

        /// <summary>
        /// Two-step rule on the test weights: a D value within 0.01 of zero is Suspect, otherwise
        /// Calibrated; then D &lt;= 0 with A within 0.0001 of 1 overrides to Uncalibrated.
        /// Examples: D=0, A=1 gives Uncalibrated; D=0.005, A=1 stays Suspect because D&gt;0; D=-2,
        /// A=1 passes the first test but becomes Uncalibrated; D=0.5 gives Calibrated.
        /// </summary>
        public CalibrationStatus TCalibrationStatus
        {
            get
            {
                var status = Math.Abs(TestWeightD) < CoefficientDEpsilon ? CalibrationStatus.Suspect : CalibrationStatus.Calibrated;

                // This check runs second, so it overrides both earlier outcomes, including a
                // negative D that was first graded Calibrated.
                if (TestWeightD <= 0 && Math.Abs(TestWeightA - 1) < CoefficientAbcEpsilon)
                {
                    status = CalibrationStatus.Uncalibrated;
                }

                return status;
            }
        }

        /// <summary>
        /// Same rule as TCalibrationStatus, applied to PlotWeightD and PlotWeightA.
        /// </summary>
        public CalibrationStatus PCalibrationStatus
        {
            get
            {
                var status = Math.Abs(PlotWeightD) < CoefficientDEpsilon ? CalibrationStatus.Suspect : CalibrationStatus.Calibrated;

                if (PlotWeightD <= 0 && Math.Abs(PlotWeightA - 1) < CoefficientAbcEpsilon)
                {
                    status = CalibrationStatus.Uncalibrated;
                }

                return status;
            }
        }

        /// <summary>
        /// Only ModuleDx and ModuleAx feed this rule, so the other ten module values never affect
        /// the status.
        /// </summary>
        public CalibrationStatus MCalibrationStatus
        {
            get
            {
                var status = Math.Abs(ModuleDx) < CoefficientDEpsilon ? CalibrationStatus.Suspect : CalibrationStatus.Calibrated;

                if (ModuleDx <= 0 && Math.Abs(ModuleAx - 1) < CoefficientAbcEpsilon)
                {
                    status = CalibrationStatus.Uncalibrated;
                }

                return status;
            }
        }

        /// <summary>
        /// Compares only the plot and test weights and ignores all module values; D weights use the
        /// 0.01 tolerance and A–C the 0.0001 one. Example: D values 1.000 and 1.009 count as equal,
        /// but B values 0.5000 and 0.5002 do not. Both arguments are dereferenced, so neither may
        /// be null.
        /// </summary>
        public static bool ChassisSettingsEqual(DspTiltSettings tilt1, DspTiltSettings tilt2)
        {
            return Math.Abs(tilt1.PlotWeightA - tilt2.PlotWeightA) < CoefficientAbcEpsilon &&
                   Math.Abs(tilt1.PlotWeightB - tilt2.PlotWeightB) < CoefficientAbcEpsilon &&
                   Math.Abs(tilt1.PlotWeightC - tilt2.PlotWeightC) < CoefficientAbcEpsilon &&
                   Math.Abs(tilt1.PlotWeightD - tilt2.PlotWeightD) < CoefficientDEpsilon &&
                   Math.Abs(tilt1.TestWeightA - tilt2.TestWeightA) < CoefficientAbcEpsilon &&
                   Math.Abs(tilt1.TestWeightB - tilt2.TestWeightB) < CoefficientAbcEpsilon &&
                   Math.Abs(tilt1.TestWeightC - tilt2.TestWeightC) < CoefficientAbcEpsilon &&
                   Math.Abs(tilt1.TestWeightD - tilt2.TestWeightD) < CoefficientDEpsilon;
        }

        /// <summary>
        /// Pushes every value to the module by key, in this order: module grid first, then plot
        /// weights, then test weights. The keys spell the axis in upper case ("ModuleAX"), unlike
        /// the property names.
        /// </summary>
        public void LoadAllSettings(DspTiltSettingsModule module)
        {
            module.SetSetting("ModuleAX", ModuleAx, true);
            module.SetSetting("ModuleAY", ModuleAy, true);
            module.SetSetting("ModuleAZ", ModuleAz, true);
            module.SetSetting("ModuleBX", ModuleBx, true);
            module.SetSetting("ModuleBY", ModuleBy, true);
            module.SetSetting("ModuleBZ", ModuleBz, true);
            module.SetSetting("ModuleCX", ModuleCx, true);
            module.SetSetting("ModuleCY", ModuleCy, true);
            module.SetSetting("ModuleCZ", ModuleCz, true);
            module.SetSetting("ModuleDX", ModuleDx, true);
            module.SetSetting("ModuleDY", ModuleDy, true);
            module.SetSetting("ModuleDZ", ModuleDz, true);

            module.SetSetting("PlotWeightA", PlotWeightA, true);
            module.SetSetting("PlotWeightB", PlotWeightB, true);
            module.SetSetting("PlotWeightC", PlotWeightC, true);
            module.SetSetting("PlotWeightD", PlotWeightD, true);
            module.SetSetting("TestWeightA", TestWeightA, true);
            module.SetSetting("TestWeightB", TestWeightB, true);
            module.SetSetting("TestWeightC", TestWeightC, true);
            module.SetSetting("TestWeightD", TestWeightD, true);
        }

        /// <summary>
        /// Exact comparison with no tolerance, covering the module values as well; double.Equals
        /// treats two NaN values as equal.
        /// </summary>
        protected bool Equals(DspTiltSettings other)
        {
            return ModuleAx.Equals(other.ModuleAx) && ModuleAy.Equals(other.ModuleAy) && ModuleAz.Equals(other.ModuleAz) && ModuleBx.Equals(other.ModuleBx) && ModuleBy.Equals(other.ModuleBy) && ModuleBz.Equals(other.ModuleBz) && ModuleCx.Equals(other.ModuleCx) && ModuleCy.Equals(other.ModuleCy) && ModuleCz.Equals(other.ModuleCz) && ModuleDx.Equals(other.ModuleDx) && ModuleDy.Equals(other.ModuleDy) && ModuleDz.Equals(other.ModuleDz) && TestWeightA.Equals(other.TestWeightA) && TestWeightB.Equals(other.TestWeightB) && TestWeightC.Equals(other.TestWeightC) && TestWeightD.Equals(other.TestWeightD) && PlotWeightA.Equals(other.PlotWeightA) && PlotWeightB.Equals(other.PlotWeightB) && PlotWeightC.Equals(other.PlotWeightC) && PlotWeightD.Equals(other.PlotWeightD);
        }

        /// <summary>
        /// Requires the same runtime type, so a derived instance never equals a base instance even
        /// with identical values.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            return Equals((DspTiltSettings)obj);
        }

        /// <summary>
        /// Folds all twenty hashes by multiplying by 397 and XOR-ing the next hash; unchecked lets
        /// the product wrap on overflow instead of throwing. It uses the same fields as Equals, so
        /// equal instances hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                return (((((((((((((((((((((((((((((((((((((ModuleAx.GetHashCode() * 397) ^ ModuleAy.GetHashCode()) * 397) ^ ModuleAz.GetHashCode()) * 397) ^ ModuleBx.GetHashCode()) * 397) ^ ModuleBy.GetHashCode()) * 397) ^ ModuleBz.GetHashCode()) * 397) ^ ModuleCx.GetHashCode()) * 397) ^ ModuleCy.GetHashCode()) * 397) ^ ModuleCz.GetHashCode()) * 397) ^ ModuleDx.GetHashCode()) * 397) ^ ModuleDy.GetHashCode()) * 397) ^ ModuleDz.GetHashCode()) * 397) ^ TestWeightA.GetHashCode()) * 397) ^ TestWeightB.GetHashCode()) * 397) ^ TestWeightC.GetHashCode()) * 397) ^ TestWeightD.GetHashCode()) * 397) ^ PlotWeightA.GetHashCode()) * 397) ^ PlotWeightB.GetHashCode()) * 397) ^ PlotWeightC.GetHashCode()) * 397) ^ PlotWeightD.GetHashCode();
            }
        }

        /// <summary>
        /// The static object.Equals returns true for two nulls and false when only one side is
        /// null, and it calls the override only when both sides are non-null.
        /// </summary>
        public static bool operator ==(DspTiltSettings left, DspTiltSettings right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(DspTiltSettings left, DspTiltSettings right)
        {
            return !Equals(left, right);
        }

        /// <summary>
        /// FileMode.Open throws if the file is missing, and FileShare.Read lets other readers open
        /// it at the same time; the stream is closed even when deserialization throws.
        /// </summary>
        public static DspTiltSettings Deserialize(string filePath)
        {
            using (System.IO.Stream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(DspTiltSettings));
                return ((DspTiltSettings)serializer.Deserialize(stream));
            }
        }

        /// <summary>
        /// An empty path also raises ArgumentNullException here, not only a null path.
        /// </summary>
        public static void Serialize(string filePath, DspTiltSettings dspTiltSettings)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException("filePath");
            }

            // FileMode.Create overwrites any existing file at this path.
            using (System.IO.Stream stream = new FileStream(filePath, FileMode.Create))
            {
                var xmlns = new System.Xml.Serialization.XmlSerializerNamespaces();
                // Registering the URI with an empty prefix writes it as the default namespace
                // instead of a generated prefix.
                xmlns.Add("", "urn:example:alta:dsptiltsettings");

                XmlSerializer serializer = new XmlSerializer(typeof(DspTiltSettings));
                serializer.Serialize(stream, dspTiltSettings, xmlns);
            }
        }

        /// <summary>
        /// Builds a fresh instance from the module's current property values; the module is read
        /// only and is not changed.
        /// </summary>
        public static DspTiltSettings GetSettingsFromModule(DspTiltSettingsModule module)
        {
            return new DspTiltSettings
            {
                ModuleAx = module.ModuleAX,
                ModuleAy = module.ModuleAY,
                ModuleAz = module.ModuleAZ,
                ModuleBx = module.ModuleBX,
                ModuleBy = module.ModuleBY,
                ModuleBz = module.ModuleBZ,
                ModuleCz = module.ModuleCZ,
                ModuleCy = module.ModuleCY,
                ModuleCx = module.ModuleCX,
                ModuleDx = module.ModuleDX,
                ModuleDy = module.ModuleDY,
                ModuleDz = module.ModuleDZ,
                PlotWeightA = module.PlotWeightA,
                PlotWeightB = module.PlotWeightB,
                PlotWeightC = module.PlotWeightC,
                PlotWeightD = module.PlotWeightD, 
                TestWeightA = module.TestWeightA, 
                TestWeightB = module.TestWeightB,
                TestWeightC = module.TestWeightC,
                TestWeightD = module.TestWeightD
            };
        }
    }
}
