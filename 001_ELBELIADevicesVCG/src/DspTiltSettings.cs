using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using ELBELIA.Devices.VCG.DeviceProperties;

namespace ELBELIA.Devices.VCG
{
    /// <summary>
    /// Object holds the serializable DSP tilt settings for the platform DSP module when not enabled. 
    /// NOTE: !XmlSerializer only works under specific conditions!
    /// </summary>
    [XmlRoot(ElementName = "DspTiltSettings", IsNullable = false, Namespace = "urn:juniper:alta:dsptiltsettings")]
    [Serializable]
    public class DspTiltSettings
    {
        /// <summary>
        /// Coefficient epsilon - D coefficients need to be within this epsilon of each other to be considered equal.
        /// </summary>
        public static double CoefficientDEpsilon = 0.01;
        /// <summary>
        /// Coefficient epsilon - A, B and C coefficients need to be within this epsilon of each other to be considered equal.
        /// </summary>
        public static double CoefficientAbcEpsilon = 0.00001;

        /// <summary>
        /// Module Coefficient AX
        /// </summary>
        public double ModuleAx { get; set; }

        /// <summary>
        /// Module Coefficient AY
        /// </summary>
        public double ModuleAy { get; set; }

        /// <summary>
        /// Module Coefficient AZ
        /// </summary>
        public double ModuleAz { get; set; }

        /// <summary>
        /// Module Coefficient BX
        /// </summary>
        public double ModuleBx { get; set; }

        /// <summary>
        /// Module Coefficient BY
        /// </summary>
        public double ModuleBy { get; set; }

        /// <summary>
        /// Module Coefficient BZ
        /// </summary>
        public double ModuleBz { get; set; }

        /// <summary>
        /// Module Coefficient CX
        /// </summary>
        public double ModuleCx { get; set; }

        /// <summary>
        /// Module Coefficient CY
        /// </summary>
        public double ModuleCy { get; set; }

        /// <summary>
        /// Module Coefficient CZ
        /// </summary>
        public double ModuleCz { get; set; }

        /// <summary>
        /// Module Coefficient DX
        /// </summary>
        public double ModuleDx { get; set; }

        /// <summary>
        /// Module Coefficient DY
        /// </summary>
        public double ModuleDy { get; set; }

        /// <summary>
        /// Module Coefficient DZ
        /// </summary>
        public double ModuleDz { get; set; }

        /// <summary>
        /// Test port coefficient A
        /// </summary>
        public double TestWeightA { get; set; }

        /// <summary>
        /// Test port coefficient B
        /// </summary>
        public double TestWeightB { get; set; }

        /// <summary>
        /// Test port Coefficient C
        /// </summary>
        public double TestWeightC { get; set; }

        /// <summary>
        /// Test port coefficient D
        /// </summary>
        public double TestWeightD { get; set; }

        /// <summary>
        /// Reference port coefficient A
        /// </summary>
        public double PlotWeightA { get; set; }

        /// <summary>
        /// Reference port coefficient B
        /// </summary>
        public double PlotWeightB { get; set; }

        /// <summary>
        /// Reference port coefficient C
        /// </summary>
        public double PlotWeightC { get; set; }

        /// <summary>
        /// Reference port coefficient D
        /// </summary>
        public double PlotWeightD { get; set; }

        /// <summary>
        /// TEST port calibration status.
        /// 0.0 weight Probably true as DSP reset all coefficients to 0.0. 
        /// 1.-.0001 weight  may not be reliable if A is close to 1.
        /// </summary>
        public CalibrationStatus TCalibrationStatus
        {
            get
            {
                // A D weight within CoefficientDEpsilon of zero gives Unknown, because a DSP reset
                // leaves every coefficient at 0.0. For example, D = 0.005 gives Unknown and D =
                // 0.5 gives Calibrated.
                CalibrationStatus calStatus = Math.Abs(TestWeightD) < CoefficientDEpsilon ? CalibrationStatus.Unknown : CalibrationStatus.Calibrated;

                // This check overrides the one above. A non-positive D with A within 1e-5 of 1.0
                // is the reset pattern (A = 1, D = 0). For example, D = 0 with A = 1.000005 gives
                // Uncalibrated. D = -0.5 with A = 0.9 stays Calibrated, because A is not near 1.
                if ((TestWeightD <= 0) && (Math.Abs(TestWeightA - 1) <  CoefficientAbcEpsilon))
                {
                    // Uncalibrated wins over both Unknown and Calibrated whenever the reset
                    // pattern matches.
                    calStatus = CalibrationStatus.Uncalibrated;
                }
                // The result is one of Unknown, Calibrated or Uncalibrated. Callers treat
                // everything except Calibrated as not usable.
                return calStatus;
            }
        }

