#region

using System;
using System.IO;
using System.Xml.Serialization;
using ELBELIA.Devices.HM800.Modules;
using ELBELIA.Devices.HM800.Modules.Actuators;


#endregion

namespace ELBELIA.Devices.HM800
{
    /// <summary>
    /// Serialized file for DspSettings
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "DspSettings", Namespace = "urn:juniper:alta:dspsettings", IsNullable = false)]
    public class DspSettings
    {
        /// <summary>
        /// Used to serialize the DspSettings object
        /// </summary>
        public DspSettings()
        {
            // Default initialization for settings that aren't supported by previous versions of this class.
            DiagnosticsWeightStreamingRate = DspStreamingRate.ThreeHertz;
            // XmlSerializer runs this constructor and then overwrites only the elements present in
            // the file. A file written before these rates existed therefore loads with three hertz
            // for diagnostics and two hertz for collection, not with the enum's zero value.
            CollectionWeightStreamingRate = DspStreamingRate.TwoHertz;
        }

        /// <summary>
        /// The streaming rate for the collection weight.
        /// </summary>
        public DspStreamingRate CollectionWeightStreamingRate { get; set; }

        /// <summary>
        /// The load cell conversion coefficient
        /// </summary>
        public double ConversionMultiplier { get; set; }

        /// <summary>
        /// The streaming rate for the diagnostics weight.
        /// </summary>
        public DspStreamingRate DiagnosticsWeightStreamingRate { get; set; }

        /// <summary>
        /// The load cell tare voltage
        /// </summary>
        public double LoadCellTareVoltage { get; set; }

        /// <summary>
        /// Backward compatibility.
        /// </summary>
        public bool SlopeAndMotionCompensationEnabled { get; set; }

        /// <summary>
        /// Used for calculations relative to the test weight - required for determining if the cup is underfilled.
        /// </summary>
        public double TestWeightChamberVolume { get; set; }

        /// <summary>
        /// The warning threshold used to determine if the cup has been contaminated.
        /// </summary>
        public double TestWeightTareWarning { get; set; }

        /// <summary>
        /// The current q-tare value used for the test weight.
        /// </summary>
        public double TestWeightQTare { get; set; }

        #region ACTUATORS

        /// <summary>
        /// The amount of time an actuator takes to close.
        /// </summary>
        public int Actuator1CloseTransitionTime { get; set; }

        /// <summary>
        /// Indicates that the wait for the limit switch on open if it's enabled.
        /// </summary>
        public bool Actuator1LimitSwitchOnOpen { get; set; }

        /// <summary>
        /// Indicates that the wait for the limit switch on close if it's enabled.
        /// </summary>
        public bool Actuator1LimitSwitchOnClose { get; set; }

        /// <summary>
        /// The amount of time to wait after the actuator is opened.
        /// </summary>
        public int Actuator1OpenStateTime { get; set; }

        /// <summary>
        /// The amount of time an actuator takes to open.
        /// </summary>
        public int Actuator1OpenTransitionTime { get; set; }

        /// <summary>
        /// The type of actuator.
        /// </summary>
        public ActuatorType Actuator1Type { get; set; }

        /// <summary>
        /// The amount of time an actuator takes to close.
        /// </summary>
        public int Actuator2CloseTransitionTime { get; set; }

        /// <summary>
        /// Indicates that the wait for the limit switch on open if it's enabled.
        /// </summary>
        public bool Actuator2LimitSwitchOnOpen { get; set; }

        /// <summary>
        /// Indicates that the wait for the limit switch on close if it's enabled.
        /// </summary>
        public bool Actuator2LimitSwitchOnClose { get; set; }

        /// <summary>
        /// The amount of time to wait after the actuator is opened.
        /// </summary>
        public int Actuator2OpenStateTime { get; set; }

        /// <summary>
        /// The amount of time an actuator takes to open.
        /// </summary>
        public int Actuator2OpenTransitionTime { get; set; }

        /// <summary>
        /// The type of actuator.
        /// </summary>
        public ActuatorType Actuator2Type { get; set; }

        /// <summary>
        /// The amount of time an actuator takes to close.
        /// </summary>
        public int Actuator3CloseTransitionTime { get; set; }

        /// <summary>
        /// Indicates that the wait for the limit switch on open if it's enabled.
        /// </summary>
        public bool Actuator3LimitSwitchOnOpen { get; set; }

        /// <summary>
        /// Indicates that the wait for the limit switch on close if it's enabled.
        /// </summary>
        public bool Actuator3LimitSwitchOnClose { get; set; }

        /// <summary>
        /// The amount of time to wait after the actuator is opened.
        /// </summary>
        public int Actuator3OpenStateTime { get; set; }

        /// <summary>
        /// The amount of time an actuator takes to open.
        /// </summary>
        public int Actuator3OpenTransitionTime { get; set; }

        /// <summary>
        /// The type of actuator.
        /// </summary>
        public ActuatorType Actuator3Type { get; set; }

        /// <summary>
        /// The amount of time an actuator takes to close.
        /// </summary>
        public int Actuator4CloseTransitionTime { get; set; }

        /// <summary>
        /// Indicates that the wait for the limit switch on open if it's enabled.
        /// </summary>
        public bool Actuator4LimitSwitchOnOpen { get; set; }

        /// <summary>
        /// Indicates that the wait for the limit switch on close if it's enabled.
        /// </summary>
        public bool Actuator4LimitSwitchOnClose { get; set; }

        /// <summary>
        /// The amount of time to wait after the actuator is opened.
        /// </summary>
        public int Actuator4OpenStateTime { get; set; }

        /// <summary>
        /// The amount of time an actuator takes to open.
        /// </summary>
        public int Actuator4OpenTransitionTime { get; set; }

        /// <summary>
        /// The type of actuator.
        /// </summary>
        public ActuatorType Actuator4Type { get; set; }

        /// <summary>
        /// The amount of time an actuator takes to close.
        /// </summary>
        public int Actuator5CloseTransitionTime { get; set; }

        /// <summary>
        /// Indicates that the wait for the limit switch on open if it's enabled.
        /// </summary>
        public bool Actuator5LimitSwitchOnOpen { get; set; }

        /// <summary>
        /// Indicates that the wait for the limit switch on close if it's enabled.
        /// </summary>
        public bool Actuator5LimitSwitchOnClose { get; set; }

        /// <summary>
        /// The amount of time to wait after the actuator is opened.
        /// </summary>
        public int Actuator5OpenStateTime { get; set; }

        /// <summary>
        /// The amount of time an actuator takes to open.
        /// </summary>
        public int Actuator5OpenTransitionTime { get; set; }

        /// <summary>
        /// The type of actuator.
        /// </summary>
        public ActuatorType Actuator5Type { get; set; }

        /// <summary>
        /// The amount of time an actuator takes to close.
        /// </summary>
        public int Actuator6CloseTransitionTime { get; set; }

        /// <summary>
        /// Indicates that the wait for the limit switch on open if it's enabled.
        /// </summary>
        public bool Actuator6LimitSwitchOnOpen { get; set; }

        /// <summary>
        /// Indicates that the wait for the limit switch on close if it's enabled.
        /// </summary>
        public bool Actuator6LimitSwitchOnClose { get; set; }

        /// <summary>
        /// The amount of time to wait after the actuator is opened.
        /// </summary>
        public int Actuator6OpenStateTime { get; set; }

        /// <summary>
        /// The amount of time an actuator takes to open.
        /// </summary>
        public int Actuator6OpenTransitionTime { get; set; }

        /// <summary>
        /// The type of actuator.
        /// </summary>
        public ActuatorType Actuator6Type { get; set; }

        #endregion

        /// <summary>
        /// Reads the specified xml file and converts it into a DspSettings object
        /// </summary>
        /// <param name="filePath">The file path to a valid DspSettings xml file.</param>
        /// <returns>Returns the DspSettings represented by the specified file</returns>
        public static DspSettings Deserialize(string filePath)
        {
            // FileMode.Open throws if the file does not exist. FileShare.Read lets other readers
            // open the file at the same time but keeps writers out until the stream is disposed.
            using(Stream reader = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            { 
                // The serializer for this type is built from the type alone, and the framework
                // reuses its generated code for later calls with the same type.
                XmlSerializer serializer = new XmlSerializer(typeof(DspSettings));
                // The root element must be DspSettings in the urn:juniper:alta:dspsettings
                // namespace, or the serializer throws InvalidOperationException. Unknown elements
                // are ignored and missing ones keep the constructor values.
                return (DspSettings)serializer.Deserialize(reader);
            }
        }

        /// <summary>
        /// Gets the DSP settings from the specified dsp module.
        /// </summary>
        /// <param name="dspModule">The dsp module.</param>
        /// <returns>The DspSettings object.</returns>
        public static DspSettings GetSettingsFromModule(DspModule dspModule)
        {
            // The streaming rates are copied too, so they replace the constructor defaults with
            // what the module currently reports.
            DspSettings settings = new DspSettings
            {
                TestWeightChamberVolume = dspModule.TestWeightCupVolume,
                ConversionMultiplier = dspModule.TestWeightLoadCellCoefficient,
                SlopeAndMotionCompensationEnabled = dspModule.TestWeightSlopeAndMotionCompensationEnabled,
                LoadCellTareVoltage = dspModule.TestWeightLoadCellTareVoltage,
                TestWeightTareWarning = dspModule.TestWeightTareWarning,
                DiagnosticsWeightStreamingRate = dspModule.DiagnosticsWeightStreamingRate,
                CollectionWeightStreamingRate = dspModule.CollectionWeightStreamingRate,
                TestWeightQTare = dspModule.TestWeightQTare
            };

            // Actuators are read in groups. Actuator 2 is read whenever actuator 1 exists, and
            // actuator 4 whenever actuator 3 exists; actuator 5 is read whenever it exists.
            if (dspModule.DspActuator1 != null)
            {
                settings.Actuator1CloseTransitionTime = dspModule.DspActuator1.CloseTransitionTime;
                settings.Actuator1LimitSwitchOnClose = dspModule.DspActuator1.LimitSwitchOnClose;
                settings.Actuator1LimitSwitchOnOpen = dspModule.DspActuator1.LimitSwitchOnOpen;
                settings.Actuator1OpenStateTime = dspModule.DspActuator1.OpenStateTime;
                settings.Actuator1OpenTransitionTime = dspModule.DspActuator1.OpenTransitionTime;
                settings.Actuator1Type = dspModule.DspActuator1.ActuatorType;

                // Actuator 2 has no presence check of its own here; it relies on being in the same
                // group as actuator 1.
                settings.Actuator2CloseTransitionTime = dspModule.DspActuator2.CloseTransitionTime;
                settings.Actuator2LimitSwitchOnClose = dspModule.DspActuator2.LimitSwitchOnClose;
                settings.Actuator2LimitSwitchOnOpen = dspModule.DspActuator2.LimitSwitchOnOpen;
                settings.Actuator2OpenStateTime = dspModule.DspActuator2.OpenStateTime;
                settings.Actuator2OpenTransitionTime = dspModule.DspActuator2.OpenTransitionTime;
                settings.Actuator2Type = dspModule.DspActuator2.ActuatorType;
            }

            if (dspModule.DspActuator3 != null)
            {
                settings.Actuator3CloseTransitionTime = dspModule.DspActuator3.CloseTransitionTime;
                settings.Actuator3LimitSwitchOnClose = dspModule.DspActuator3.LimitSwitchOnClose;
                settings.Actuator3LimitSwitchOnOpen = dspModule.DspActuator3.LimitSwitchOnOpen;
                settings.Actuator3OpenStateTime = dspModule.DspActuator3.OpenStateTime;
                settings.Actuator3OpenTransitionTime = dspModule.DspActuator3.OpenTransitionTime;
                settings.Actuator3Type = dspModule.DspActuator3.ActuatorType;

                settings.Actuator4CloseTransitionTime = dspModule.DspActuator4.CloseTransitionTime;
                settings.Actuator4LimitSwitchOnClose = dspModule.DspActuator4.LimitSwitchOnClose;
                settings.Actuator4LimitSwitchOnOpen = dspModule.DspActuator4.LimitSwitchOnOpen;
                settings.Actuator4OpenStateTime = dspModule.DspActuator4.OpenStateTime;
                settings.Actuator4OpenTransitionTime = dspModule.DspActuator4.OpenTransitionTime;
                settings.Actuator4Type = dspModule.DspActuator4.ActuatorType;
            }

            if (dspModule.DspActuator5 != null)
            {
                settings.Actuator5CloseTransitionTime = dspModule.DspActuator5.CloseTransitionTime;
                settings.Actuator5LimitSwitchOnClose = dspModule.DspActuator5.LimitSwitchOnClose;
                settings.Actuator5LimitSwitchOnOpen = dspModule.DspActuator5.LimitSwitchOnOpen;
                settings.Actuator5OpenStateTime = dspModule.DspActuator5.OpenStateTime;
                settings.Actuator5OpenTransitionTime = dspModule.DspActuator5.OpenTransitionTime;
                settings.Actuator5Type = dspModule.DspActuator5.ActuatorType;
            }

            // Any actuator field not filled above keeps its default: zero times, false
            // limit-switch flags and the default ActuatorType.
            return settings;
        }

        /// <summary>
        /// Serializes the specified DSPSettings into the specified file.
        /// </summary>
        /// <param name="filePath">Path to destination file</param>
        /// <param name="dspSettings">DSPSettings to serialize</param>
        /// <exception cref="ArgumentNullException">Thrown when the specified filePath is null or empty</exception>
        public static void Serialize(string filePath, DspSettings dspSettings)
        {
            // An empty path is rejected with ArgumentNullException as well, so callers see the
            // same exception type for null and empty.
            if (string.IsNullOrEmpty(filePath))
                throw new ArgumentNullException("filePath");

            // FileMode.Create truncates an existing file before writing. If serialization throws,
            // the file keeps whatever was written up to that point.
            using (Stream writer = new FileStream(filePath, FileMode.Create))
            {
                // The empty prefix makes this namespace the default xmlns, so elements are written
                // without a prefix. It must match the XmlRoot namespace or Deserialize cannot read
                // the file back.
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                ns.Add("", "urn:juniper:alta:dspsettings");

                XmlSerializer serializer = new XmlSerializer(typeof(DspSettings));
                serializer.Serialize(writer, dspSettings, ns);
            }
        }

        /// <summary>
        /// Object.Equals returns true when both sides are null and false when only one side is
        /// null. Otherwise it calls the virtual Equals below, so the operator never throws on null.
        /// </summary>
        public static bool operator ==(DspSettings left, DspSettings right)
        {
            return Object.Equals(left, right);
        }

        public static bool operator !=(DspSettings left, DspSettings right)
        {
            return !Object.Equals(left, right);
        }

        /// <summary>
        /// Determines whether the specified <see cref="object" /> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
        /// <returns><see langword="true" /> if the specified <see cref="object" /> is equal to this instance; otherwise, <see langword="false" />.</returns>
        public override bool Equals(object obj)
        {
            if(obj == null)
                return false;
            if(ReferenceEquals(this, obj))
                return true;
            // The type must match exactly, so an instance of a derived class never compares equal
            // to a DspSettings.
            if(obj.GetType() != typeof(DspSettings))
                return false;
            return Equals((DspSettings)obj);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode()
        {
            // The arithmetic is unchecked, so the multiply by 397 wraps on overflow instead of
            // throwing. For example, a first value of 1 becomes 397 before the next field is XORed
            // in.
            unchecked
            {
                // Only the five fields that Equals compares feed the hash. The streaming rates,
                // TestWeightQTare and the actuator fields affect neither equality nor the hash.
                int result = SlopeAndMotionCompensationEnabled.GetHashCode();
                result = (result * 397) ^ ConversionMultiplier.GetHashCode();
                result = (result * 397) ^ TestWeightChamberVolume.GetHashCode();
                result = (result * 397) ^ LoadCellTareVoltage.GetHashCode();
                result = (result * 397) ^ TestWeightTareWarning.GetHashCode();

                return result;
            }
        }

        /// <summary>
        /// The two instances are equal when the compensation flag and four doubles match. The first
        /// three doubles use double.Equals; the tare warning uses a difference smaller than
        /// Double.Epsilon.
        /// </summary>
        public bool Equals(DspSettings other)
        {
            if(ReferenceEquals(other, null))
                return false;
            // The checks are nested, so the first mismatch falls through to the final return
            // false.
            if(other.SlopeAndMotionCompensationEnabled.Equals(SlopeAndMotionCompensationEnabled))
                if(other.ConversionMultiplier.Equals(ConversionMultiplier))
                    if(other.TestWeightChamberVolume.Equals(TestWeightChamberVolume))
                        if(other.LoadCellTareVoltage.Equals(LoadCellTareVoltage))
                            return Math.Abs(other.TestWeightTareWarning - TestWeightTareWarning) < Double.Epsilon;
            return false;
        }

        /// <summary>
        /// Loads all settings.
        /// </summary>
        /// <param name="dspModule">The dsp module.</param>
        public void LoadAllSettings(DspModule dspModule)
        {
            // The setting names are string literals and must match the module's setting names.
            // Only the compensation flag uses nameof, so renaming that property breaks the build
            // instead of the lookup.
            dspModule.SetSetting("TestWeightCupVolume", TestWeightChamberVolume, true);
            dspModule.SetSetting("TestWeightLoadCellCoefficient", ConversionMultiplier, true);
            dspModule.SetSetting(nameof(DspModule.TestWeightSlopeAndMotionCompensationEnabled), SlopeAndMotionCompensationEnabled, true);
            dspModule.SetSetting("TestWeightLoadCellTareVoltage", LoadCellTareVoltage, true);
            dspModule.SetSetting("TestWeightTareWarning", TestWeightTareWarning, true);
            dspModule.SetSetting("DiagnosticsWeightStreamingRate", DiagnosticsWeightStreamingRate, true);
            dspModule.SetSetting("CollectionWeightStreamingRate", CollectionWeightStreamingRate, true);
            dspModule.SetSetting("TestWeightQTare", TestWeightQTare, true);

            // Each actuator is pushed only if the module has it, and each one is checked on its
            // own, unlike the grouped reads in GetSettingsFromModule.
            if (dspModule.DspActuator1 != null)
            {
                // The open state time is keyed by a name on Actuator, while the others are keyed
                // on GateActuator.
                dspModule.DspActuator1.SetSetting(GateActuator.CloseTransitionTimePropertyName, Actuator1CloseTransitionTime, true);
                dspModule.DspActuator1.SetSetting(Actuator.OpenStateTimePropertyName, Actuator1OpenStateTime, true);
                dspModule.DspActuator1.SetSetting(GateActuator.OpenTransitionTimePropertyName, Actuator1OpenTransitionTime, true);
                dspModule.DspActuator1.SetSetting(GateActuator.ActuatorTypePropertyName, Actuator1Type, true);
                dspModule.DspActuator1.SetSetting(GateActuator.LimitSwitchOnClosePropertyName, Actuator1LimitSwitchOnClose, true);
                dspModule.DspActuator1.SetSetting(GateActuator.LimitSwitchOnOpenPropertyName, Actuator1LimitSwitchOnOpen, true);
            }

            if (dspModule.DspActuator2 != null)
            {
                dspModule.DspActuator2.SetSetting(GateActuator.CloseTransitionTimePropertyName, Actuator2CloseTransitionTime, true);
                dspModule.DspActuator2.SetSetting(Actuator.OpenStateTimePropertyName, Actuator2OpenStateTime, true);
                dspModule.DspActuator2.SetSetting(GateActuator.OpenTransitionTimePropertyName, Actuator2OpenTransitionTime, true);
                dspModule.DspActuator2.SetSetting(GateActuator.ActuatorTypePropertyName, Actuator2Type, true);
                dspModule.DspActuator2.SetSetting(GateActuator.LimitSwitchOnClosePropertyName, Actuator2LimitSwitchOnClose, true);
                dspModule.DspActuator2.SetSetting(GateActuator.LimitSwitchOnOpenPropertyName, Actuator2LimitSwitchOnOpen, true);
            }

            if (dspModule.DspActuator3 != null)
            {
                dspModule.DspActuator3.SetSetting(GateActuator.CloseTransitionTimePropertyName, Actuator3CloseTransitionTime, true);
                dspModule.DspActuator3.SetSetting(Actuator.OpenStateTimePropertyName, Actuator3OpenStateTime, true);
                dspModule.DspActuator3.SetSetting(GateActuator.OpenTransitionTimePropertyName, Actuator3OpenTransitionTime, true);
                dspModule.DspActuator3.SetSetting(GateActuator.ActuatorTypePropertyName, Actuator3Type, true);
                dspModule.DspActuator3.SetSetting(GateActuator.LimitSwitchOnClosePropertyName, Actuator3LimitSwitchOnClose, true);
                dspModule.DspActuator3.SetSetting(GateActuator.LimitSwitchOnOpenPropertyName, Actuator3LimitSwitchOnOpen, true);
            }

            if (dspModule.DspActuator4 != null)
            {
                dspModule.DspActuator4.SetSetting(GateActuator.CloseTransitionTimePropertyName, Actuator4CloseTransitionTime, true);
                dspModule.DspActuator4.SetSetting(Actuator.OpenStateTimePropertyName, Actuator4OpenStateTime, true);
                dspModule.DspActuator4.SetSetting(GateActuator.OpenTransitionTimePropertyName, Actuator4OpenTransitionTime, true);
                dspModule.DspActuator4.SetSetting(GateActuator.ActuatorTypePropertyName, Actuator4Type, true);
                dspModule.DspActuator4.SetSetting(GateActuator.LimitSwitchOnClosePropertyName, Actuator4LimitSwitchOnClose, true);
                dspModule.DspActuator4.SetSetting(GateActuator.LimitSwitchOnOpenPropertyName, Actuator4LimitSwitchOnOpen, true);
            }

            if (dspModule.DspActuator5 != null)
            {
                dspModule.DspActuator5.SetSetting(GateActuator.CloseTransitionTimePropertyName, Actuator5CloseTransitionTime, true);
                dspModule.DspActuator5.SetSetting(Actuator.OpenStateTimePropertyName, Actuator5OpenStateTime, true);
                dspModule.DspActuator5.SetSetting(GateActuator.OpenTransitionTimePropertyName, Actuator5OpenTransitionTime, true);
                dspModule.DspActuator5.SetSetting(GateActuator.ActuatorTypePropertyName, Actuator5Type, true);
                dspModule.DspActuator5.SetSetting(GateActuator.LimitSwitchOnClosePropertyName, Actuator5LimitSwitchOnClose, true);
                dspModule.DspActuator5.SetSetting(GateActuator.LimitSwitchOnOpenPropertyName, Actuator5LimitSwitchOnOpen, true);
            }
        }

        /// <summary>
        /// Loads the non-stored settings into the DSP module. This is required after the DSP reboots.
        /// </summary>
        /// <param name="dspModule">The DSP module.</param>
        public void LoadNonStoredSettings(DspModule dspModule)
        {
            // Only the two streaming rates are sent again here; per the summary these are the
            // values the DSP does not keep across a reboot.
            dspModule.SetSetting("DiagnosticsWeightStreamingRate", DiagnosticsWeightStreamingRate, true);
            dspModule.SetSetting("CollectionWeightStreamingRate", CollectionWeightStreamingRate, true);
        }

    }

    /// <summary>
    /// Serialized file for BDSSettings
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "BDSSettings", Namespace = "urn:juniper:alta:bdssettings", IsNullable = false)]
    public class BDSSettings
    {
        /// <summary>
        /// Backward compatibility.
        /// </summary>
        public bool SlopeAndMotionCompensationEnabled { get; set; }

        /// <summary>
        /// Gets or sets the slope and motion tare voltage.
        /// </summary>
        public double SlopeAndMotionTareVoltage { get; set; }

        /// <summary>
        /// The load cell conversion coefficient
        /// </summary>
        public double ConversionMultiplier { get; set; }

        /// <summary>
        /// The volume of the sample cup.
        /// </summary>
        public double CupSampleVolume { get; set; }

        /// <summary>
        /// The length of a single cycle of the vibrate movement.
        /// </summary>
        public int CupVibrationCyclePeriod { get; set; }

        /// <summary>
        /// Total time to vibrate the cup.
        /// </summary>
        public int CupVibrationDuration { get; set; }

        /// <summary>
        /// Time to wait before closing the chamber door
        /// </summary>
        public int DumpReturnDelay { get; set; }

        /// <summary>
        /// The load cell tare voltage
        /// </summary>
        public double LoadCellTareVoltage { get; set; }

        /// <summary>
        /// Amount of time to wait after measuring the stabilized weight
        /// </summary>
        public int SettleTime { get; set; }

        /// <summary>
        /// Amount of time to collect measurements for the weight
        /// </summary>
        public int WeighTime { get; set; }

        /// <summary>
        /// Amount of time before the wiper returns to the idle position
        /// </summary>
        public int WiperReturnDelay { get; set; }

        /// <summary>
        /// Amount of time to wait before moving the wiper.
        /// </summary>
        public int WiperStartDelay { get; set; }

        /// <summary>
        /// Gets or sets the test weight tare warning.
        /// </summary>
        /// <value>The test weight tare warning.</value>
        public double TestWeightTareWarning { get; set; }

        /// <summary>
        /// Reads the specified xml file and converts it into an BDSSettings object
        /// </summary>
        /// <param name="filePath">Valid file path to BDSSettings xml file</param>
        /// <returns>Returns a BDSSettings version of the xml file specified</returns>
        public static BDSSettings Deserialize(string filePath)
        {
            // This opens the file the same way as DspSettings.Deserialize: the file must exist,
            // and other readers may share it while it is open.
            using (Stream reader = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(BDSSettings));
                // The root must be BDSSettings in the urn:juniper:alta:bdssettings namespace. This
                // class has no constructor defaults, so missing elements load as zero or false.
                return (BDSSettings)serializer.Deserialize(reader);
            }
        }

        /// <summary>
        /// This copies every field from the module. SlopeAndMotionTareVoltage is taken from
        /// SlopeAndMotion1GVoltage, the same source that LoadAllSettings writes back.
        /// </summary>
        public static BDSSettings GetSettingsFromModule(BDSModule bdsModule)
        {
            BDSSettings settings = new BDSSettings
                      {
                          CupSampleVolume = bdsModule.CupVolume,
                          ConversionMultiplier = bdsModule.LoadCellCoefficient,
                          SlopeAndMotionCompensationEnabled = bdsModule.SlopeAndMotionCompensationEnabled,
                          CupVibrationDuration = bdsModule.CupVibrationDuration,
                          CupVibrationCyclePeriod = bdsModule.CupVibrationCyclePeriod,
                          WiperStartDelay = bdsModule.WiperStartDelay,
                          WiperReturnDelay = bdsModule.WiperReturnDelay,
                          SettleTime = bdsModule.SettleTime,
                          WeighTime = bdsModule.WeighTime,
                          DumpReturnDelay = bdsModule.DumpReturnDelay,
                          LoadCellTareVoltage = bdsModule.LoadCellTareVoltage,
                          SlopeAndMotionTareVoltage = bdsModule.SlopeAndMotion1GVoltage,
                          TestWeightTareWarning = bdsModule.TestWeightTareWarning
                      };

            return settings;
        }

        /// <summary>
        /// Serializes the specified BDSSettings into the specified file.
        /// </summary>
        /// <param name="filePath">Path to destination file</param>
        /// <param name="bdsSettings">BDSSettings to serialize</param>
        /// <exception cref="ArgumentNullException">Thrown when the specified filePath is null or empty</exception>
        public static void Serialize(string filePath, BDSSettings bdsSettings)
        {
            if (string.IsNullOrEmpty(filePath))
                throw new ArgumentNullException("filePath");

            // An existing file is truncated. Because the prefix below is empty, the namespace is
            // written as the default xmlns.
            using (Stream writer = new FileStream(filePath, FileMode.Create))
            {
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                ns.Add("", "urn:juniper:alta:bdssettings");

                XmlSerializer serializer = new XmlSerializer(typeof(BDSSettings));
                serializer.Serialize(writer, bdsSettings, ns);
            }
        }

        /// <summary>
        /// Null-safe in the same way as the DspSettings operators: null equals null and never
        /// equals an instance.
        /// </summary>
        public static bool operator ==(BDSSettings left, BDSSettings right)
        {
            return Object.Equals(left, right);
        }

        public static bool operator !=(BDSSettings left, BDSSettings right)
        {
            return !Object.Equals(left, right);
        }

        /// <summary>
        /// Determines whether the specified <see cref="object" /> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
        /// <returns><see langword="true" /> if the specified <see cref="object" /> is equal to this instance; otherwise, <see langword="false" />.</returns>
        public override bool Equals(object obj)
        {
            if(obj == null)
                return false;

            if(ReferenceEquals(this, obj))
                return true;

            if(obj.GetType() != typeof(BDSSettings))
                return false;

            return Equals((BDSSettings)obj);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode()
        {
            unchecked
            {
                // Unlike DspSettings, all thirteen fields feed the hash. The int fields are XORed
                // in directly, with no GetHashCode call.
                int result = SlopeAndMotionCompensationEnabled.GetHashCode();
                result = (result * 397) ^ SlopeAndMotionTareVoltage.GetHashCode();
                result = (result * 397) ^ ConversionMultiplier.GetHashCode();
                result = (result * 397) ^ CupSampleVolume.GetHashCode();
                result = (result * 397) ^ CupVibrationDuration;
                result = (result * 397) ^ CupVibrationCyclePeriod;
                result = (result * 397) ^ DumpReturnDelay;
                result = (result * 397) ^ LoadCellTareVoltage.GetHashCode();
                result = (result * 397) ^ SettleTime;
                result = (result * 397) ^ WeighTime;
                result = (result * 397) ^ WiperReturnDelay;
                result = (result * 397) ^ WiperStartDelay;
                result = (result * 397) ^ TestWeightTareWarning.GetHashCode();

                return result;
            }
        }

        public bool Equals(BDSSettings other)
        {
            if(ReferenceEquals(other, null))
                return false;
            // Same-instance shortcut; it also skips the Epsilon comparison at the end.
            if(ReferenceEquals(this, other))
                return true;
            // Every field must match. Doubles use double.Equals, ints use ==, and the tare warning
            // uses a difference smaller than Double.Epsilon.
            if(other.SlopeAndMotionCompensationEnabled.Equals(SlopeAndMotionCompensationEnabled))
                if(other.SlopeAndMotionTareVoltage.Equals(SlopeAndMotionTareVoltage))
                    if(other.ConversionMultiplier.Equals(ConversionMultiplier))
                        if(other.CupSampleVolume.Equals(CupSampleVolume))
                            if(other.CupVibrationDuration == CupVibrationDuration)
                                if(other.CupVibrationCyclePeriod == CupVibrationCyclePeriod)
                                    if(other.DumpReturnDelay == DumpReturnDelay)
                                        if(other.LoadCellTareVoltage.Equals(LoadCellTareVoltage))
                                            if(other.SettleTime == SettleTime)
                                                if(other.WeighTime == WeighTime)
                                                    if(other.WiperReturnDelay == WiperReturnDelay)
                                                        if(other.WiperStartDelay == WiperStartDelay)
                                                            return Math.Abs(other.TestWeightTareWarning - TestWeightTareWarning) < Double.Epsilon;
            return false;
        }

        /// <summary>
        /// Loads all settings.
        /// </summary>
        /// <param name="bdsModule">The bds module.</param>
        public void LoadAllSettings(BDSModule bdsModule)
        {
            // The module setting names carry a BDS prefix and differ from the property names here.
            // For example, CupSampleVolume goes to BDSCupVolume and SlopeAndMotionTareVoltage goes
            // to BDSSlopeAndMotion1GVoltage.
            bdsModule.SetSetting("BDSCupVolume", CupSampleVolume, true);
            bdsModule.SetSetting("BDSLoadCellCoefficient", ConversionMultiplier, true);
            bdsModule.SetSetting("BDSSlopeAndMotionCompensationEnabled", SlopeAndMotionCompensationEnabled, true);
            bdsModule.SetSetting("BDSCupVibrationDuration", CupVibrationDuration, true);
            bdsModule.SetSetting("BDSCupVibrationCyclePeriod", CupVibrationCyclePeriod, true);
            bdsModule.SetSetting("BDSWiperStartDelay", WiperStartDelay, true);
            bdsModule.SetSetting("BDSWiperReturnDelay", WiperReturnDelay, true);
            bdsModule.SetSetting("BDSSettleTime", SettleTime, true);
            bdsModule.SetSetting("BDSWeighTime", WeighTime, true);
            bdsModule.SetSetting("BDSDumpReturnDelay", DumpReturnDelay, true);
            bdsModule.SetSetting("BDSLoadCellTareVoltage", LoadCellTareVoltage, true);
            bdsModule.SetSetting("BDSSlopeAndMotion1GVoltage", SlopeAndMotionTareVoltage, true);
            bdsModule.SetSetting("BDSTestWeightTareWarning", TestWeightTareWarning, true);
            // This must stay after the DumpReturnDelay setting above. The cup actuator's open
            // state time is taken from the module's dump return delay, not from a field of this
            // class.
            bdsModule.CupActuator.OpenStateTime = bdsModule.DumpReturnDelay;
        }

        /// <summary>
        /// Loads the non-stored settings into the BDS module. This is required after the BDS reboots.
        /// </summary>
        /// <param name="bdsModule">The BDS module.</param>
        public void LoadNonStoredSettings(BDSModule bdsModule)
        {
        }
    }

    /// <summary>
    /// Simple class to store the settings of a gate actuator.
    /// </summary>
    public class GateActuatorSettings
    {
        /// <summary>
        /// Per-actuator copy of the gate timing. This type has no XmlRoot and no equality members,
        /// unlike the classes above.
        /// </summary>
        public int ActuatorCloseTransitionTime { get; set; }

        public bool ActuatorLimitSwitchOnOpen { get; set; }

        public bool ActuatorLimitSwitchOnClose { get; set; }

        public int ActuatorOpenStateTime { get; set; }

        public int ActuatorOpenTransitionTime { get; set; }

        public ActuatorType ActuatorType { get; set; }

        /// <summary>
        /// Filled by Create, but LoadActuatorSettings never writes it back to the actuator.
        /// </summary>
        public int AbsoluteActuatorNumber { get; set; }

        /// <summary>
        /// This uses TrySetPropertyValue, not SetSetting, and passes no flag. The six values are
        /// written one by one in this order.
        /// </summary>
        public void LoadActuatorSettings(GateActuator gateActuator)
        {
            gateActuator.TrySetPropertyValue(Actuator.OpenStateTimePropertyName, ActuatorOpenStateTime);
            gateActuator.TrySetPropertyValue(GateActuator.OpenTransitionTimePropertyName, ActuatorOpenTransitionTime);
            gateActuator.TrySetPropertyValue(GateActuator.CloseTransitionTimePropertyName, ActuatorCloseTransitionTime);
            gateActuator.TrySetPropertyValue(GateActuator.ActuatorTypePropertyName, ActuatorType);
            gateActuator.TrySetPropertyValue(GateActuator.LimitSwitchOnClosePropertyName, ActuatorLimitSwitchOnClose);
            gateActuator.TrySetPropertyValue(GateActuator.LimitSwitchOnOpenPropertyName, ActuatorLimitSwitchOnOpen);
        }

        /// <summary>
        /// Takes a snapshot of the actuator's current values, including its AbsoluteActuatorNumber,
        /// so later changes to the actuator do not change these settings.
        /// </summary>
        public static GateActuatorSettings Create(GateActuator actuator)
        {
            GateActuatorSettings settings = new GateActuatorSettings
            {
                ActuatorCloseTransitionTime = actuator.CloseTransitionTime,
                ActuatorLimitSwitchOnOpen = actuator.LimitSwitchOnOpen,
                ActuatorType = actuator.ActuatorType,
                ActuatorOpenTransitionTime = actuator.OpenTransitionTime,
                ActuatorOpenStateTime = actuator.OpenStateTime,
                ActuatorLimitSwitchOnClose = actuator.LimitSwitchOnClose,
                AbsoluteActuatorNumber = actuator.AbsoluteActuatorNumber
            };

            return settings;
        }
    }
}
