using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.DevicePoll;

namespace ELBELIA.Devices.DeviceProperties
{
    /// <summary>
    /// A named, typed value of a device or module with its metadata.
    /// </summary>
    public interface IDeviceProperty : INotifyPropertyChanged
    {
        string Name { get; }

        string DisplayName { get; }

        string Description { get; }

        bool Advanced { get; }

        int SortOrder { get; set; }

        bool IsEnabled { get; set; }

        bool IsReadOnly { get; }

        Type ValueType { get; }

        object Value { get; }

        object RawValue { get; }

        object DefaultValue { get; }

        bool Coerced { get; }

        string DisplayValue { get; }

        string DisplayUnits { get; }

        string GetConvertedValueAsStringInDisplayUnits();

        DevicePropertyValueValidator Validator { get; }

        IDevicePropertyValueFormatter Formatter { get; }

        DevicePropertyUnits DevicePropertyUnits { get; }

        IList<IDeviceProperty> Dependencies { get; }

        void SetValue(object value);

        bool TrySetValue(object value, bool coerce = false);

        IDeviceCommandResult QueryPropertyValue();

        DeviceProperty AsSetting(params DevicePropertyGrouping[] groupings);

        DeviceProperty AsDiagnostic(params DevicePropertyGrouping[] groupings);

        DeviceProperty AsDiagnostic(IDevicePropertyPoller poller, params DevicePropertyGrouping[] groupings);

        DeviceProperty AsInfo(params DevicePropertyGrouping[] groupings);

        DeviceProperty AsDataSource();

        DeviceProperty AsDependency(IDeviceProperty dataSource, params DevicePropertyGrouping[] groupings);

        void RegisterDependency(IDeviceProperty dependency);

        void UnregisterDependency(string dependencyName);

        event EventHandler<DevicePropertyChangedEventArgs> ValueChanged;

        event EventHandler<DevicePropertyValueReceivedEventArgs> ValueReceived;

        event EventHandler<ExceptionEventArgs> QueryError;
    }

    /// <summary>A property shown and edited as a setting.</summary>
    public interface IDeviceSetting : IDeviceProperty
    {
        event EventHandler SettingSaved;

        DevicePropertyGrouping Group { get; }

        IDeviceCommandResult StorePropertyValue();

        Task StoreAsync();
    }

    /// <summary>A setting that knows whether its value is stored on the device.</summary>
    public interface IDevicePropertySetting : IDeviceSetting
    {
        bool IsStored { get; set; }
    }

    /// <summary>A property shown among the diagnostics.</summary>
    public interface IDeviceDiagnostic : IDeviceProperty
    {
    }

    /// <summary>A property whose values are collected as plot data.</summary>
    public interface IDataSourceProperty : IDeviceProperty
    {
    }

    /// <summary>Gives descriptions of categories and properties in a language.</summary>
    public interface IDescriptionProvider
    {
        string GetDescription(string key, string twoLetterIsoLanguageName);
    }
}