        /// <summary>
        /// PLOT port calibration status.
        /// 0.0 weight Probably true as DSP reset all coefficients to 0.0. 
        /// 1.-.0001 weight  may not be reliable if A is close to 1.
        /// </summary>
        public CalibrationStatus PCalibrationStatus
        {
            get
            {
                // This applies the same rules as TCalibrationStatus, but to the reference (plot)
                // port weights.
                CalibrationStatus calStatus = Math.Abs(PlotWeightD) < CoefficientDEpsilon ? CalibrationStatus.Unknown : CalibrationStatus.Calibrated;

                // A non-positive D with A close to 1.0 marks the reset pattern, so this port is
                // reported as Uncalibrated.
                if ((PlotWeightD <= 0) && (Math.Abs(PlotWeightA - 1) < CoefficientAbcEpsilon))
                {
                    calStatus = CalibrationStatus.Uncalibrated;
                }

                return calStatus;
            }
        }

        /// <summary>
        /// MODULE port calibration status.
        /// 0.0 weight Probably true as DSP reset all coefficients to 0.0. 
        /// 1.-.0001 weight  may not be reliable if A is close to 1.
        /// </summary>
        public CalibrationStatus MCalibrationStatus
        {
            get
            {
                // Only the X axis (ModuleDx and ModuleAx) decides the module status. The Y and Z
                // coefficients are not consulted.
                CalibrationStatus calStatus = Math.Abs(ModuleDx) < CoefficientDEpsilon ? CalibrationStatus.Unknown : CalibrationStatus.Calibrated;

                // The reset pattern is checked on the X axis only, with the same epsilons as the
                // port checks.
                if ((ModuleDx <= 0) && (Math.Abs(ModuleAx - 1) < CoefficientAbcEpsilon))
                {
                    calStatus = CalibrationStatus.Uncalibrated;
                }

                return calStatus;
            }
        }

        /// <summary>
        /// Determines if DSP coefficients are equal. used to compare module to local settings.
        /// </summary>
        /// <param name="tilt1"></param>
        /// <param name="tilt2"></param>
        /// <returns></returns>
        public static bool ChassisSettingsEqual(DspTiltSettings tilt1, DspTiltSettings tilt2)
        {
            // This is a tolerance comparison of the chassis (test and plot) weights only; the
            // twelve Module coefficients are ignored. A, B and C must differ by less than 1e-5,
            // and D by less than 0.01. It differs from Equals and ==, which compare all twenty
            // values exactly. Null arguments are not handled.
            return Math.Abs(tilt1.PlotWeightA -tilt2.PlotWeightA) < CoefficientAbcEpsilon &&
                   Math.Abs(tilt1.PlotWeightB - tilt2.PlotWeightB) < CoefficientAbcEpsilon &&
                   Math.Abs(tilt1.PlotWeightC - tilt2.PlotWeightC) < CoefficientAbcEpsilon &&
                   Math.Abs(tilt1.PlotWeightD - tilt2.PlotWeightD) < CoefficientDEpsilon &&
                   Math.Abs(tilt1.TestWeightA - tilt2.TestWeightA) < CoefficientAbcEpsilon &&
                   Math.Abs(tilt1.TestWeightB - tilt2.TestWeightB) < CoefficientAbcEpsilon &&
                   Math.Abs(tilt1.TestWeightC - tilt2.TestWeightC) < CoefficientAbcEpsilon &&
                   Math.Abs(tilt1.TestWeightD - tilt2.TestWeightD) < CoefficientDEpsilon;
        }


        #region GetHashCode and Equals Methods

        /// <summary>
        /// equals
        /// </summary>
        /// <param name="other">other</param>
        /// <returns>equals</returns>
        protected bool Equals(DspTiltSettings other)
        {
            // Every one of the twenty coefficients is compared with double.Equals, so there is no
            // tolerance. A difference of 1e-12 makes two instances unequal, and the backup file
            // code relies on this exact comparison.
            return ModuleAx.Equals(other.ModuleAx) &&
                   ModuleAy.Equals(other.ModuleAy) &&
                   ModuleAz.Equals(other.ModuleAz) &&
                   ModuleBx.Equals(other.ModuleBx) &&
                   ModuleBy.Equals(other.ModuleBy) &&
                   ModuleBz.Equals(other.ModuleBz) &&
                   ModuleCx.Equals(other.ModuleCx) &&
                   ModuleCy.Equals(other.ModuleCy) &&
                   ModuleCz.Equals(other.ModuleCz) &&
                   ModuleDx.Equals(other.ModuleDx) &&
                   ModuleDy.Equals(other.ModuleDy) &&
                   ModuleDz.Equals(other.ModuleDz) &&
                   TestWeightA.Equals(other.TestWeightA) &&
                   TestWeightB.Equals(other.TestWeightB) &&
                   TestWeightC.Equals(other.TestWeightC) &&
                   TestWeightD.Equals(other.TestWeightD) &&
                   PlotWeightA.Equals(other.PlotWeightA) &&
                   PlotWeightB.Equals(other.PlotWeightB) &&
                   PlotWeightC.Equals(other.PlotWeightC) &&
                   PlotWeightD.Equals(other.PlotWeightD);
        }

