/*
 * Typed layer over the SDO command base for commands bound to a single SDO index, where
 * sub-indexes are given as values of the enum T2 and converted to bytes before they reach the base
 * Read and Write. The RegisterSetting and RegisterProperty overloads build device settings and
 * properties and register them in PropertyContainer, which is the device unless overridden. Each
 * one's query reads one sub-index, and each setting's store function writes its current value
 * back. The shorter overloads all route into the fuller ones with defaults filled in.
 */
using ELBELIA.Devices.Commands;
using System;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.VCG.Properties;
using JS.Common;

namespace ELBELIA.Devices.VCG.Commands
{
	public abstract class SDOCommand<T, T2> : SDOCommand where T : IVCGModule where T2 : struct, IConvertible
	{
		/// <summary>
		/// Wraps the single index in an array; when no index is given, the base Read and Write fall
		/// back to the only registered one, so they address it.
		/// </summary>
		protected SDOCommand(short sdoIndex, int commandKey, T grainGageDevice)
			: base(new[] { sdoIndex }, commandKey, grainGageDevice)
		{
		}


		/// <summary>
		/// Re-exposes the base device cast to T, so derived commands reach module members without
		/// casting.
		/// </summary>
		public new T Device => (T)base.Device;


		/// <summary>
		/// Every Register method here ends by adding to this container; override it to register
		/// somewhere other than the device itself.
		/// </summary>
		protected virtual IComponentContainer PropertyContainer => Device;

		/// <summary>
		/// T2's constraint admits any IConvertible struct, so the enum check runs on each call and
		/// throws ArgumentException for a type such as int. Convert.ToByte uses the member's
		/// numeric value, and a value above 255 throws OverflowException.
		/// </summary>
		public System.Threading.Tasks.Task<IDeviceCommandResult> ReadAsync(T2 subIndex)
		{
			if (!typeof(T2).IsEnum)
			{
				throw new ArgumentException(string.Format("T2 ({0}) must be an enumerated type", typeof(T2)));
			}

			PendingCommandName = $"READ {Name}({subIndex})";

			return ReadAsync(Convert.ToByte(subIndex));
		}

		/// <summary>
		/// Same check and conversion as ReadAsync, but it returns the base Read result directly
		/// instead of passing it through WaitAsync.
		/// </summary>
		public DeviceCommandResult Read(T2 subIndex)
		{
			if (!typeof(T2).IsEnum)
			{
				throw new ArgumentException(string.Format("T2 ({0}) must be an enumerated type", typeof(T2)));
			}

			PendingCommandName = $"READ {Name}({subIndex})";

			return Read(Convert.ToByte(subIndex));
		}

		/// <summary>
		/// Writes the setting's current Value through the enum overload below.
		/// </summary>
		protected DeviceCommandResult Write<TSetting>(DeviceSetting<TSetting> setting, T2 subIndex) where TSetting : struct
		{
			PendingCommandName = "WRITE " + Name + "(" + setting.Name + ")";
			return Write(setting.Value, subIndex);
		}

		/// <summary>
		/// No enum check here: any T2 whose value fits in a byte converts. The value then goes
		/// through the base typed Write, which encodes it as at most four little-endian bytes.
		/// </summary>
		protected internal DeviceCommandResult Write<TSetting>(TSetting value, T2 subIndex) where TSetting : struct
		{
			PendingCommandName = $"WRITE {Name}({subIndex})";
			var subindex = Convert.ToByte(subIndex);
			return Write(value, subindex);
		}


