using System;
using System.IO;
using System.Linq.Expressions;
using JS.Common.Extensions;
using System.Xml.Serialization;

namespace ELBELIA.Devices.HM800
{
	[Serializable]
	[XmlRoot(ElementName = "HM800Settings", Namespace = "urn:juniper:alta:hm800settings", IsNullable = false)]
	public class HM800Settings
	{
		/// <summary>
		/// Defaults that apply when a profile omits these elements, because XmlSerializer runs this
		/// constructor before reading the file. A profile saved from a device that is not a
		/// weight-level device still writes TripWeightThreshold and WeightTripEnabled, so those
		/// saved values replace these defaults on load.
		/// </summary>
		public HM800Settings()
		{
			PrinterEnabled = true;
			TripWeightThreshold = 11339.8;
			WeightTripEnabled = true;
		}

		public ActuatorSettings Actuator1Settings { get; set; }

		public ActuatorSettings Actuator2Settings { get; set; }

		public AnalogSettings AnalogSettings { get; set; }

		public bool AutoTareWeight { get; set; }

		public BDSSettings BDSSettings { get; set; }

		public bool HaltOnLimitSwitchTimeout { get; set; }

		public bool HaltOnTareWarning { get; set; }

		public double MinimumWeightThreshold { get; set; }

		public int ModulePingTimeout { get; set; }

		public string PortName { get; set; }

		public bool PrinterEnabled { get; set; }

		public DspSettings DspSettings { get; set; }

		public DspTiltSettings DspTiltSettings { get; set; }

		public double TripWeightThreshold { get; set; }

		public bool WeightTripEnabled { get; set; }

		public int CyclesPerPlot { get; set; }

		public double SmartFlushPercentage { get; set; }

		public int TotalSubSampleCount { get; set; }

		public int EvacuationTime { get; set; }

		/// <summary>
		/// 	Deserialize the HM800 settings of a given HM800 profile file.
		/// </summary>
		public static HM800Settings Deserialize(string filePath)
		{
			// Opens read-only with FileShare.Read, so other readers can open the same profile at
			// the same time. A missing file throws FileNotFoundException, and malformed XML throws
			// InvalidOperationException from Deserialize.
			using (Stream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				var serializer = new XmlSerializer(typeof(HM800Settings));
				return (HM800Settings) serializer.Deserialize(stream);
			}
		}

		/// <summary>
		/// 	Loads the settings of a <see cref="HM800Device" /> object into an <see cref="HM800Settings" /> instance.
		/// </summary>
		public static HM800Settings GetSettingsFromDevice(HM800Device device)
		{
			// Only the settings common to every HM800Device are copied here. The type checks below
			// add the settings for each subtype, and properties that no check covers keep their
			// constructor defaults or the type defaults.
			var settings = new HM800Settings
			               {
				               HaltOnLimitSwitchTimeout = device.HaltOnLimitSwitchTimeout,
				               HaltOnTareWarning = device.HaltOnTareWarning,
				               MinimumWeightThreshold = device.MinimumWeightThreshold,
				               AnalogSettings = AnalogSettings.GetSettingsFromModule(device.AnalogModule),
				               Actuator1Settings = ActuatorSettings.GetSettingsFromModule(device.ActuatorModule1),
				               Actuator2Settings = ActuatorSettings.GetSettingsFromModule(device.ActuatorModule2),
				               PortName = device.MessageProvider.PortName,
				               ModulePingTimeout = device.ModulePingTimeout,
				               PrinterEnabled = device.PrinterEnabled,
			               };

			// These checks are independent rather than else-if, so a device that derives from
			// several of these types gets every matching group filled in.
			var bdsDevice = device as BDSDevice;
			if (bdsDevice != null)
			{
				settings.BDSSettings = BDSSettings.GetSettingsFromModule(bdsDevice.BDSModule);
			}

			var generic = device as Generic;
			if (generic != null)
			{
				settings.AutoTareWeight = generic.WeightAutoTareEnabled;
			}

			var h2Device = device as H2LegacyDevice;
			if (h2Device != null)
			{
				settings.DspSettings = DspSettings.GetSettingsFromModule(h2Device.DspModule);
				settings.DspTiltSettings = DspTiltSettings.GetSettingsFromModule(h2Device.DspTiltSettingsModule);
				settings.TotalSubSampleCount = h2Device.TotalSubSampleCount;
				settings.EvacuationTime = h2Device.EvacuationTime;
			}

			var h2Mini = device as MiniH2;
			if (h2Mini != null)
			{
				settings.SmartFlushPercentage = h2Mini.SmartFlushPercentage;
			}

			var weightLevelDevice = device as WeightLevelH2Device;
			if (weightLevelDevice != null)
			{
				settings.TripWeightThreshold = weightLevelDevice.TripWeightThreshold;
				// WeightTripEnabled is always written as true for a weight-level device. Its value
				// on the device is not read.
				settings.WeightTripEnabled = true;
			}

			var tripleDevice = device as TripleH2;
			if (tripleDevice != null)
			{
				settings.CyclesPerPlot = tripleDevice.CyclesPerPlot;
			}

			return settings;
		}