        /// <summary>
        /// equals
        /// </summary>
        /// <param name="obj"> object to compare</param>
        /// <returns>result</returns>
        public override bool Equals(object obj)
        {
            // Null is never equal to an instance.
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            // The same reference is equal to itself without comparing its fields.
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // The exact runtime type must match, so a derived type never equals a base instance
            // even when all values match.
            if (obj.GetType() != GetType())
            {
                return false;
            }
            // The cast is valid here because the type check above has already passed.
            return Equals((DspTiltSettings)obj);
        }

        /// <summary>
        /// hash
        /// </summary>
        /// <returns>hash value</returns>
        public override int GetHashCode()
        {
            // Under unchecked, the multiplications wrap on overflow instead of throwing.
            unchecked
            {
                // The hash covers the same twenty fields as Equals, so values that compare equal
                // also hash equal. Values that are equal only within the ChassisSettingsEqual
                // tolerances can hash differently.
                var hashCode = ModuleAx.GetHashCode();
                // Each step multiplies by the odd constant 397 and then XORs in the next field, so
                // the field order changes the result.
                hashCode = (hashCode * 397) ^ ModuleAy.GetHashCode();
                hashCode = (hashCode * 397) ^ ModuleAz.GetHashCode();
                hashCode = (hashCode * 397) ^ ModuleBx.GetHashCode();
                hashCode = (hashCode * 397) ^ ModuleBy.GetHashCode();
                hashCode = (hashCode * 397) ^ ModuleBz.GetHashCode();
                hashCode = (hashCode * 397) ^ ModuleCx.GetHashCode();
                hashCode = (hashCode * 397) ^ ModuleCy.GetHashCode();
                hashCode = (hashCode * 397) ^ ModuleCz.GetHashCode();
                hashCode = (hashCode * 397) ^ ModuleDx.GetHashCode();
                hashCode = (hashCode * 397) ^ ModuleDy.GetHashCode();
                hashCode = (hashCode * 397) ^ ModuleDz.GetHashCode();
                hashCode = (hashCode * 397) ^ TestWeightA.GetHashCode();
                hashCode = (hashCode * 397) ^ TestWeightB.GetHashCode();
                hashCode = (hashCode * 397) ^ TestWeightC.GetHashCode();
                hashCode = (hashCode * 397) ^ TestWeightD.GetHashCode();
                hashCode = (hashCode * 397) ^ PlotWeightA.GetHashCode();
                hashCode = (hashCode * 397) ^ PlotWeightB.GetHashCode();
                hashCode = (hashCode * 397) ^ PlotWeightC.GetHashCode();
                hashCode = (hashCode * 397) ^ PlotWeightD.GetHashCode();
                // Any change to the fields compared in Equals must be mirrored here.
                return hashCode;
            }
        }

        #endregion

        #region OperatorDefinitions

        /// <summary>
        ///  Compare two objects
        /// </summary>
        /// <param name="left"> left object to compare</param>
        /// <param name="right">right object to compare</param>
        /// <returns>true if equals</returns>
        public static bool operator ==(DspTiltSettings left, DspTiltSettings right)
        {
            // This calls object.Equals(left, right). Two nulls are equal, one null is not equal,
            // and otherwise the override above runs. That keeps == null checks from throwing.
            return Equals(left, right);
        }
        /// <summary>
        /// does not equal
        /// </summary>
        /// <param name="left">left</param>
        /// <param name="right">right</param>  
        /// <returns>whether is not equal</returns>
        public static bool operator !=(DspTiltSettings left, DspTiltSettings right)
        {
            // This is the exact negation of ==, with the same null handling.
            return !Equals(left, right);
        }

        #endregion

        #region SerializationDefinitions