		/// <summary>
		/// Core setting registration: the query reads the given sub-index, and the store path is
		/// chosen once, here. Unlike the metadata overload, this one does not replace a null
		/// displayName with name.
		/// </summary>
		protected DeviceSetting<TSetting> RegisterSetting<TSetting>(
			T2 subIndex,
			string name, 
			string displayName,
			string description,
			DevicePropertyGrouping propertyGroup = null,
			Func<TSetting, byte[]> toNativeValue = null,
			bool advanced = false,
			DevicePropertyValueValidator validator = null,
			IDevicePropertyValueFormatter formatter = null,
			DevicePropertyUnits units = null,
			TSetting defaultValue = default(TSetting))
			where TSetting : struct
		{
			Func<IDeviceCommandResult> queryFunc = () => Read(subIndex);


			var setting = new DeviceSetting<TSetting>(name, displayName, description, propertyGroup, queryFunc, null,
				advanced, validator, formatter, units, defaultValue);


			// With a converter, the store sends the converter's byte array through the raw Write.
			// This skips the type switch and the four-byte check of the typed Write.
			if (toNativeValue != null)
			{
				// setting.Value is read inside the lambda, so the store writes whatever the
				// setting holds when it is stored, not its value at registration.
				setting.SetStoreFunction(() => Write(Convert.ToByte(subIndex),
					toNativeValue(setting.Value)));
			}
			else
			{
				// Without a converter, the typed Write encodes the value; for example, a float
				// 12.5 is sent as a four-byte single.
				setting.SetStoreFunction(() => Write(setting, subIndex));
			}


			return PropertyContainer.RegisterProperty(setting);
		}

		public DeviceSetting<TSetting> RegisterSetting<TSetting>(
			T2 subIndex,
			string name,
			DevicePropertyGrouping propertyGroup,
			DevicePropertyMetadata metaData,
			DevicePropertyValueMetadata valueMetaData,
			Func<TSetting, byte[]> toNativeValue = null
		) where TSetting : struct
		{
			// Fills gaps from the metadata: the display name falls back to name and advanced to
			// false, and the remaining values become null or default(TSetting) when either
			// metadata object is null.
			var returnValue = RegisterSetting(
				subIndex,
				name,
				metaData?.DisplayName ?? name,
				metaData?.Description,
				propertyGroup,
				toNativeValue,
				metaData?.Advanced ?? false,
				valueMetaData?.Validator,
				valueMetaData?.Formatter,
				valueMetaData?.DevicePropertyUnits,
				(TSetting)(valueMetaData?.DefaultValue ?? default(TSetting)));

			// A query function from the metadata replaces the default read of subIndex set by the
			// core overload.
			if (valueMetaData?.QueryFunc != null)
			{
				returnValue.QueryFunc = valueMetaData.QueryFunc;
			}


			return returnValue;
		}

		/// <summary>
		/// Stores through a conversion to TNative: Convert.ChangeType turns the setting value into
		/// TNative before the typed Write encodes it. Example: a double 12.7 with TNative short
		/// becomes 13 and goes out as a four-byte integer; a value outside short's range throws
		/// OverflowException at store time.
		/// </summary>
		protected DeviceSetting<TSetting> RegisterSetting<TSetting, TNative>(
			T2 subIndex,
			string name,
			string displayName,
			string description,
			DevicePropertyGrouping propertyGroup,
			bool advanced = false,
			DevicePropertyValueValidator validator = null,
			IDevicePropertyValueFormatter formatter = null,
			DevicePropertyUnits units = null,
			TSetting defaultValue = default(TSetting)
		)
			where TSetting : struct
			where TNative : struct, IConvertible, IComparable
		{
			Func<IDeviceCommandResult> queryFunc = () => Read(subIndex);


			var setting = new DeviceSetting<TSetting>(name, displayName, description, propertyGroup, queryFunc, null,
				advanced, validator, formatter, units, defaultValue);


			setting.SetStoreFunction(() =>
				{
					var nativeValue = (TNative)Convert.ChangeType(setting.Value, typeof(TNative));

					return Write(nativeValue, subIndex);
				}
			);


			return PropertyContainer.RegisterProperty(setting);
		}

		/// <summary>
		/// The settings' older call form: isAdvanced and valueFormatter by name.
		/// </summary>
		protected DeviceSetting<TSetting> RegisterSetting<TSetting>(T2 subIndex, string name, string displayName, string description,
			DevicePropertyGrouping propertyGroup, bool isAdvanced, IDevicePropertyValueFormatter valueFormatter = null)
			where TSetting : struct
		{
			// Calls the core overload with no converter and no validator, so storing goes through
			// the typed Write.
			return RegisterSetting<TSetting>(subIndex, name, displayName, description, propertyGroup, null, isAdvanced, null, valueFormatter);
		}