		/// <summary>
		/// 	Serializes the <paramref name="hm800Settings" /> to the provided <paramref name="filePath" />.
		/// </summary>
		public static void Serialize(string filePath, HM800Settings hm800Settings)
		{
			// An empty path is rejected with ArgumentNullException as well as a null path.
			if (string.IsNullOrEmpty(filePath))
			{
				throw new ArgumentNullException("filePath");
			}

			// FileMode.Create truncates an existing profile. If serialization fails partway, the
			// file is left partly written.
			using (Stream stream = new FileStream(filePath, FileMode.Create))
			{
				// The prefixes map each nested settings type's XML namespace to a fixed short
				// prefix. The empty prefix makes the HM800 namespace the default, which matches
				// XmlRoot, so elements of the root type are written without a prefix.
				var xmlns = new XmlSerializerNamespaces();
				xmlns.Add("", "urn:juniper:alta:hm800settings");
				xmlns.Add("hmactuator", "urn:juniper:alta:actuatorsettings");
				xmlns.Add("hmanalog", "urn:juniper:alta:analogsettings");
				xmlns.Add("hmbds", "urn:juniper:alta:bdssettings");
				xmlns.Add("hmdsp", "urn:juniper:alta:dspsettings");
				xmlns.Add("hmtilt", "urn:juniper:alta:dsptiltsettings");
				var serializer = new XmlSerializer(typeof(HM800Settings));
				serializer.Serialize(stream, hm800Settings, xmlns);
			}
		}

		/// <summary>
		/// 	Performs an equals comparison of settings for equality.
		/// </summary>
		/// <param name="left">The first element to compare.</param>
		/// <param name="right">The second element to compare.</param>
		/// <returns>True if the elements are equal; False otherwise.</returns>
		public static bool operator ==(HM800Settings left, HM800Settings right)
		{
			return Equals(left, right);
		}

		/// <summary>
		/// 	Performs a boolean not equals comparison of settings for equality.
		/// </summary>
		/// <param name="left">The first element to compare.</param>
		/// <param name="right">The second element to compare.</param>
		/// <returns>True if the elements are not equal; False if they are equal.</returns>
		public static bool operator !=(HM800Settings left, HM800Settings right)
		{
			return !Equals(left, right);
		}

		/// <summary>
		/// 	Performs an object comparison to a <see cref="HM800Settings" /> object.
		/// </summary>
		/// <param name="obj">The object to be checked for equality to this object.</param>
		/// <returns>True if the object is equal to this object; false otherwise.</returns>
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

			// Requires the exact type, so an instance of a derived class never equals a base
			// HM800Settings, even with the same values.
			if (obj.GetType() != typeof(HM800Settings))
			{
				return false;
			}

			return Equals((HM800Settings) obj);
		}

		/// <summary>
		/// 	Gets the hash code of all the equality properties of this object.
		/// </summary>
		/// <returns>A hash code representing the settings.</returns>
		public override int GetHashCode()
		{
			// The hash covers the same three fields that Equals compares, so settings that are
			// equal always hash the same. Overflow from the multiply is intended and wraps in the
			// unchecked block.
			unchecked
			{
				int result = HaltOnLimitSwitchTimeout.GetHashCode();
				result = (result*397) ^ HaltOnTareWarning.GetHashCode();
				result = (result*397) ^ MinimumWeightThreshold.GetHashCode();
				return result;
			}
		}

		/// <summary>
		/// 	Performs an equals comparison of settings for equality.
		/// </summary>
		/// <returns>True if the elements are equal; False otherwise.</returns>
		public bool Equals(HM800Settings other)
		{
			if (ReferenceEquals(null, other))
			{
				return false;
			}

			if (ReferenceEquals(this, other))
			{
				return true;
			}

			// Equality looks only at these three fields. Two settings that differ in ports, module
			// settings or H2 values still compare equal.
			return other.HaltOnLimitSwitchTimeout.Equals(HaltOnLimitSwitchTimeout) &&
			       other.HaltOnTareWarning.Equals(HaltOnTareWarning) &&
			       other.MinimumWeightThreshold.Equals(MinimumWeightThreshold);
		}

		/// <summary>
		/// 	Sets all convertible setting to a given <see cref="HM800Device" /> instance.
		/// </summary>
		public void LoadAllSettings(HM800Device device)
		{
			device.HaltOnLimitSwitchTimeout = HaltOnLimitSwitchTimeout;
			device.HaltOnTareWarning = HaltOnTareWarning;
			// MinimumWeightThreshold goes through SetSetting, while the two halt flags above are
			// plain property assignments.
			device.SetSetting(HM800Device.MinimumWeightThresholdPropertyName, MinimumWeightThreshold, true);
			// An empty or null PortName falls back to "ATO:", which matches the provider's
			// constructor default.
			device.MessageProvider.PortName = string.IsNullOrEmpty(PortName)
				? "ATO:"
				: PortName;

			device.PrinterEnabled = PrinterEnabled;

			// Only device-level values are pushed back here. The analog, actuator, BDS and DSP
			// module settings captured by GetSettingsFromDevice are not applied in this method.
			var generic = device as Generic;
			if (generic != null)
			{
				generic.WeightAutoTareEnabled = AutoTareWeight;
			}

			var h2 = device as H2LegacyDevice;
			if (h2 != null)
			{
				h2.SetSetting(ExpressionExtensions.GetPropertyName(() => h2.TotalSubSampleCount), TotalSubSampleCount, true);
				h2.SetSetting(ExpressionExtensions.GetPropertyName(() => h2.EvacuationTime), EvacuationTime, true);
			}

			var weightLevelDevice = device as WeightLevelH2Device;
			if (weightLevelDevice != null)
			{
				weightLevelDevice.SetSetting("TripWeightThreshold", TripWeightThreshold, true);
			}

			var tripleDevice = device as TripleH2;
			if (tripleDevice != null)
			{
				tripleDevice.TrySetPropertyValue(tripleDevice.CyclesPerPlotPropertyName, CyclesPerPlot, true, false);
			}

			var h2Mini = device as MiniH2;
			if (h2Mini != null)
			{
				h2Mini.TrySetPropertyValue(ExpressionExtensions.GetPropertyName(() => h2Mini.SmartFlushPercentage), SmartFlushPercentage,
				                           true, false);
			}
		}
	}
}
