/*
 * Holds a flat snapshot of one actuator module's mode and the settings of its eight actuators,
 * with six values per actuator. It moves that snapshot between a live ActuatorModule and an XML
 * file. GetSettingsFromModule copies the values out of a module, Serialize writes them to a file
 * and Deserialize reads a file back. LoadAllSettings pushes every value into a module, then calls
 * InvalidateActuatorPolarity to recompute the IsUnipolar flags, and writes the mode last.
 * GetActuatorSettings regroups the flat properties into one object per actuator, and the equality
 * members compare the mode together with all 48 actuator values.
 */
using ELBELIA.Devices.HM800.Modules.Actuators;

namespace ELBELIA.Devices.HM800
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Xml.Serialization;
	using System.IO;

	using ELBELIA.Devices.HM800.Modules;
	using ELBELIA.Devices.HM800.Modules.Actuators;

	///<summary>
	/// Settings for the Actuator Control Module.
	///</summary>
	[Serializable]
	[XmlRoot(ElementName = "ActuatorSettings", Namespace = "urn:juniper:alta:actuatorsettings", IsNullable = false)]
	public class ActuatorSettings
	{
		///<summary>
		/// Gets/sets the module mode.
		/// </summary>
		public ActuatorModuleMode Mode { get; set; }

		///<summary>
		/// Gets/sets the actuator close transition time.
		/// </summary>
		public int Actuator1CloseTransitionTime { get; set; }

		///<summary>
		/// Gets/sets whether to activate limit switch on open or not.
		/// </summary>
		public bool Actuator1LimitSwitchOnOpen { get; set; }

		///<summary>
		/// Gets/sets whether to activate limit switch on close or not.
		/// </summary>
		public bool Actuator1LimitSwitchOnClose { get; set; }

		///<summary>
		/// Gets/sets the actuator open state time.
		/// </summary>
		public int Actuator1OpenStateTime { get; set; }

		///<summary>
		/// Gets/sets the actuator open transition time.
		/// </summary>
		public int Actuator1OpenTransitionTime { get; set; }

		///<summary>
		/// Gets/sets the actuator type.
		/// </summary>
		public ActuatorType Actuator1Type { get; set; }

		///<summary>
		/// Gets/sets the actuator close transition time.
		/// </summary>
		public int Actuator2CloseTransitionTime { get; set; }

		///<summary>
		/// Gets/sets whether to activate limit switch on open or not.
		/// </summary>
		public bool Actuator2LimitSwitchOnOpen { get; set; }

		///<summary>
		/// Gets/sets whether to activate limit switch on close or not.
		/// </summary>
		public bool Actuator2LimitSwitchOnClose { get; set; }

		///<summary>
		/// Gets/sets the actuator open state time.
		/// </summary>
		public int Actuator2OpenStateTime { get; set; }

		///<summary>
		/// Gets/sets the actuator open transition time.
		/// </summary>
		public int Actuator2OpenTransitionTime { get; set; }

		///<summary>
		/// Gets/sets the actuator type.
		/// </summary>
		public ActuatorType Actuator2Type { get; set; }

		///<summary>
		/// Gets/sets the actuator close transition time.
		/// </summary>
		public int Actuator3CloseTransitionTime { get; set; }

		///<summary>
		/// Gets/sets whether to activate limit switch on open or not.
		/// </summary>
		public bool Actuator3LimitSwitchOnOpen { get; set; }

		///<summary>
		/// Gets/sets whether to activate limit switch on close or not.
		/// </summary>
		public bool Actuator3LimitSwitchOnClose { get; set; }

		///<summary>
		/// Gets/sets the actuator open state time.
		/// </summary>
		public int Actuator3OpenStateTime { get; set; }

		///<summary>
		/// Gets/sets the actuator open transition time.
		/// </summary>
		public int Actuator3OpenTransitionTime { get; set; }

		///<summary>
		/// Gets/sets the actuator type.
		/// </summary>
		public ActuatorType Actuator3Type { get; set; }

		///<summary>
		/// Gets/sets the actuator close transition time.
		/// </summary>
		public int Actuator4CloseTransitionTime { get; set; }

		///<summary>
		/// Gets/sets whether to activate limit switch on open or not.
		/// </summary>
		public bool Actuator4LimitSwitchOnOpen { get; set; }

		///<summary>
		/// Gets/sets whether to activate limit switch on close or not.
		/// </summary>
		public bool Actuator4LimitSwitchOnClose { get; set; }

		///<summary>
		/// Gets/sets the actuator open state time.
		/// </summary>
		public int Actuator4OpenStateTime { get; set; }

		///<summary>
		/// Gets/sets the actuator open transition time.
		/// </summary>
		public int Actuator4OpenTransitionTime { get; set; }

		///<summary>
		/// Gets/sets the actuator type.
		/// </summary>
		public ActuatorType Actuator4Type { get; set; }

		///<summary>
		/// Gets/sets the actuator close transition time.
		/// </summary>
		public int Actuator5CloseTransitionTime { get; set; }

		///<summary>
		/// Gets/sets whether to activate limit switch on open or not.
		/// </summary>
		public bool Actuator5LimitSwitchOnOpen { get; set; }

		///<summary>
		/// Gets/sets whether to activate limit switch on close or not.
		/// </summary>
		public bool Actuator5LimitSwitchOnClose { get; set; }

		///<summary>
		/// Gets/sets the actuator open state time.
		/// </summary>
		public int Actuator5OpenStateTime { get; set; }

		///<summary>
		/// Gets/sets the actuator open transition time.
		/// </summary>
		public int Actuator5OpenTransitionTime { get; set; }

		///<summary>
		/// Gets/sets the actuator type.
		/// </summary>
		public ActuatorType Actuator5Type { get; set; }

		///<summary>
		/// Gets/sets the actuator close transition time.
		/// </summary>
		public int Actuator6CloseTransitionTime { get; set; }

		///<summary>
		/// Gets/sets whether to activate limit switch on open or not.
		/// </summary>
		public bool Actuator6LimitSwitchOnOpen { get; set; }

		///<summary>
		/// Gets/sets whether to activate limit switch on close or not.
		/// </summary>
		public bool Actuator6LimitSwitchOnClose { get; set; }

		///<summary>
		/// Gets/sets the actuator open state time.
		/// </summary>
		public int Actuator6OpenStateTime { get; set; }

		///<summary>
		/// Gets/sets the actuator open transition time.
		/// </summary>
		public int Actuator6OpenTransitionTime { get; set; }

		///<summary>
		/// Gets/sets the actuator type.
		/// </summary>
		public ActuatorType Actuator6Type { get; set; }

		///<summary>
		/// Gets/sets the actuator close transition time.
		/// </summary>
		public int Actuator7CloseTransitionTime { get; set; }

		///<summary>
		/// Gets/sets whether to activate limit switch on open or not.
		/// </summary>
		public bool Actuator7LimitSwitchOnOpen { get; set; }

		///<summary>
		/// Gets/sets whether to activate limit switch on close or not.
		/// </summary>
		public bool Actuator7LimitSwitchOnClose { get; set; }

		///<summary>
		/// Gets/sets the actuator open state time.
		/// </summary>
		public int Actuator7OpenStateTime { get; set; }

		///<summary>
		/// Gets/sets the actuator open transition time.
		/// </summary>
		public int Actuator7OpenTransitionTime { get; set; }

		///<summary>
		/// Gets/sets the actuator type.
		/// </summary>
		public ActuatorType Actuator7Type { get; set; }

		///<summary>
		/// Gets/sets the actuator close transition time.
		/// </summary>
		public int Actuator8CloseTransitionTime { get; set; }

		///<summary>
		/// Gets/sets whether to activate limit switch on open or not.
		/// </summary>
		public bool Actuator8LimitSwitchOnOpen { get; set; }

		///<summary>
		/// Gets/sets whether to activate limit switch on close or not.
		/// </summary>
		public bool Actuator8LimitSwitchOnClose { get; set; }

		///<summary>
		/// Gets/sets the actuator open state time.
		/// </summary>
		public int Actuator8OpenStateTime { get; set; }

		///<summary>
		/// Gets/sets the actuator open transition time.
		/// </summary>
		public int Actuator8OpenTransitionTime { get; set; }

		///<summary>
		/// Gets/sets the actuator type.
		/// </summary>
		public ActuatorType Actuator8Type { get; set; }

		///<summary>
		/// Deserializes the settings.
		///</summary>
		///<param name="filePath">The file path.</param>
		///<returns>The settings.</returns>
		public static ActuatorSettings Deserialize(string filePath)
		{
			// FileMode.Open makes a missing file an error instead of creating an empty one.
			// FileShare.Read lets other readers open the same file while it is being read, but
			// blocks writers until the using block disposes the stream.
			using (Stream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				// The serializer is built from the type itself, so it expects the root element and
				// namespace declared by the XmlRoot attribute on this class. A file whose root
				// does not match makes XmlSerializer throw InvalidOperationException instead of
				// returning null.
				var serializer = new XmlSerializer(typeof(ActuatorSettings));
				// The cast cannot fail for a successful read, because this serializer only
				// produces ActuatorSettings instances. Properties absent from the XML keep their
				// default values, such as 0 for the times and false for the limit switches.
				return (ActuatorSettings)serializer.Deserialize(stream);
			}
		}

		///<summary>
		/// Gets settings from module.
		///</summary>
		///<param name="actuatorModule">The module to pull settings from.</param>
		///<returns>The settings.</returns>
		public static ActuatorSettings GetSettingsFromModule(ActuatorModule actuatorModule)
		{
			// A null module yields null rather than an exception. For a non-null module, each of
			// Actuator1 through Actuator8 is dereferenced directly, so all eight must be present.
			// Each actuator's six values land in the correspondingly numbered properties, and Mode
			// is copied from the module itself.
			return actuatorModule == null ? null : new ActuatorSettings
				                                       {
					                                       Mode = actuatorModule.Mode,
					                                       Actuator1CloseTransitionTime = actuatorModule.Actuator1.CloseTransitionTime,
					                                       Actuator1OpenStateTime = actuatorModule.Actuator1.OpenStateTime,
					                                       Actuator1OpenTransitionTime = actuatorModule.Actuator1.OpenTransitionTime,
					                                       Actuator1Type = actuatorModule.Actuator1.ActuatorType,
					                                       Actuator1LimitSwitchOnClose = actuatorModule.Actuator1.LimitSwitchOnClose,
					                                       Actuator1LimitSwitchOnOpen = actuatorModule.Actuator1.LimitSwitchOnOpen,
					                                       Actuator2CloseTransitionTime = actuatorModule.Actuator2.CloseTransitionTime,
					                                       Actuator2OpenStateTime = actuatorModule.Actuator2.OpenStateTime,
					                                       Actuator2OpenTransitionTime = actuatorModule.Actuator2.OpenTransitionTime,
					                                       Actuator2Type = actuatorModule.Actuator2.ActuatorType,
					                                       Actuator2LimitSwitchOnClose = actuatorModule.Actuator2.LimitSwitchOnClose,
					                                       Actuator2LimitSwitchOnOpen = actuatorModule.Actuator2.LimitSwitchOnOpen,
					                                       Actuator3CloseTransitionTime = actuatorModule.Actuator3.CloseTransitionTime,
					                                       Actuator3OpenStateTime = actuatorModule.Actuator3.OpenStateTime,
					                                       Actuator3OpenTransitionTime = actuatorModule.Actuator3.OpenTransitionTime,
					                                       Actuator3Type = actuatorModule.Actuator3.ActuatorType,
					                                       Actuator3LimitSwitchOnClose = actuatorModule.Actuator3.LimitSwitchOnClose,
					                                       Actuator3LimitSwitchOnOpen = actuatorModule.Actuator3.LimitSwitchOnOpen,
					                                       Actuator4CloseTransitionTime = actuatorModule.Actuator4.CloseTransitionTime,
					                                       Actuator4OpenStateTime = actuatorModule.Actuator4.OpenStateTime,
					                                       Actuator4OpenTransitionTime = actuatorModule.Actuator4.OpenTransitionTime,
					                                       Actuator4Type = actuatorModule.Actuator4.ActuatorType,
					                                       Actuator4LimitSwitchOnClose = actuatorModule.Actuator4.LimitSwitchOnClose,
					                                       Actuator4LimitSwitchOnOpen = actuatorModule.Actuator4.LimitSwitchOnOpen,
					                                       Actuator5CloseTransitionTime = actuatorModule.Actuator5.CloseTransitionTime,
					                                       Actuator5OpenStateTime = actuatorModule.Actuator5.OpenStateTime,
					                                       Actuator5OpenTransitionTime = actuatorModule.Actuator5.OpenTransitionTime,
					                                       Actuator5Type = actuatorModule.Actuator5.ActuatorType,
					                                       Actuator5LimitSwitchOnClose = actuatorModule.Actuator5.LimitSwitchOnClose,
					                                       Actuator5LimitSwitchOnOpen = actuatorModule.Actuator5.LimitSwitchOnOpen,
					                                       Actuator6CloseTransitionTime = actuatorModule.Actuator6.CloseTransitionTime,
					                                       Actuator6OpenStateTime = actuatorModule.Actuator6.OpenStateTime,
					                                       Actuator6OpenTransitionTime = actuatorModule.Actuator6.OpenTransitionTime,
					                                       Actuator6Type = actuatorModule.Actuator6.ActuatorType,
					                                       Actuator6LimitSwitchOnClose = actuatorModule.Actuator6.LimitSwitchOnClose,
					                                       Actuator6LimitSwitchOnOpen = actuatorModule.Actuator6.LimitSwitchOnOpen,
					                                       Actuator7CloseTransitionTime = actuatorModule.Actuator7.CloseTransitionTime,
					                                       Actuator7OpenStateTime = actuatorModule.Actuator7.OpenStateTime,
					                                       Actuator7OpenTransitionTime = actuatorModule.Actuator7.OpenTransitionTime,
					                                       Actuator7Type = actuatorModule.Actuator7.ActuatorType,
					                                       Actuator7LimitSwitchOnClose = actuatorModule.Actuator7.LimitSwitchOnClose,
					                                       Actuator7LimitSwitchOnOpen = actuatorModule.Actuator7.LimitSwitchOnOpen,
					                                       Actuator8CloseTransitionTime = actuatorModule.Actuator8.CloseTransitionTime,
					                                       Actuator8OpenStateTime = actuatorModule.Actuator8.OpenStateTime,
					                                       Actuator8OpenTransitionTime = actuatorModule.Actuator8.OpenTransitionTime,
					                                       Actuator8Type = actuatorModule.Actuator8.ActuatorType,
					                                       Actuator8LimitSwitchOnClose = actuatorModule.Actuator8.LimitSwitchOnClose,
					                                       Actuator8LimitSwitchOnOpen = actuatorModule.Actuator8.LimitSwitchOnOpen,
				                                       };
		}

		///<summary>
		/// Gets a list of the gate settings.
		///</summary>
		///<returns>The list of gate settings.</returns>
		public IList<GateActuatorSettings> GetActuatorSettings()
		{
			// A new list is built on every call, so callers can change it without touching this
			// object. Index 0 holds actuator 1 and index 7 holds actuator 8, and Mode is not
			// carried into any entry.
			return new List<GateActuatorSettings>
				       {
					       new GateActuatorSettings
						       {
							       // Each entry copies the same six values for one actuator,
							       // stripped of the actuator number, so code that handles a
							       // single gate actuator can treat all eight the same way.
							       ActuatorType = Actuator1Type,
							       ActuatorCloseTransitionTime = Actuator1CloseTransitionTime,
							       ActuatorLimitSwitchOnClose = Actuator1LimitSwitchOnClose,
							       ActuatorLimitSwitchOnOpen = Actuator1LimitSwitchOnOpen,
							       ActuatorOpenStateTime = Actuator1OpenStateTime,
							       ActuatorOpenTransitionTime = Actuator1OpenTransitionTime
						       },
					       new GateActuatorSettings
						       {
							       ActuatorType = Actuator2Type,
							       ActuatorCloseTransitionTime = Actuator2CloseTransitionTime,
							       ActuatorLimitSwitchOnClose = Actuator2LimitSwitchOnClose,
							       ActuatorLimitSwitchOnOpen = Actuator2LimitSwitchOnOpen,
							       ActuatorOpenStateTime = Actuator2OpenStateTime,
							       ActuatorOpenTransitionTime = Actuator2OpenTransitionTime
						       },
					       new GateActuatorSettings
						       {
							       ActuatorType = Actuator3Type,
							       ActuatorCloseTransitionTime = Actuator3CloseTransitionTime,
							       ActuatorLimitSwitchOnClose = Actuator3LimitSwitchOnClose,
							       ActuatorLimitSwitchOnOpen = Actuator3LimitSwitchOnOpen,
							       ActuatorOpenStateTime = Actuator3OpenStateTime,
							       ActuatorOpenTransitionTime = Actuator3OpenTransitionTime
						       },
					       new GateActuatorSettings
						       {
							       ActuatorType = Actuator4Type,
							       ActuatorCloseTransitionTime = Actuator4CloseTransitionTime,
							       ActuatorLimitSwitchOnClose = Actuator4LimitSwitchOnClose,
							       ActuatorLimitSwitchOnOpen = Actuator4LimitSwitchOnOpen,
							       ActuatorOpenStateTime = Actuator4OpenStateTime,
							       ActuatorOpenTransitionTime = Actuator4OpenTransitionTime
						       },
					       new GateActuatorSettings
						       {
							       ActuatorType = Actuator5Type,
							       ActuatorCloseTransitionTime = Actuator5CloseTransitionTime,
							       ActuatorLimitSwitchOnClose = Actuator5LimitSwitchOnClose,
							       ActuatorLimitSwitchOnOpen = Actuator5LimitSwitchOnOpen,
							       ActuatorOpenStateTime = Actuator5OpenStateTime,
							       ActuatorOpenTransitionTime = Actuator5OpenTransitionTime
						       },
					       new GateActuatorSettings
						       {
							       ActuatorType = Actuator6Type,
							       ActuatorCloseTransitionTime = Actuator6CloseTransitionTime,
							       ActuatorLimitSwitchOnClose = Actuator6LimitSwitchOnClose,
							       ActuatorLimitSwitchOnOpen = Actuator6LimitSwitchOnOpen,
							       ActuatorOpenStateTime = Actuator6OpenStateTime,
							       ActuatorOpenTransitionTime = Actuator6OpenTransitionTime
						       },
					       new GateActuatorSettings
						       {
							       ActuatorType = Actuator7Type,
							       ActuatorCloseTransitionTime = Actuator7CloseTransitionTime,
							       ActuatorLimitSwitchOnClose = Actuator7LimitSwitchOnClose,
							       ActuatorLimitSwitchOnOpen = Actuator7LimitSwitchOnOpen,
							       ActuatorOpenStateTime = Actuator7OpenStateTime,
							       ActuatorOpenTransitionTime = Actuator7OpenTransitionTime
						       },
					       new GateActuatorSettings
						       {
							       ActuatorType = Actuator8Type,
							       ActuatorCloseTransitionTime = Actuator8CloseTransitionTime,
							       ActuatorLimitSwitchOnClose = Actuator8LimitSwitchOnClose,
							       ActuatorLimitSwitchOnOpen = Actuator8LimitSwitchOnOpen,
							       ActuatorOpenStateTime = Actuator8OpenStateTime,
							       ActuatorOpenTransitionTime = Actuator8OpenTransitionTime
						       }
				       };
		}

		///<summary>
		/// Serializes the settings.
		///</summary>
		///<param name="filePath">The file path.</param>
		///<param name="actuatorSettings">The settings.</param>
		public static void Serialize(string filePath, ActuatorSettings actuatorSettings)
		{
			// Both null and the empty string are rejected here with ArgumentNullException, before
			// any file is touched.
			if (string.IsNullOrEmpty(filePath))
			{
				throw new ArgumentNullException("filePath");
			}

			// FileMode.Create truncates an existing file or creates a new one. If serialization
			// fails partway, the file can be left shorter than the previous content.
			using (Stream stream = new FileStream(filePath, FileMode.Create))
			{
				// Supplying an explicit namespace set means only the mapping added below is
				// declared. The serializer's default xsi and xsd declarations are therefore left
				// out of the document.
				var namespaces = new XmlSerializerNamespaces();
				// An empty prefix makes this urn the default namespace of the document. It must
				// stay identical to the XmlRoot namespace, otherwise Deserialize would no longer
				// accept files written here.
				namespaces.Add("", "urn:juniper:alta:actuatorsettings");
				// Uses the same serializer type as Deserialize, so a file written here reads back
				// into an instance that compares equal under Equals.
				var serializer = new XmlSerializer(typeof(ActuatorSettings));
				serializer.Serialize(stream, actuatorSettings, namespaces);
			}
		}

		/// <summary>
		/// object.Equals returns true when both sides are the same reference or both are null, and
		/// false when only one is null. Otherwise it defers to the overridden Equals(object), so
		/// the operator never throws on null operands.
		/// </summary>
		public static bool operator ==(ActuatorSettings left, ActuatorSettings right)
		{
			return Equals(left, right);
		}

		/// <summary>
		/// Defined as the exact negation of the == operator, so the two operators can never
		/// disagree.
		/// </summary>
		public static bool operator !=(ActuatorSettings left, ActuatorSettings right)
		{
			return !Equals(left, right);
		}

		/// <summary>
		/// Value equality over the mode and the 48 actuator values, reached either directly or
		/// through object.Equals from the operators.
		/// </summary>
		public override bool Equals(object obj)
		{
			// A null argument is never equal, even though this instance exists.
			if (obj is null)
			{
				return false;
			}

			// Same instance is a fast path and skips the field-by-field comparison.
			if (ReferenceEquals(this, obj))
			{
				return true;
			}

			// Requires the exact runtime type. An instance of a subclass is therefore never equal
			// to an ActuatorSettings, even when every value matches.
			if (obj.GetType() != typeof(ActuatorSettings))
			{
				return false;
			}

			// The type check above guarantees this cast succeeds; the call then resolves to the
			// strongly typed overload.
			return Equals((ActuatorSettings)obj);
		}

		/// <summary>
		/// Combines values that Equals also compares, so two equal instances always produce the
		/// same hash. Because every input is a settable property, changing one after the object has
		/// been used as a dictionary key or set member changes its hash.
		/// </summary>
		public override int GetHashCode()
		{
			// The repeated multiplication overflows int quickly. unchecked makes it wrap silently
			// instead of throwing in a build that enables overflow checking.
			unchecked
			{
				// Starts from the first close time and folds each later value in as hash times
				// 397, XOR the value. For example, close time 10 with limit-on-close true gives
				// 10*397=3970, and 3970^1=3971. With limit-on-open false, 3971*397=1576487, and
				// XOR 0 leaves 1576487.
				var hashCode = Actuator1CloseTransitionTime;
				// bool.GetHashCode yields 1 for true and 0 for false, so each flag changes only
				// the lowest bit of the running value.
				hashCode = (hashCode * 397) ^ Actuator1LimitSwitchOnClose.GetHashCode();
				hashCode = (hashCode * 397) ^ Actuator1LimitSwitchOnOpen.GetHashCode();
				hashCode = (hashCode * 397) ^ Actuator1OpenStateTime;
				hashCode = (hashCode * 397) ^ Actuator1OpenTransitionTime;
				hashCode = (hashCode * 397) ^ Actuator1Type.GetHashCode();
				hashCode = (hashCode * 397) ^ Actuator2CloseTransitionTime;
				hashCode = (hashCode * 397) ^ Actuator2LimitSwitchOnClose.GetHashCode();
				hashCode = (hashCode * 397) ^ Actuator2LimitSwitchOnOpen.GetHashCode();
				hashCode = (hashCode * 397) ^ Actuator2OpenStateTime;
				hashCode = (hashCode * 397) ^ Actuator2OpenTransitionTime;
				hashCode = (hashCode * 397) ^ Actuator2Type.GetHashCode();
				hashCode = (hashCode * 397) ^ Actuator3CloseTransitionTime;
				hashCode = (hashCode * 397) ^ Actuator3LimitSwitchOnClose.GetHashCode();
				hashCode = (hashCode * 397) ^ Actuator3LimitSwitchOnOpen.GetHashCode();
				hashCode = (hashCode * 397) ^ Actuator3OpenStateTime;
				hashCode = (hashCode * 397) ^ Actuator3OpenTransitionTime;
				hashCode = (hashCode * 397) ^ Actuator3Type.GetHashCode();
				hashCode = (hashCode * 397) ^ Actuator4CloseTransitionTime;
				hashCode = (hashCode * 397) ^ Actuator4LimitSwitchOnClose.GetHashCode();
				hashCode = (hashCode * 397) ^ Actuator4LimitSwitchOnOpen.GetHashCode();
				hashCode = (hashCode * 397) ^ Actuator4OpenStateTime;
				hashCode = (hashCode * 397) ^ Actuator4OpenTransitionTime;
				hashCode = (hashCode * 397) ^ Actuator4Type.GetHashCode();
				hashCode = (hashCode * 397) ^ Actuator5LimitSwitchOnClose.GetHashCode();
				hashCode = (hashCode * 397) ^ Actuator5LimitSwitchOnOpen.GetHashCode();
				hashCode = (hashCode * 397) ^ Actuator5OpenStateTime;
				hashCode = (hashCode * 397) ^ Actuator5OpenTransitionTime;
				hashCode = (hashCode * 397) ^ Actuator5Type.GetHashCode();
				hashCode = (hashCode * 397) ^ Actuator6CloseTransitionTime;
				hashCode = (hashCode * 397) ^ Actuator6LimitSwitchOnClose.GetHashCode();
				hashCode = (hashCode * 397) ^ Actuator6LimitSwitchOnOpen.GetHashCode();
				hashCode = (hashCode * 397) ^ Actuator6OpenStateTime;
				hashCode = (hashCode * 397) ^ Actuator6OpenTransitionTime;
				hashCode = (hashCode * 397) ^ Actuator6Type.GetHashCode();
				hashCode = (hashCode * 397) ^ Actuator7CloseTransitionTime;
				hashCode = (hashCode * 397) ^ Actuator7LimitSwitchOnClose.GetHashCode();
				hashCode = (hashCode * 397) ^ Actuator7LimitSwitchOnOpen.GetHashCode();
				hashCode = (hashCode * 397) ^ Actuator7OpenStateTime;
				hashCode = (hashCode * 397) ^ Actuator7OpenTransitionTime;
				hashCode = (hashCode * 397) ^ Actuator7Type.GetHashCode();
				hashCode = (hashCode * 397) ^ Actuator8CloseTransitionTime;
				hashCode = (hashCode * 397) ^ Actuator8LimitSwitchOnClose.GetHashCode();
				hashCode = (hashCode * 397) ^ Actuator8LimitSwitchOnOpen.GetHashCode();
				hashCode = (hashCode * 397) ^ Actuator8OpenStateTime;
				hashCode = (hashCode * 397) ^ Actuator8OpenTransitionTime;
				hashCode = (hashCode * 397) ^ Actuator8Type.GetHashCode();
				// Mode is folded in last. Two snapshots that differ only in mode therefore differ
				// only in this final step.
				hashCode = (hashCode * 397) ^ Mode.GetHashCode();
				return hashCode;
			}
		}

		/// <summary>
		/// Strongly typed comparison used by Equals(object), and available to callers that already
		/// hold an ActuatorSettings.
		/// </summary>
		public bool Equals(ActuatorSettings other)
		{
			// Null is never equal. This check also keeps the field reads below from dereferencing
			// null.
			if (other is null)
			{
				return false;
			}

			// Identical references are equal without comparing any fields.
			if (ReferenceEquals(this, other))
			{
				return true;
			}

			// Compares actuators 1 through 8 in order, then Mode, and stops at the first mismatch.
			// The ints use ==, the bools use Equals, and the ActuatorType and Mode values go
			// through object.Equals. Adding a property to this class requires adding it here to
			// keep equality complete.
			return other.Actuator1CloseTransitionTime == Actuator1CloseTransitionTime && other.Actuator1LimitSwitchOnClose.Equals(Actuator1LimitSwitchOnClose) && other.Actuator1LimitSwitchOnOpen.Equals(Actuator1LimitSwitchOnOpen) && other.Actuator1OpenStateTime == Actuator1OpenStateTime && other.Actuator1OpenTransitionTime == Actuator1OpenTransitionTime && Equals(other.Actuator1Type, Actuator1Type) && other.Actuator2CloseTransitionTime == Actuator2CloseTransitionTime && other.Actuator2LimitSwitchOnClose.Equals(Actuator2LimitSwitchOnClose) && other.Actuator2LimitSwitchOnOpen.Equals(Actuator2LimitSwitchOnOpen) && other.Actuator2OpenStateTime == Actuator2OpenStateTime && other.Actuator2OpenTransitionTime == Actuator2OpenTransitionTime && Equals(other.Actuator2Type, Actuator2Type) && other.Actuator3CloseTransitionTime == Actuator3CloseTransitionTime && other.Actuator3LimitSwitchOnClose.Equals(Actuator3LimitSwitchOnClose) && other.Actuator3LimitSwitchOnOpen.Equals(Actuator3LimitSwitchOnOpen) && other.Actuator3OpenStateTime == Actuator3OpenStateTime && other.Actuator3OpenTransitionTime == Actuator3OpenTransitionTime && Equals(other.Actuator3Type, Actuator3Type) && other.Actuator4CloseTransitionTime == Actuator4CloseTransitionTime && other.Actuator4LimitSwitchOnClose.Equals(Actuator4LimitSwitchOnClose) && other.Actuator4LimitSwitchOnOpen.Equals(Actuator4LimitSwitchOnOpen) && other.Actuator4OpenStateTime == Actuator4OpenStateTime && other.Actuator4OpenTransitionTime == Actuator4OpenTransitionTime && Equals(other.Actuator4Type, Actuator4Type) && other.Actuator5CloseTransitionTime == Actuator5CloseTransitionTime && other.Actuator5LimitSwitchOnClose.Equals(Actuator5LimitSwitchOnClose) && other.Actuator5LimitSwitchOnOpen.Equals(Actuator5LimitSwitchOnOpen) && other.Actuator5OpenStateTime == Actuator5OpenStateTime && other.Actuator5OpenTransitionTime == Actuator5OpenTransitionTime && Equals(other.Actuator5Type, Actuator5Type) && other.Actuator6CloseTransitionTime == Actuator6CloseTransitionTime && other.Actuator6LimitSwitchOnClose.Equals(Actuator6LimitSwitchOnClose) && other.Actuator6LimitSwitchOnOpen.Equals(Actuator6LimitSwitchOnOpen) && other.Actuator6OpenStateTime == Actuator6OpenStateTime && other.Actuator6OpenTransitionTime == Actuator6OpenTransitionTime && Equals(other.Actuator6Type, Actuator6Type) && other.Actuator7CloseTransitionTime == Actuator7CloseTransitionTime && other.Actuator7LimitSwitchOnClose.Equals(Actuator7LimitSwitchOnClose) && other.Actuator7LimitSwitchOnOpen.Equals(Actuator7LimitSwitchOnOpen) && other.Actuator7OpenStateTime == Actuator7OpenStateTime && other.Actuator7OpenTransitionTime == Actuator7OpenTransitionTime && Equals(other.Actuator7Type, Actuator7Type) && other.Actuator8CloseTransitionTime == Actuator8CloseTransitionTime && other.Actuator8LimitSwitchOnClose.Equals(Actuator8LimitSwitchOnClose) && other.Actuator8LimitSwitchOnOpen.Equals(Actuator8LimitSwitchOnOpen) && other.Actuator8OpenStateTime == Actuator8OpenStateTime && other.Actuator8OpenTransitionTime == Actuator8OpenTransitionTime && Equals(other.Actuator8Type, Actuator8Type) && Equals(other.Mode, Mode);
		}

		/// <summary>
		/// Applies this snapshot to a live module, and is the reverse of GetSettingsFromModule. The
		/// module and its eight actuators must all be non-null. All actuator values are written
		/// first, then the polarity flags are recomputed from them, and only then is the mode
		/// written, through a ComponentContainer cast that routes the call to that type's
		/// SetSetting.
		/// </summary>
		public void LoadAllSettings(ActuatorModule actuatorModule)
		{
			// Every value goes through SetSetting, keyed by a property-name constant and always
			// passed true as the third argument, rather than through direct property assignment.
			actuatorModule.Actuator1.SetSetting(GateActuator.CloseTransitionTimePropertyName, Actuator1CloseTransitionTime, true);
			// The open-state time name comes from the base Actuator type, while the other five
			// names come from GateActuator.
			actuatorModule.Actuator1.SetSetting(Actuator.OpenStateTimePropertyName, Actuator1OpenStateTime, true);
			actuatorModule.Actuator1.SetSetting(GateActuator.OpenTransitionTimePropertyName, Actuator1OpenTransitionTime, true);
			// Writing the types of actuators 5 to 8 comes before InvalidateActuatorPolarity, which
			// reads exactly those types to decide the pairing.
			actuatorModule.Actuator1.SetSetting(GateActuator.ActuatorTypePropertyName, Actuator1Type, true);
			actuatorModule.Actuator1.SetSetting(GateActuator.LimitSwitchOnClosePropertyName, Actuator1LimitSwitchOnClose, true);
			actuatorModule.Actuator1.SetSetting(GateActuator.LimitSwitchOnOpenPropertyName, Actuator1LimitSwitchOnOpen, true);
			actuatorModule.Actuator2.SetSetting(GateActuator.CloseTransitionTimePropertyName, Actuator2CloseTransitionTime, true);
			actuatorModule.Actuator2.SetSetting(Actuator.OpenStateTimePropertyName, Actuator2OpenStateTime, true);
			actuatorModule.Actuator2.SetSetting(GateActuator.OpenTransitionTimePropertyName, Actuator2OpenTransitionTime, true);
			actuatorModule.Actuator2.SetSetting(GateActuator.ActuatorTypePropertyName, Actuator2Type, true);
			actuatorModule.Actuator2.SetSetting(GateActuator.LimitSwitchOnClosePropertyName, Actuator2LimitSwitchOnClose, true);
			actuatorModule.Actuator2.SetSetting(GateActuator.LimitSwitchOnOpenPropertyName, Actuator2LimitSwitchOnOpen, true);
			actuatorModule.Actuator3.SetSetting(GateActuator.CloseTransitionTimePropertyName, Actuator3CloseTransitionTime, true);
			actuatorModule.Actuator3.SetSetting(Actuator.OpenStateTimePropertyName, Actuator3OpenStateTime, true);
			actuatorModule.Actuator3.SetSetting(GateActuator.OpenTransitionTimePropertyName, Actuator3OpenTransitionTime, true);
			actuatorModule.Actuator3.SetSetting(GateActuator.ActuatorTypePropertyName, Actuator3Type, true);
			actuatorModule.Actuator3.SetSetting(GateActuator.LimitSwitchOnClosePropertyName, Actuator3LimitSwitchOnClose, true);
			actuatorModule.Actuator3.SetSetting(GateActuator.LimitSwitchOnOpenPropertyName, Actuator3LimitSwitchOnOpen, true);
			actuatorModule.Actuator4.SetSetting(GateActuator.CloseTransitionTimePropertyName, Actuator4CloseTransitionTime, true);
			actuatorModule.Actuator4.SetSetting(Actuator.OpenStateTimePropertyName, Actuator4OpenStateTime, true);
			actuatorModule.Actuator4.SetSetting(GateActuator.OpenTransitionTimePropertyName, Actuator4OpenTransitionTime, true);
			actuatorModule.Actuator4.SetSetting(GateActuator.ActuatorTypePropertyName, Actuator4Type, true);
			actuatorModule.Actuator4.SetSetting(GateActuator.LimitSwitchOnClosePropertyName, Actuator4LimitSwitchOnClose, true);
			actuatorModule.Actuator4.SetSetting(GateActuator.LimitSwitchOnOpenPropertyName, Actuator4LimitSwitchOnOpen, true);
			actuatorModule.Actuator5.SetSetting(GateActuator.CloseTransitionTimePropertyName, Actuator5CloseTransitionTime, true);
			actuatorModule.Actuator5.SetSetting(Actuator.OpenStateTimePropertyName, Actuator5OpenStateTime, true);
			actuatorModule.Actuator5.SetSetting(GateActuator.OpenTransitionTimePropertyName, Actuator5OpenTransitionTime, true);
			actuatorModule.Actuator5.SetSetting(GateActuator.ActuatorTypePropertyName, Actuator5Type, true);
			actuatorModule.Actuator5.SetSetting(GateActuator.LimitSwitchOnClosePropertyName, Actuator5LimitSwitchOnClose, true);
			actuatorModule.Actuator5.SetSetting(GateActuator.LimitSwitchOnOpenPropertyName, Actuator5LimitSwitchOnOpen, true);
			actuatorModule.Actuator6.SetSetting(GateActuator.CloseTransitionTimePropertyName, Actuator6CloseTransitionTime, true);
			actuatorModule.Actuator6.SetSetting(Actuator.OpenStateTimePropertyName, Actuator6OpenStateTime, true);
			actuatorModule.Actuator6.SetSetting(GateActuator.OpenTransitionTimePropertyName, Actuator6OpenTransitionTime, true);
			actuatorModule.Actuator6.SetSetting(GateActuator.ActuatorTypePropertyName, Actuator6Type, true);
			actuatorModule.Actuator6.SetSetting(GateActuator.LimitSwitchOnClosePropertyName, Actuator6LimitSwitchOnClose, true);
			actuatorModule.Actuator6.SetSetting(GateActuator.LimitSwitchOnOpenPropertyName, Actuator6LimitSwitchOnOpen, true);
			actuatorModule.Actuator7.SetSetting(GateActuator.CloseTransitionTimePropertyName, Actuator7CloseTransitionTime, true);
			actuatorModule.Actuator7.SetSetting(Actuator.OpenStateTimePropertyName, Actuator7OpenStateTime, true);
			actuatorModule.Actuator7.SetSetting(GateActuator.OpenTransitionTimePropertyName, Actuator7OpenTransitionTime, true);
			actuatorModule.Actuator7.SetSetting(GateActuator.ActuatorTypePropertyName, Actuator7Type, true);
			actuatorModule.Actuator7.SetSetting(GateActuator.LimitSwitchOnClosePropertyName, Actuator7LimitSwitchOnClose, true);
			actuatorModule.Actuator7.SetSetting(GateActuator.LimitSwitchOnOpenPropertyName, Actuator7LimitSwitchOnOpen, true);
			actuatorModule.Actuator8.SetSetting(GateActuator.CloseTransitionTimePropertyName, Actuator8CloseTransitionTime, true);
			actuatorModule.Actuator8.SetSetting(Actuator.OpenStateTimePropertyName, Actuator8OpenStateTime, true);
			actuatorModule.Actuator8.SetSetting(GateActuator.OpenTransitionTimePropertyName, Actuator8OpenTransitionTime, true);
			actuatorModule.Actuator8.SetSetting(GateActuator.ActuatorTypePropertyName, Actuator8Type, true);
			actuatorModule.Actuator8.SetSetting(GateActuator.LimitSwitchOnClosePropertyName, Actuator8LimitSwitchOnClose, true);
			actuatorModule.Actuator8.SetSetting(GateActuator.LimitSwitchOnOpenPropertyName, Actuator8LimitSwitchOnOpen, true);
			// Runs after all 48 actuator values, including the four types it inspects, have been
			// passed to SetSetting, and before the module mode is written.
			InvalidateActuatorPolarity(actuatorModule);

			((ComponentContainer)actuatorModule).SetSetting(actuatorModule.ModeProperty.Name, Mode, true);
		}

		/// <summary>
		/// Recomputes the IsUnipolar flag of the actuators from the module's build version and the
		/// actuator types. LoadAllSettings calls it, and because it is public and static it can be
		/// rerun after types change by other means. The module and, on the newer path, all eight
		/// actuators must be non-null.
		/// </summary>
		public static void InvalidateActuatorPolarity(ActuatorModule actuatorModule)
		{
			// The legacy path applies only when a build version is known and its Major is below 6,
			// for example 5. A null build version falls through to the pairing rules below.
			if (actuatorModule.BuildVersion != null && actuatorModule.BuildVersion.Major < 6)
			{
				// Only actuators of type GateActuator are touched, and any other kind in Actuators
				// is skipped.
				foreach (var actuator in actuatorModule.Actuators.OfType<GateActuator>())
				{
					// Actuators numbered 1 to 4 within the module are forced to non-unipolar.
					// Numbers 5 and above keep whatever flag they already had.
					if (actuator.RelativeModuleActuatorNumber < 5)
					{
						actuator.IsUnipolar = false;
					}
				}

				// Returning here keeps the older builds from reaching the pairing logic below.
				return;
			}

			// Actuators are paired as 1 with 5, 2 with 6, 3 with 7 and 4 with 8. When the
			// higher-numbered actuator has any type other than None, both members of the pair are
			// marked unipolar. For example, if Actuator5 is in use, Actuator1 and Actuator5 both
			// become unipolar.
			if (actuatorModule.Actuator5.ActuatorType != ActuatorType.None)
			{
				actuatorModule.Actuator1.IsUnipolar = true;
				actuatorModule.Actuator5.IsUnipolar = true;
			}
			else
			{
				// Only the lower actuator is reset here, so a higher actuator whose type is None
				// keeps its previous IsUnipolar value.
				actuatorModule.Actuator1.IsUnipolar = false;
			}

			// Same rule for the second pair: an Actuator6 with a type makes Actuator2 and
			// Actuator6 unipolar, and otherwise Actuator2 alone is cleared.
			if (actuatorModule.Actuator6.ActuatorType != ActuatorType.None)
			{
				actuatorModule.Actuator2.IsUnipolar = true;
				actuatorModule.Actuator6.IsUnipolar = true;
			}
			else
			{
				actuatorModule.Actuator2.IsUnipolar = false;
			}

			// Same rule for the third pair: Actuator7's type decides the flag of Actuator3, and
			// Actuator7 is set only when it has a type.
			if (actuatorModule.Actuator7.ActuatorType != ActuatorType.None)
			{
				actuatorModule.Actuator3.IsUnipolar = true;
				actuatorModule.Actuator7.IsUnipolar = true;
			}
			else
			{
				actuatorModule.Actuator3.IsUnipolar = false;
			}

			// Same rule for the last pair: Actuator8's type decides the flag of Actuator4, and
			// Actuator8 is set only when it has a type.
			if (actuatorModule.Actuator8.ActuatorType != ActuatorType.None)
			{
				actuatorModule.Actuator4.IsUnipolar = true;
				actuatorModule.Actuator8.IsUnipolar = true;
			}
			else
			{
				actuatorModule.Actuator4.IsUnipolar = false;
			}
		}
	}
}
