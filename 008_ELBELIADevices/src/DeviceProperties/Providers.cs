using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ELBELIA.Devices.DeviceProperties
{
    /// <summary>Gives the settings of a device, in categories, and saves or refreshes them.</summary>
    public interface ISettingsProvider
    {
        IList<CategorizedPropertyContainer<IDeviceSetting>> Settings { get; }

        IDescriptionProvider DescriptionProvider { get; }

        void SaveSettings();

        void RefreshSettings();

        event EventHandler SettingsSaved;

        event EventHandler SettingsChanged;
    }

    /// <summary>Gives the information properties of a device, in categories.</summary>
    public interface IInfoProvider
    {
        IList<CategorizedPropertyContainer<IDeviceProperty>> Info { get; }
    }

    /// <summary>Gives the diagnostics of a device and switches their polling.</summary>
    public interface IDiagnosticsProvider
    {
        IList<CategorizedPropertyContainer<IDeviceDiagnostic>> Diagnostics { get; }

        bool IsDiagnosticsEnabled { get; }

        IDiagnosticLogger DiagnosticLogger { get; set; }

        void EnableDiagnostics();

        void DisableDiagnostics();

        Task EnableDiagnosticsAsync();

        Task DisableDiagnosticsAsync();

        event EventHandler DiagnosticsEnabled;

        event EventHandler DiagnosticsDisabled;
    }

    /// <summary>Gives the properties whose values are collected as plot data.</summary>
    public interface IDataSourcesProvider
    {
        IList<IDataSourceProperty> DataSources { get; }
    }
}

namespace ELBELIA.Devices
{
    /// <summary>How a diagnostic logger writes.</summary>
    public enum DiagnosticLoggerStyle
    {
        CSV_Append
    }

    /// <summary>Logs diagnostic values while diagnostics are enabled.</summary>
    public interface IDiagnosticLogger
    {
        DiagnosticLoggerStyle Style { get; }

        void AddDiagnosticNameToHeader(string name);

        void WriteHeader();

        void LogData(Dictionary<string, string> data);
    }
}
