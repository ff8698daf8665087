/*
 * Declares the capabilities a device can offer: enabling, naming, plot collection in cycles, grain
 * measurement, taring, gleaning and field location. IDevice builds on IEnableable and several
 * provider interfaces, and IPlotCollector and IHMGrainGage add further capabilities on top of it.
 * IPlotCollectorAttachment lets another IDevice join a collector through AttachAttachment and be
 * called at its plot, cycle and script hooks. Many members are Tasks or events, so callers either
 * await a change or subscribe to it. FieldLocationInfo is the only class here: a map position
 * whose map, range and row are fixed when it is constructed, with optional coordinates.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using ELBELIA.Devices.Actuators;
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.Scripting;

namespace ELBELIA.Devices
{
    /// <summary>Something that can be enabled and disabled.</summary>
    public interface IEnableable
    {
        bool IsEnabled { get; }

        Task Enable();

        /// <summary>
        /// The saveSettings flag defaults to true, so a plain Disable() call passes true. Pass
        /// false explicitly to disable with the flag off.
        /// </summary>
        Task Disable(bool saveSettings = true);

        event EventHandler<EnabledEventArgs> Enabled;

        /// <summary>
        /// Enabling and Disabling give subscribers a CancelEventArgs, whose Cancel flag a handler
        /// may set.
        /// </summary>
        event EventHandler<CancelEventArgs> Enabling;

        event EventHandler<CancelEventArgs> Disabling;

        event EventHandler<DisabledEventArgs> Disabled;
    }

    /// <summary>The application's view of a device.</summary>
    public interface IDevice : IEnableable, IComponentContainer, ISettingsProvider, IInfoProvider, IDiagnosticsProvider, IDataSourcesProvider
    {
        string Name { get; }

        string DisplayName { get; }

        string Version { get; }

        string ImagePath { get; }

        IDeviceLogger Logger { get; }

        bool EnableEmulator { get; set; }

        bool SupportsEmulation { get; }

        bool IsDeveloperModeActive { get; set; }

        /// <summary>
        /// Exposed as a ReadOnlyCollection, so callers can read the modules but cannot add or
        /// remove them through this property.
        /// </summary>
        System.Collections.ObjectModel.ReadOnlyCollection<IDeviceModule> DeviceModules { get; }

        /// <summary>
        /// Both lookups find a value by data source, observer, range and row. The plot lookup takes
        /// the number of completed cycles, while GetCycleValue takes the current cycle.
        /// </summary>
        PlotValue GetPlotValue(IDataSourceProperty dataSource, int observer, int completedCycles, int range, int row);

        CycleValue GetCycleValue(IDataSourceProperty dataSource, int observer, int currentCycle, int range, int row);

        event EventHandler<ErrorEventArgs> ErrorOccurred;

        event EventHandler<WarningEventArgs> WarningOccurred;
    }

    /// <summary>A device that collects plots in cycles.</summary>
    public interface IPlotCollector : IDevice
    {
        CollectionMode CollectionMode { get; set; }

        /// <summary>
        /// This interface gives no setter. EnableCollection and DisableCollection are the members
        /// it offers for changing the value, and CollectionEnabledChanged is the matching event.
        /// </summary>
        bool CollectionEnabled { get; }

        int TotalObservers { get; }

        int CurrentObserver { get; }

        int CurrentCycle { get; }

        bool IsCycling { get; }

        bool IsPlotInProgress { get; }

        bool IsManualCycleAllowed { get; }

        bool SupportsCountdown { get; }

        bool IsCollectionHalted { get; }

        string CollectionHaltedMessage { get; }

        CycleQueuingMode CycleQueuingMode { get; }

        IList<IPlotCollectorAttachment> AttachedDevices { get; }

        bool CanCollectInMode(CollectionMode collectionMode);

        void SetupForCollect();

        Task StartCollection();

        Task StopCollection();

        Task EnableCollection();

        Task DisableCollection();

        void Cycle();

        Task NotifyCountdownTimerStarted();

        Task NotifyCountdownTimerExpired();

        /// <summary>
        /// The argument is itself an IDevice and an ICollectionAware, so the collector can reach
        /// its DataPosition and Identifiers as well as its hooks.
        /// </summary>
        void AttachAttachment(IPlotCollectorAttachment device);

        void DetachAttachment(IPlotCollectorAttachment device);

        event EventHandler<CollectionEventArgs> PlotStarted;

        event EventHandler<CollectionEventArgs> PlotCompleted;

        event EventHandler<CollectionEventArgs> CycleStarted;

        event EventHandler<CollectionEventArgs> CycleCompleted;

        event EventHandler CycleRequested;

        event EventHandler CollectionModeChanged;

        event EventHandler<CollectionEnabledChangedArgs> CollectionEnabledChanged;

        event EventHandler CollectionHaltedChanged;

        event EventHandler<HaltedEventArgs> Halted;

        event EventHandler Resumed;
    }

    /// <summary>A device attached to a plot collector, hooked into its cycles and plots.</summary>
    public interface IPlotCollectorAttachment : IDevice, ICollectionAware
    {
        void AttachToCollector(IPlotCollector collector);

        void DetachFromCollector(IPlotCollector collector);

        /// <summary>
        /// The hooks come in pre and post pairs for plots, cycles and scripts, and each is given
        /// the observer. The cycle hooks also take a flush flag, and PostScriptHook receives the
        /// script's status, error code and exception.
        /// </summary>
        void PrePlotHook(int observer, int currentCycle, int cyclesCompleted);

        void PostPlotHook(int observer, int currentCycle, int completedCycles);

        void PreCycleHook(int observer, int cycle, int completedCycles, bool flush);

        void PostCycleHook(int observer, int cycle, int completedCycles, bool flush);

        void PreScriptHook(int observer, CycleScriptType scriptType);

        void PostScriptHook(int observer, CycleScriptType scriptType, DeviceScriptStatus scriptStatus, int errorCode, Exception exception);

        void CompleteCycle(int observer, int cycle, int completedCycles, bool flush);

        void CompletePlot(int observer, int currentCycle, int completedCycles);

        void HandleEnterPress();
    }

    /// <summary>An attachment that is told about each grain gage reading.</summary>
    public interface IGrainGageAttachment
    {
        /// <summary>The cycle locks the attachment holds on the grain gage.</summary>
        CycleLock LockAsserted { get; }

        /// <summary>Milliseconds the attachment adds to the grain gage's script timeout.</summary>
        int ScriptTimeoutExtension { get; }

        void OnDataRetrieved(GrainGageCycleData data);

        event EventHandler<CycleLock> LockAssertionChanged;
    }

    /// <summary>A device driven by scripts.</summary>
    public interface IScriptedDevice
    {
        IDeviceScriptRunner ScriptRunner { get; }
    }

    /// <summary>A device whose sensors can be tared.</summary>
    public interface ITarableDevice
    {
        bool HaltOnTareWarning { get; set; }

        void Tare();

        event EventHandler Tared;

        event EventHandler<TareWarningEventArgs> TareWarning;
    }

    /// <summary>A device that measures weight, moisture and test weight.</summary>
    public interface IGrainMeasurer
    {
        /// <summary>
        /// A default interface member: an implementer that does not declare its own
        /// MoistureRequired reports Required.
        /// </summary>
        MoistureRequirementType MoistureRequired => MoistureRequirementType.Required;

        /// <summary>
        /// Also a default member: an implementer that does not declare MoistureConnected reports
        /// true.
        /// </summary>
        bool MoistureConnected => true;

        bool RepetitiveWeightSupported { get; }

        IDeviceProperty FindInfoByPropertyName(string propertyName, DevicePropertyGrouping grouping);

        IDataSourceProperty WeightDataSource { get; }

        IDataSourceProperty MoistureDataSource { get; }

        IDataSourceProperty TestWeightDataSource { get; }

        TestWeightType TestWeightType { get; }

        double MinimumWeightThreshold { get; }

        int FlushesDuringStrip { get; }

        IGrainMeasurementAggregator GrainMeasurementAggregator { get; }
    }

    /// <summary>A grain gage in the HM family.</summary>
    public interface IHMGrainGage : IPlotCollector, IScriptedDevice, IGrainMeasurer, ITarableDevice, IActuatorProvider, ICollectionInfo
    {
        IMoistureCurveProvider MoistureCurveProvider { get; }

        IMoistureCurveConfigurable MoistureCurveConfigurable { get; set; }

        string CollectionVerbage { get; }

        string CollectionImagePath { get; }

        AutoManualMode AutoManualMode { get; }

        bool HaltOnLimitSwitchTimeout { get; }

        bool IsGleanModeActive { get; }

        void EnterGlean();

        void ExitGlean();

        void SimulateRemoteEnter();

        void AddFirmwareSearchPath(string path);

        /// <summary>
        /// The callback defaults to null, so a caller may pass nothing and rely on the returned
        /// IDeviceCommandResult alone.
        /// </summary>
        IDeviceCommandResult ResetSettings(DeviceCommandCallback callback = null);

        event EventHandler GleanStarted;

        event EventHandler GleanStopped;

        event EventHandler RemoteEnterPressed;
    }

    /// <summary>Whether the console runs cycles by itself or on the operator's command.</summary>
    public enum AutoManualMode
    {
        /// <summary>
        /// With no explicit values, AutomaticMode is 0 and Manual is 1. A field of this type that
        /// was never assigned therefore reads as AutomaticMode.
        /// </summary>
        AutomaticMode,
        Manual
    }

    /// <summary>A device that can run a calibration cycle.</summary>
    public interface ICalibrationCycle
    {
        void RunCalibrationCycle();
    }

    /// <summary>A device that takes sub-samples of a plot.</summary>
    public interface ISubSampleDevice
    {
        int MaxSubSampleCount { get; }

        int CurrentSubCycle { get; }

        event EventHandler<SubSampleEventArgs> SubSampleStarted;

        event EventHandler<SubSampleEventArgs> SubSampleCompleted;
    }

    /// <summary>A device that trips cycles by weight.</summary>
    public interface IWeightTripDevice
    {
        double TripWeightThreshold { get; }
    }

    /// <summary>Marks a device that can glean (collect between plots).</summary>
    public interface IHMGleanable
    {
    }

    /// <summary>Marks a device that talks to its modules over the CAN bus.</summary>
    public interface IHmCanModule
    {
    }

    /// <summary>Gives the plot the machine is on (map, range and row).</summary>
    public interface IFieldLocationProvider
    {
        /// <summary>
        /// Declares both a settable IsEnabled and the asynchronous Enable and Disable. Unlike
        /// IEnableable.Disable, this Disable takes no saveSettings flag.
        /// </summary>
        bool IsEnabled { get; set; }

        bool IsGeoLocationAvailable { get; set; }

        Task Enable();

        Task Disable();

        Task<FieldLocationInfo> GetLocation();
    }

    /// <summary>A plot position in a map.</summary>
    public class FieldLocationInfo
    {
        /// <summary>
        /// No check is made on the arguments, so a null map or a negative range or row is stored as
        /// given.
        /// </summary>
        public FieldLocationInfo(string map, int range, int row)
        {
            Map = map;
            Range = range;
            Row = row;
        }

        public string Map { get; }

        public int Range { get; }

        public int Row { get; }

        /// <summary>
        /// Latitude and Longitude are null until assigned, so a null value means no coordinate was
        /// set for this position.
        /// </summary>
        public double? Latitude { get; set; }

        public double? Longitude { get; set; }

        /// <summary>
        /// Joins map, range and row with hyphens, so map North, range 3 and row 12 give North-3-12.
        /// A null map leaves the first part empty, as in -3-12, and the coordinates are never
        /// included.
        /// </summary>
        public override string ToString() => $"{Map}-{Range}-{Row}";
    }
}
