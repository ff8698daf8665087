/*
 * Defines the contracts a VCG grain gage is assembled from. Commands reach their device or module
 * through IVCGCommunication, which gives them a logger provider, the command processor that puts
 * frames on the CAN port, the command registry, and a way to report errors and warnings.
 * IVCGModule adds named property storage. IVCGDevice adds the gateway's modules, settings paths
 * and command set. IH2GrainGage and IH3GrainGage add the H2 command groups and the SCiO module on
 * top.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using ELBELIA.Devices.Actuators;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.VCG.Commands;

namespace ELBELIA.Devices.VCG
{
    /// <summary>What commands need of the device or module they talk through.</summary>
    public interface IVCGCommunication
    {
        IDeviceLoggerProvider LoggerProvider { get; }
        IVCGCommandProcessor CommandProcessor { get; }
        VCGCommandRegistry CommandRegistry { get; }
        /// <summary>
        /// Commands report errors and warnings through these two calls on the device or module.
        /// </summary>
        void NotifyErrorOccurred(ErrorEventArgs e);
        void NotifyWarningOccurred(WarningEventArgs e);
    }

    /// <summary>A device or module whose properties commands read and write.</summary>
    public interface IVCGModule : IVCGCommunication, IComponentContainer
    {
        string DisplayName { get; }
        /// <summary>
        /// Because of CallerMemberName, a property getter written as get =&gt;
        /// GetValue&lt;int&gt;(); has the compiler pass that property's own name, so it reads the
        /// value stored under it.
        /// </summary>
        T GetValue<T>([CallerMemberName] string propertyName = null);
        void SetValue<T>(T value, [CallerMemberName] string propertyName = null);
        /// <summary>
        /// Unlike SetValue, this method has no CallerMemberName default, so every caller must name
        /// the property explicitly.
        /// </summary>
        void TrySetValue<T>(T value, bool coerce, string propertyName);
    }

    /// <summary>A VCG grain gage (gateway and its modules).</summary>
    public interface IVCGDevice : IVCGModule, IPlotCollector
    {
        /// <summary>
        /// The new modifier hides IVCGModule.DisplayName, so a reference typed as IVCGModule
        /// reaches the inherited member; an implementation may give the two members different
        /// bodies.
        /// </summary>
        new string DisplayName { get; }
        bool IsEnabling { get; }
        GrainGageType GrainGageType { get; }
        IVcgCommands VcgCommands { get; }
        bool IsGleanModeActive { get; }
        CciModule CciModule { get; }
        void EnterGlean();
        void ExitGlean();
        void Tare();
        string SettingsRoot { get; }
        string SettingsFilepath { get; }
        bool SkipInitialization { get; set; }
        bool IsFlush { get; }
        VCGHardwareModule DspModule { get; }
        DiagnosticModule DiagnosticModule { get; }
        IReadOnlyList<VCGHardwareModule> ActuatorModules { get; }
        IList<IDeviceModule> GetHardwareModules();
        DeviceProperty RegisterDetachedProperty(string propertyName, DevicePropertyMetadata propertyMetadata, DevicePropertyValueMetadata propertyValueMetadata);
        /// <summary>
        /// The generic overload is declared new because it hides an inherited member with the same
        /// signature from a base interface.
        /// </summary>
        new DeviceProperty<T> RegisterDetachedProperty<T>(string propertyName, DevicePropertyMetadata propertyMetadata, DevicePropertyValueMetadata propertyValueMetadata);
        void NotifySettingsChanged();
        /// <summary>
        /// The device's version returns its ErrorEventArgs directly, while
        /// IVCGCommandProcessor.NotifyCommandFailed returns it wrapped in a Task.
        /// </summary>
        ErrorEventArgs NotifyCommandFailed(VCGCommand cmd);
        void ProcessCanError(CanErrorReceivedEventArgs e);
    }

    /// <summary>Routes frames between the CAN port and the registered commands.</summary>
    public interface IVCGCommandProcessor : IDisposable
    {
        ICanPort CanPort { get; }
        bool IsEnabled { get; }
        bool EnableAdvancedDebugLogging { get; set; }
        event EventHandler<CanErrorReceivedEventArgs> CanErrorReceived;
        void Enable();
        /// <summary>
        /// The data and type arguments default to null, so a caller can send a command without
        /// supplying either.
        /// </summary>
        int Send(VCGCommand command, CanData data = null, CanCommandType? type = null);
        Task<ErrorEventArgs> NotifyCommandFailed(VCGCommand vcgCommand);
        /// <summary>
        /// Commands can be activated a whole registry at a time or one at a time through
        /// ActivateCommand.
        /// </summary>
        void ActivateCommands(VCGCommandRegistry commandRegistry);
        void ActivateCommand(VCGCommand command);
    }

    /// <summary>A part that changes its settings with the grain gage type.</summary>
    public interface IGrainGageTypeMonitor
    {
        void OnGrainGageTypeChanged(IVCGDevice gg, DevicePropertyChangedEventArgs<GrainGageType> e);
    }

    /// <summary>An actuator of a VCG grain gage.</summary>
    public interface IVCGActuator : IGateActuator
    {
        ActuatorRole Role { get; }
        /// <summary>
        /// This State hides IActuator.State, so the same object reports an ActuatorState when it is
        /// read as IActuator and a VCGActuatorState when it is read as IVCGActuator.
        /// </summary>
        new VCGActuatorState State { get; }
        ActuatorType ActuatorType { get; }
    }

    /// <summary>The gateway command set of a VCG device.</summary>
    public interface IVcgCommands : IEnumerable<VCGCommand>, IDisposable
    {
        /// <summary>
        /// The command groups are exposed as named properties here, and the interface also
        /// enumerates VCGCommand instances and is disposable.
        /// </summary>
        HeartbeatCommands Heartbeat { get; }
        Rpdo1Command H2ControlCommands { get; }
        Tpdo1Command H2StateInfo { get; }
        Tpdo2Command H2PlotData { get; }
        Tpdo4Command H2Diagnostics { get; }
        WeightSensorSdoCommands WeightSensor { get; }
        SystemSettingsCommands SystemSettings { get; }
        ActuatorCommandHost ActuatorCommands { get; }
        RemoteEnterCommand RemoteEnter { get; }
        FactoryResetCommand FactoryReset { get; }
        ActuatorMappingCommands ActuatorMapping { get; }
        GatewayErrorPdoCommand Errors { get; }
        CalibrationCommands Calibration { get; }
        TestWeightSensorCommands TestWeightSensor { get; }
    }

    /// <summary>The H2 gateway command set.</summary>
    public interface IH2VCGCommands : IVcgCommands
    {
        MoistureSensorSdoCommands MoistureSensor { get; }
        MoistureCurveCommands MoistureCurve { get; }
        LevelSensorSdoCommands LevelSensor { get; }
        EM2VersionCommands EM2Version { get; }
        SystemInfoSdoCommands SystemInfo { get; }
        ScioSdoCommands Scio { get; }
    }

    /// <summary>An H2 grain gage.</summary>
    public interface IH2GrainGage : IVCGDevice, IHMGrainGage
    {
        /// <summary>
        /// Commands is typed as the H2 command set, which extends IVcgCommands with the moisture,
        /// level, version, system-info and SCiO groups.
        /// </summary>
        IH2VCGCommands Commands { get; }
        string DeviceRoot { get; }
        bool SkipSettingsRefresh { get; set; }
        int MaxSubSampleCount { get; }
        IDiagnosticLogger CalibrationLogger { get; set; }
        double TripWeightThreshold { get; }
        void RunCalibrationCycle();
        void RunTripCycle();
    }

    /// <summary>An H3 grain gage (an H2 with a SCiO sensor).</summary>
    public interface IH3GrainGage : IH2GrainGage
    {
        /// <summary>
        /// The type is qualified as Scio.ScioModule, which picks the ScioModule defined in the Scio
        /// namespace.
        /// </summary>
        Scio.ScioModule ScioModule { get; }
        bool IsScioCommunicationDisabled { get; }
        DeviceDispatcher Dispatcher { get; }
    }
}