		protected DeviceSetting<TSetting> RegisterSetting<TSetting>(T2 subIndex, string name, string displayName, string description,
			DevicePropertyGrouping propertyGroup, Func<TSetting, byte[]> toNativeValue, IDevicePropertyValueFormatter valueFormatter)
			where TSetting : struct
		{
			// Advanced is fixed to false, and no validator is attached.
			return RegisterSetting(subIndex, name, displayName, description, propertyGroup, toNativeValue, false, null, valueFormatter);
		}

		/// <summary>
		/// The settings' older call form: a setting that is only written, never read back, when
		/// queryNeeded is false.
		/// </summary>
		protected DeviceSetting<TSetting> RegisterSetting<TSetting>(T2 subIndex, string name, string displayName, string description,
			DevicePropertyGrouping propertyGroup, Func<TSetting, byte[]> toNativeValue, bool queryNeeded, DevicePropertyValueValidator validator,
			IDevicePropertyValueFormatter formatter, DevicePropertyUnits units, TSetting defaultValue, bool advanced = false)
			where TSetting : struct
		{
			var setting = RegisterSetting(subIndex, name, displayName, description, propertyGroup, toNativeValue, advanced, validator, formatter, units, defaultValue);
			// Registers as usual, then removes the default query when queryNeeded is false, which
			// leaves only the store path.
			if (!queryNeeded)
			{
				setting.QueryFunc = null;
			}

			return setting;
		}

		/// <summary>
		/// The properties' older call form: valueFormatter by name.
		/// </summary>
		protected DeviceProperty<TProperty> RegisterProperty<TProperty>(T2 subIndex, string name, string displayName,
			IDevicePropertyValueFormatter valueFormatter, TProperty defaultValue = default(TProperty), DevicePropertyValueValidator validator = null)
		{
			// Routes to the full RegisterProperty with no description and no query function, so
			// the default read of subIndex is used.
			return RegisterProperty<TProperty>(subIndex, name, displayName, null, null, false, validator, valueFormatter, null, defaultValue);
		}

		protected DeviceProperty<TProperty> RegisterProperty<TProperty>(T2 subIndex, string name, string displayName,
			IDevicePropertyValueFormatter valueFormatter, DevicePropertyValueValidator propertyValueValidator)
		{
			// Same routing, with defaultValue left at default(TProperty).
			return RegisterProperty<TProperty>(subIndex, name, displayName, null, null, false, propertyValueValidator, valueFormatter);
		}

		/// <summary>
		/// The properties' older call form: the query function named refresher.
		/// </summary>
		protected DeviceProperty<TProperty> RegisterProperty<TProperty>(T2 subIndex, string name, string displayName,
			Func<IDeviceCommandResult> refresher)
		{
			// The null fills description and refresher becomes the query; a null refresher still
			// falls back to reading subIndex.
			return RegisterProperty<TProperty>(subIndex, name, displayName, null, refresher);
		}

		/// <summary>
		/// The properties' older call form: the query function named qryOverrideAction.
		/// </summary>
		protected DeviceProperty<TProperty> RegisterProperty<TProperty>(T2 subIndex, string name, string displayName,
			Func<IDeviceCommandResult> qryOverrideAction, DevicePropertyValueValidator validator = null, IDevicePropertyValueFormatter formatter = null)
		{
			return RegisterProperty<TProperty>(subIndex, name, displayName, null, qryOverrideAction, false, validator, formatter);
		}

		protected DeviceProperty<TProperty> RegisterProperty<TProperty>(
			T2 subIndex,
			string name,
			string displayName = null,
			string description = null,
			Func<IDeviceCommandResult> queryFunc = null,
			bool advanced = false,
			DevicePropertyValueValidator validator = null,
			IDevicePropertyValueFormatter formatter = null,
			DevicePropertyUnits units = null,
			TProperty defaultValue = default(TProperty))
		{
			// Unlike the core RegisterSetting, this replaces a null display name with the name.
			displayName = displayName ?? name;

			// With no query supplied, refreshing the property reads its sub-index.
			if (queryFunc == null)
			{
				queryFunc = () => Read(subIndex);
			}


			// No store function is attached here, unlike in RegisterSetting.
			var setting = new DeviceProperty<TProperty>(name, displayName, description, advanced, queryFunc, validator,
				formatter, units, defaultValue);

			return PropertyContainer.RegisterProperty(setting);
		}
	}
}
