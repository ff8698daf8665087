using System;
using System.IO;
using System.Xml.Serialization;
using ELBELIA.Devices.HM800.Modules;

namespace ELBELIA.Devices.HM800
{
    /// <summary>
    /// Stores Analog settings that can be stored/loaded from file.
    /// </summary>
    [Serializable, XmlRoot(ElementName = "AnalogSettings", Namespace = "urn:juniper:alta:analogsettings", IsNullable = false)]
    public class AnalogSettings
    {
        #region Properties

        /// <summary>
        /// Gets or sets the calibration weight.
        /// </summary>
        public double CalibrationWeight { get; set; }

        /// <summary>
        /// Gets or sets the grain gage system type. This affects how the tare gets calculated.
        /// </summary>
        public GrainGageSystem GrainGageSystem { get; set; }

        /// <summary>
        /// Gets or sets the left level tare.
        /// </summary>
        public int LeftLevelTare { get; set; }

        /// <summary>
        /// Gets or sets the left level threshold. This value determines whether the lower sensor needs to be removed or the upper sensor needs covered for a trip.
        /// </summary>
        public int LeftLevelThreshold { get; set; }

        /// <summary>
        /// Gets or sets the number of samples to wait before the trip can clear.
        /// </summary>
        public int LevelClearDelay { get; set; }

        /// <summary>
        /// Gets or sets the method for tripping the hopper level.
        /// </summary>
        public TripTrigger LevelTripTrigger { get; set; }

        /// <summary>
        /// Gets or sets the load cell 1 coefficient.
        /// </summary>
        public double LoadCell1Coefficient { get; set; }

        /// <summary>
        /// Gets or sets the load cell 2 coefficient.
        /// </summary>
        public double LoadCell2Coefficient { get; set; }

        /// <summary>
        /// Gets or sets the load cell 3 coefficient.
        /// </summary>
        public double LoadCell3Coefficient { get; set; }

        /// <summary>
        /// Gets or sets the load cell count.
        /// </summary>
        public int LoadCellCount { get; set; }

        /// <summary>
        /// Gets or sets the moisture tare warning.
        /// </summary>
        public double MoistureTareWarning { get; set; }

        /// <summary>
        /// Gets or sets the analog optimization.
        /// </summary>
        public AnalogOptimization Optimization { get; set; }

        /// <summary>
        /// Gets or sets the threshold for the hopper to trip closed.
        /// </summary>
        public int LevelCloseThreshold { get; set; }

        /// <summary>
        /// Gets or sets the time to wait for the grain to level before allowing a trip to close.
        /// </summary>
        public int HopperDelay { get; set; }

        /// <summary>
        /// Gets or sets the time to hold off the weight to allow material to cycle through the sensor.
        /// </summary>
        public int WeightHoldOffTime { get; set; }

        /// <summary>
        /// Gets or sets the q tare.
        /// </summary>
        public double QTare { get; set; }

        /// <summary>
        /// Gets or sets the right level tare.
        /// </summary>
        public int RightLevelTare { get; set; }

        /// <summary>
        /// Gets or sets the right 2 level tare.
        /// </summary>
        public int Right2LevelTare { get; set; }

        /// <summary>
        /// Gets or sets the right level threshold.
        /// </summary>
        public int RightLevelThreshold { get; set; }

