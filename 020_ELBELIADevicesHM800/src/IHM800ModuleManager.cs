using System;
using System.ComponentModel;
using ELBELIA.Devices.HM800.Modules;

namespace ELBELIA.Devices.HM800
{
    /// <summary>
    /// Owns the module connection, attachment and firmware updates for one PlotCollector device.
    /// </summary>
    public interface IHM800ModuleManager
    {
        #region Properties

        ModuleReplyDispatcher Dispatcher { get; }
        IModuleMessageProvider MessageProvider { get; }

        /// <summary>
        /// Gets the logger to be used by the device.
        /// </summary>
        IDeviceLogger Logger { get; }

        /// <summary>
        /// Gets the managed module device associated with this device.
        /// </summary>
        IManagedHM800Modules<PlotCollector> ModuleDevice { get; }

        /// <summary>
        /// Gets the device associated with this instance of <see cref="IHM800ModuleManager"/>. 
        /// </summary>
        /// <remarks>Provided for use in subclasses that may wish to call device methods directly.</remarks>
        PlotCollector Device { get; }
        /// <summary>
        /// The ping and reset timeouts may be changed while the manager is in use.
        /// </summary>
        Int32 ModulePingTimeout { get; set; }
        Int32 ModuleResetTimeout { get; set; }
        HM800ModuleBuilder ModuleBuilder { get; }
        /// <summary>
        /// Callers can check this to avoid module actions while an update is in progress.
        /// </summary>
        Boolean IsFirmwareUpdating { get; }
        /// <summary>
        /// These flags loosen startup checks and error handling; set them before Connect or
        /// EnableDevice.
        /// </summary>
        Boolean IgnoreUnexpectedModuleReset { get; set; }
        Boolean SkipInitialization { get; set; }
        Boolean SkipModuleValidation { get; set; }
        string FirmwareRoot { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Marks a module as allowed to be absent, so its absence is not treated as a fault.
        /// </summary>
        void IgnoreMissingModule(HM800Module module);
        void AttachActuatorModule(ActuatorModule actuatorModule);
        void AttachModule(HM800Module module);
        void AttachAnalogModule(AnalogModule analogModule);
        void AttachFrontPanelModule(ConsoleModule consoleModule);

        #endregion
        event EventHandler FirmwareUpdateCompleted;

        event EventHandler<CancelEventArgs> FirmwareUpdateStarting;

        event EventHandler<ELBELIA.Devices.Firmware.FirmwareUpdatingEventArgs> FirmwareUpdating;

        /// <summary>
        /// A handler can cancel the disconnect of the message provider through CancelEventArgs.
        /// </summary>
        event EventHandler<System.ComponentModel.CancelEventArgs> MessageProviderDisconnecting;

        /// <summary>
        /// Enables this device.
        /// </summary>
        /// <returns><c>True</c> if device began enabling.  <c>False</c> if device was already enabled or enabling.</returns>
        bool EnableDevice();

        void UpdateFirmware(HM800Firmware firmware, params HM800Module[] modules);
        void Disconnect();
        void UpdateFirmware(string firmwarePath, params HM800Module[] modules);
        void Dispose();
        void Connect();
        /// <summary>
        /// The ActuatorModule to detach is passed in by the caller.
        /// </summary>
        void DetatchActuatorModule(ActuatorModule lastModule);
    }
}
