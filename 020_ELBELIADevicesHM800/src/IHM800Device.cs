using System;
using System.Collections.Generic;
using ELBELIA.Devices.Actuators;
using ELBELIA.Devices.Firmware;
using ELBELIA.Devices.HM800.Modules;

namespace ELBELIA.Devices.HM800
{
    /// <summary>
    /// Main scripted HM800 grain gauge contract; it combines plot collection, taring, actuators,
    /// measurement and firmware updates.
    /// </summary>
    public interface IHM800Device : IDisposable, IHMGrainGage, IScriptedDevice, IPlotCollector, ITarableDevice, IActuatorProvider, IGrainMeasurer, IFirmwareInstallable, ICalibrationCycle, IHM800FirmwareUpdater
    {
        event EventHandler<PrintErrorEventArgs> PrintError;

        /// <summary>
        /// Read-only; the device itself advances the cycle count.
        /// </summary>
        int CurrentCycle { get; }
        ModuleReplyDispatcher Dispatcher { get; }
        string ImagePath { get; }
        /// <summary>
        /// The timeouts are settable at runtime. The units are not set by this interface.
        /// </summary>
        int ModulePingTimeout { get; set; }
        int ModuleResetTimeout { get; set; }
        bool MoistureEnabled { get; }
        bool PrinterEnabled { get; set; }
        string PythonModuleRoot { get; }
        string ResourcesRoot { get; }
        string ScriptRoot { get; }
        int SettingsRefreshTimeout { get; set; }
        bool TestWeightEnabled { get; }
        bool WeightEnabled { get; }
        string EmulatorDirectory { get; set; }

        /// <summary>
        /// Signals that new device settings have been received.
        /// </summary>
        event EventHandler SettingsChanged;

        /// <summary>
        /// Gets or sets a value indicating whether this device is polling the module to check for real-time data.
        /// </summary>
        /// <value>
        ///   <c>true</c> if polling is enabled; otherwise, <c>false</c>.
        /// </value>
        bool IsRealTimeDataRequested { get; set; }
        /// <summary>
        /// Returns only the modules that accept firmware updates.
        /// </summary>
        IList<HM800FirmwareModule> GetFirmwareUpdateableModules();
    }
}