        /// <summary>
        /// Gets or sets the motion sensor 1G voltage.
        /// </summary>
        public double SlopeAndMotion1GValue { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [enable motion compensation].
        /// </summary>
        public bool SlopeAndMotionCompensationEnabled { get; set; }

        /// <summary>
        /// Gets or sets the motion sensor offset voltage.
        /// </summary>
        public int SlopeAndMotionOffset { get; set; }

        /// <summary>
        /// Gets or sets the test weight volume.
        /// </summary>
        public double TestWeightVolume { get; set; }

        /// <summary>
        /// Gets or sets the weigh time.
        /// </summary>
        public int WeighTime { get; set; }

        /// <summary>
        /// Gets or sets the weight tare.
        /// </summary>
        public double WeightTare { get; set; }

        /// <summary>
        /// Gets or sets the weight tare warning threshold.
        /// </summary>
        public double WeightTareWarning { get; set; }

        #endregion

        #region Interface

        /// <summary>
        /// Deserializes the specified file path, and returns the AnalogSettings object representing it.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns>AnalogSettings.</returns>
        public static AnalogSettings Deserialize(string filePath)
        {
            // The file must already exist (FileMode.Open). FileShare.Read lets other readers open
            // it at the same time but blocks writers until loading finishes.
            using (Stream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                var analogSettingsSerializer = new XmlSerializer(typeof(AnalogSettings));
                // The XML must use the AnalogSettings root element in the
                // urn:juniper:alta:analogsettings namespace. Elements absent from the file keep
                // their default values, such as zero.
                return (AnalogSettings)analogSettingsSerializer.Deserialize(stream);
            }
        }

        /// <summary>
        /// Gets the analog settings from module.
        /// </summary>
        /// <param name="analogModule">The analog module.</param>
        /// <returns>AnalogSettings.</returns>
        public static AnalogSettings GetSettingsFromModule(AnalogModule analogModule)
        {
            // This is a snapshot copy. Later changes on the module are not reflected here, and
            // changes here reach the hardware only through LoadAllSettings or
            // LoadNonStoredSettings. The module exposes the 1G value and the tare warning
            // threshold under different names, which LoadAllSettings has to match.
            return new AnalogSettings
            {
                GrainGageSystem = analogModule.GrainGageSystem,
                LoadCellCount = analogModule.LoadCellCount,
                LeftLevelTare = analogModule.LeftLevelTare,
                RightLevelTare = analogModule.RightLevelTare,
                Right2LevelTare = analogModule.Right2LevelTare,
                WeightTare = analogModule.WeightTare,
                QTare = analogModule.QTare,
                WeighTime = analogModule.WeighTime,
                Optimization = analogModule.Optimization,
                SlopeAndMotionCompensationEnabled = analogModule.SlopeAndMotionCompensationEnabled,
                SlopeAndMotion1GValue = analogModule.SlopeAndMotion1GVoltage,
                SlopeAndMotionOffset = analogModule.SlopeAndMotionOffset,
                LoadCell1Coefficient = analogModule.LoadCell1Coefficient,
                LoadCell2Coefficient = analogModule.LoadCell2Coefficient,
                LoadCell3Coefficient = analogModule.LoadCell3Coefficient,
                CalibrationWeight = analogModule.CalibrationWeight,
                WeightTareWarning = analogModule.WeightTareWarningThreshold,
                TestWeightVolume = analogModule.TestWeightVolume,
                LevelClearDelay = analogModule.LevelClearDelay,
                MoistureTareWarning = analogModule.MoistureTareWarning,
                LeftLevelThreshold = analogModule.LeftLevelThreshold,
                RightLevelThreshold = analogModule.RightLevelThreshold,
                LevelTripTrigger = analogModule.LevelTripTrigger,                
                LevelCloseThreshold = analogModule.LevelCloseThreshold,
                HopperDelay = analogModule.HopperDelay,
				WeightHoldOffTime = analogModule.WeightHoldOffTime
            };
        }

        /// <summary>
        /// Serializes the specified analog settings to the file path. If the file path exists, the file will be overwritten.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="analogSettings">The analog settings.</param>
        /// <exception cref="System.ArgumentNullException">Thrown if the file path is null.</exception>
        public static void Serialize(string filePath, AnalogSettings analogSettings)
        {
            if (string.IsNullOrEmpty(filePath))
                throw new ArgumentNullException("filePath");
            
            // FileMode.Create replaces an existing file completely, so no bytes from a longer
            // previous file remain after the new XML.
            using (Stream stream = new FileStream(filePath, FileMode.Create))
            {
                // Remove xsi and xsd prefixes from xml string so as to be compatible with JAC.
                var namespaces = new XmlSerializerNamespaces();
                // Mapping the empty prefix to the root namespace makes the serializer emit only
                // the default namespace declaration, without the xsi and xsd prefixes.
                namespaces.Add(string.Empty, "urn:juniper:alta:analogsettings");

                var analogSettingsSerializer = new XmlSerializer(typeof(AnalogSettings));
                analogSettingsSerializer.Serialize(stream, analogSettings, namespaces);
            }
        }

        /// <summary>
        /// Implements the ==.
        /// </summary>
        /// <param name="left">The left instance.</param>
        /// <param name="right">The right instance.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator ==(AnalogSettings left, AnalogSettings right)
        {
            // The static object.Equals handles null on either side, so two null references compare
            // equal, before it calls the overridden Equals.
            return Equals(left, right);
        }

        /// <summary>
        /// Implements the !=.
        /// </summary>
        /// <param name="left">The left instance.</param>
        /// <param name="right">The right instance.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator !=(AnalogSettings left, AnalogSettings right)
        {
            return !Equals(left, right);
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns><c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            // This requires the exact type, so an instance of a derived class never equals a plain
            // AnalogSettings, even with identical values.
            if (obj.GetType() != typeof(AnalogSettings))
                return false;

            return Equals((AnalogSettings)obj);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. </returns>
        public override int GetHashCode()
        {
            // Multiplying by 397 overflows for most inputs. The unchecked block makes it wrap
            // instead of throwing if the project enables overflow checking.
            unchecked
            {
                // This must cover exactly the fields Equals compares. GrainGageSystem,
                // LevelCloseThreshold, HopperDelay and WeightHoldOffTime are left out of both, so
                // instances differing only in those hash and compare alike. Add any new field to
                // both methods together.
                int hashCode = CalibrationWeight.GetHashCode();
                hashCode = (hashCode * 397) ^ LeftLevelTare;
                hashCode = (hashCode * 397) ^ LoadCell1Coefficient.GetHashCode();
                hashCode = (hashCode * 397) ^ LeftLevelThreshold;
                hashCode = (hashCode * 397) ^ LevelClearDelay;
                hashCode = (hashCode * 397) ^ LoadCell2Coefficient.GetHashCode();
                hashCode = (hashCode * 397) ^ LoadCell3Coefficient.GetHashCode();
                hashCode = (hashCode * 397) ^ LoadCellCount;
                hashCode = (hashCode * 397) ^ MoistureTareWarning.GetHashCode();
                hashCode = (hashCode * 397) ^ Optimization.GetHashCode();
                hashCode = (hashCode * 397) ^ QTare.GetHashCode();
                hashCode = (hashCode * 397) ^ RightLevelTare;
                hashCode = (hashCode * 397) ^ Right2LevelTare;
                hashCode = (hashCode * 397) ^ RightLevelThreshold;
                hashCode = (hashCode * 397) ^ SlopeAndMotion1GValue.GetHashCode();
                hashCode = (hashCode * 397) ^ SlopeAndMotionCompensationEnabled.GetHashCode();
                hashCode = (hashCode * 397) ^ SlopeAndMotionOffset;
                hashCode = (hashCode * 397) ^ TestWeightVolume.GetHashCode();
                hashCode = (hashCode * 397) ^ WeighTime;
                hashCode = (hashCode * 397) ^ WeightTare.GetHashCode();
                hashCode = (hashCode * 397) ^ WeightTareWarning.GetHashCode();
                hashCode = (hashCode * 397) ^ LevelTripTrigger.GetHashCode();

                return hashCode;
            }
        }

        /// <summary>
        /// Determines whether the specified instance, is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="AnalogSettings" />, to compare with this instance.</param>
        /// <returns><c>true</c> if the specified settings are equal; otherwise, <c>false</c>.</returns>
        public bool Equals(AnalogSettings other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // A difference smaller than double.Epsilon can only be zero, so these comparisons act
            // as exact matches, the same as the .Equals calls on the other doubles. Values that
            // differ only after rounding through XML or the module compare unequal.
            return Math.Abs(other.CalibrationWeight - CalibrationWeight) < double.Epsilon &&
                   other.LeftLevelTare == LeftLevelTare &&
                   other.LoadCell1Coefficient.Equals(LoadCell1Coefficient) &&
                   other.LeftLevelThreshold == LeftLevelThreshold &&
                   other.LevelClearDelay == LevelClearDelay &&
                   other.LoadCell2Coefficient.Equals(LoadCell2Coefficient) &&
                   other.LoadCell3Coefficient.Equals(LoadCell3Coefficient) &&
                   other.LoadCellCount == LoadCellCount &&
                   Math.Abs(other.MoistureTareWarning - MoistureTareWarning) < double.Epsilon &&
                   Equals(other.Optimization, Optimization) &&
                   other.QTare.Equals(QTare) &&
                   other.RightLevelTare == RightLevelTare &&
                   other.Right2LevelTare == Right2LevelTare &&
                   other.RightLevelThreshold == RightLevelThreshold &&
                   other.SlopeAndMotion1GValue.Equals(SlopeAndMotion1GValue) &&
                   other.SlopeAndMotionCompensationEnabled.Equals(SlopeAndMotionCompensationEnabled) &&
                   other.SlopeAndMotionOffset == SlopeAndMotionOffset &&
                   Math.Abs(other.TestWeightVolume - TestWeightVolume) < double.Epsilon &&
                   other.WeighTime == WeighTime &&
                   other.WeightTare.Equals(WeightTare) &&
                   Math.Abs(other.WeightTareWarning - WeightTareWarning) < double.Epsilon &&
                   Equals(other.LevelTripTrigger, LevelTripTrigger);
        }

        /// <summary>
        /// Initializes the analog module with settings.
        /// </summary>
        /// <param name="analogModule">The analog module.</param>
        public void LoadAllSettings(AnalogModule analogModule)
        {
            // Each property goes to the module under the module's own setting name. Two names
            // differ from this class: SlopeAndMotion1GVoltage and WeightTareWarningThreshold.
            // GrainGageSystem is never pushed to the module, so only the rest of the settings
            // reach the hardware.
            analogModule.SetSetting("LoadCellCount", LoadCellCount, true);
            analogModule.SetSetting("LeftLevelTare", LeftLevelTare, true);
            analogModule.SetSetting("RightLevelTare", RightLevelTare, true);
            // Some module variants do not have a second right level sensor. The setting is skipped
            // there, so applying the same file to either variant still works.
            if (analogModule.HasProperty("Right2LevelTare"))
                analogModule.SetSetting("Right2LevelTare", Right2LevelTare, true);
            analogModule.SetSetting("WeightTare", WeightTare, true);
            analogModule.SetSetting("QTare", QTare, true);
            analogModule.SetSetting("WeighTime", WeighTime, true);
            analogModule.SetSetting("Optimization", Optimization, true);
            analogModule.SetSetting("SlopeAndMotionCompensationEnabled", SlopeAndMotionCompensationEnabled, true);
            analogModule.SetSetting("SlopeAndMotion1GVoltage", SlopeAndMotion1GValue, true);
            analogModule.SetSetting("SlopeAndMotionOffset", SlopeAndMotionOffset, true);
            analogModule.SetSetting("LoadCell1Coefficient", LoadCell1Coefficient, true);
            analogModule.SetSetting("LoadCell2Coefficient", LoadCell2Coefficient, true);
            analogModule.SetSetting("LoadCell3Coefficient", LoadCell3Coefficient, true);
            analogModule.SetSetting("CalibrationWeight", CalibrationWeight, true);
            analogModule.SetSetting("WeightTareWarningThreshold", WeightTareWarning, true);
            analogModule.SetSetting("TestWeightVolume", TestWeightVolume, true);
            analogModule.SetSetting("LevelClearDelay", LevelClearDelay, true);
            analogModule.SetSetting("MoistureTareWarning", MoistureTareWarning, true);
            analogModule.SetSetting("LeftLevelThreshold", LeftLevelThreshold, true);
            analogModule.SetSetting("RightLevelThreshold", RightLevelThreshold, true);
            analogModule.SetSetting("LevelTripTrigger", LevelTripTrigger, true);            
            analogModule.SetSetting("LevelCloseThreshold", LevelCloseThreshold, true);
            analogModule.SetSetting("HopperDelay", HopperDelay, true);
            analogModule.SetSetting("WeightHoldOffTime", WeightHoldOffTime, true);
        }

        /// <summary>
        /// Loads the non-stored settings back in to the analog module.
        /// </summary>
        /// <param name="analogModule">The analog module.</param>
        /// <remarks>SettingsService doesn't save these settings, so it can't restore these settings.</remarks>
        public void LoadNonStoredSettings(AnalogModule analogModule)
        {
            // This is the subset of LoadAllSettings that SettingsService does not persist. If a
            // new setting is also left out of SettingsService, add it here as well as in
            // LoadAllSettings, or it will be lost when settings are restored.
            analogModule.SetSetting("LevelClearDelay", LevelClearDelay, true);
            analogModule.SetSetting("LeftLevelThreshold", LeftLevelThreshold, true);
            analogModule.SetSetting("RightLevelThreshold", RightLevelThreshold, true);
            analogModule.SetSetting("LevelTripTrigger", LevelTripTrigger, true);
            analogModule.SetSetting("LevelCloseThreshold", LevelCloseThreshold, true);
            analogModule.SetSetting("HopperDelay", HopperDelay, true);
            analogModule.SetSetting("WeightHoldOffTime", WeightHoldOffTime, true);
        }

        #endregion

    }
}