        /// <summary>
        /// deserializes settings from path on disk
        /// </summary>
        /// <param name="filePath">path</param>
        /// <returns>settings</returns>
        public static DspTiltSettings Deserialize(string filePath)
        {
            // The file is opened read-only and shared for reading. A missing file throws
            // FileNotFoundException and is not caught here.
            using (Stream readStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (XmlReader xmlReader = XmlReader.Create(readStream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            {
                // The serializer needs the public parameterless constructor and the public get/set
                // properties. The computed status properties have no setter, so they are not read
                // back.
                var deserializer = new XmlSerializer(typeof(DspTiltSettings));
                // The root element name and namespace must match the XmlRoot attribute, or
                // deserialization throws InvalidOperationException.
                return (DspTiltSettings)deserializer.Deserialize(xmlReader);
            }
        }

        /// <summary>
        /// serializes settings to path on disk
        /// </summary>
        /// <param name="filePath">path</param>
        /// <param name="dspTiltSettings">settings</param>
        public static void Serialize(string filePath, DspTiltSettings dspTiltSettings)
        {
            // An empty path is rejected here as well as a null one, before any file is touched.
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException("filePath");
            }

            // FileMode.Create truncates an existing file. The backup code picks a new file name
            // first so it does not overwrite an earlier backup.
            using (Stream writeStream = new FileStream(filePath, FileMode.Create))
            {
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                // The namespace is registered with an empty prefix, so the root namespace is
                // written as the default xmlns instead of a generated prefix.
                ns.Add("", "urn:juniper:alta:dsptiltsettings");

                var serializer = new XmlSerializer(typeof(DspTiltSettings));
                // A null dspTiltSettings argument is not checked here.
                serializer.Serialize(writeStream, dspTiltSettings, ns);
            }
        }

        /// <summary>
        /// converts from H2Settings object
        /// </summary>
        /// <param name="local">local H2Settings object</param>
        /// <returns>settings</returns>
        public static DspTiltSettings GetFromH2Settings(H2Settings local)
        {
            // The section name must match the module name passed to the base constructor of
            // DspTiltSettingsModule, because the values are looked up under it.
            string dspTiltModule = "DspTiltSettingsModule";

            // The same float formatter must be used for parsing here as for writing the settings,
            // or the numbers can round-trip differently.
            var floatFormatter = VCGProperties.DefaultFloatFormatter;
            
            // Each property is read from the settings entry that has its own name.
            return new DspTiltSettings
            {
                ModuleAx = local.Get<double>(dspTiltModule, nameof(ModuleAx), floatFormatter),
                ModuleAy = local.Get<double>(dspTiltModule, nameof(ModuleAy), floatFormatter),
                ModuleAz = local.Get<double>(dspTiltModule, nameof(ModuleAz), floatFormatter),

                ModuleBx = local.Get<double>(dspTiltModule, nameof(ModuleBx), floatFormatter),
                ModuleBy = local.Get<double>(dspTiltModule, nameof(ModuleBy), floatFormatter),
                ModuleBz = local.Get<double>(dspTiltModule, nameof(ModuleBz), floatFormatter),

                ModuleCx = local.Get<double>(dspTiltModule, nameof(ModuleCx), floatFormatter), 
                ModuleCy = local.Get<double>(dspTiltModule, nameof(ModuleCy), floatFormatter),
                ModuleCz = local.Get<double>(dspTiltModule, nameof(ModuleCz), floatFormatter),

                ModuleDx = local.Get<double>(dspTiltModule, nameof(ModuleDx), floatFormatter),
                ModuleDy = local.Get<double>(dspTiltModule, nameof(ModuleDy), floatFormatter),
                ModuleDz = local.Get<double>(dspTiltModule, nameof(ModuleDz), floatFormatter),

                PlotWeightA = local.Get<double>(dspTiltModule, nameof(PlotWeightA), floatFormatter),
                PlotWeightB = local.Get<double>(dspTiltModule, nameof(PlotWeightB), floatFormatter),
                PlotWeightC = local.Get<double>(dspTiltModule, nameof(PlotWeightC), floatFormatter),
                PlotWeightD = local.Get<double>(dspTiltModule, nameof(PlotWeightD), floatFormatter),

                TestWeightA = local.Get<double>(dspTiltModule, nameof(TestWeightA), floatFormatter),
                TestWeightB = local.Get<double>(dspTiltModule, nameof(TestWeightB), floatFormatter),
                TestWeightC = local.Get<double>(dspTiltModule, nameof(TestWeightC), floatFormatter),
                TestWeightD = local.Get<double>(dspTiltModule, nameof(TestWeightD), floatFormatter),
            };
        }

        /// <summary>
        /// gets DspTiltSettings from module, used for saving coefficients to settings file.
        /// </summary>
        /// <param name="dspTiltSettingsModule">module</param>
        /// <returns>settings</returns>
        public static DspTiltSettings GetDspTiltSettings(DspTiltSettingsModule dspTiltSettingsModule)
        {
            // The module's current registered values are turned into a single settings section,
            // keyed by module name.
            KeyValuePair<string, System.Collections.Generic.List<H2Settings.Setting>> settings = H2Settings.CreateSettings(dspTiltSettingsModule);

            // The settings object is built in memory only. No file is read or written here.
            H2Settings h2Settings = new H2Settings
            {
                Settings = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<H2Settings.Setting>>
                    {
                        { settings.Key, settings.Value }
                    }
            };

            // This reuses the same name-based mapping as disk settings, so module values and saved
            // values go through identical parsing.
            return GetFromH2Settings(h2Settings);
        }
        #endregion
    }
}
