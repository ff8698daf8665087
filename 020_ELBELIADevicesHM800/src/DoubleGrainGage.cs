/*
 * Drives two HM800 grain gages as one plot collector: a left and a right device are built from
 * separate builders over one shared CAN message provider. Most commands from the collector base go
 * to both sides, often as two parallel tasks that are waited on together, while read-only settings
 * such as data sources and units come from the left side. Events from each side are passed upward,
 * with errors and warnings prefixed by side, and collection script events become cycle and plot
 * notifications for observer 1 (left) or observer 2 (right). A count of started but unfinished
 * cycles is shared by the cycle, plot and countdown handlers; it decides when cycling ends and
 * whether an expired countdown must wait for running plots. Enabling connects the provider, resets
 * and validates modules and firmware, and runs the initialize scripts before both sides are marked
 * enabled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ELBELIA.Devices.Actuators;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.Firmware;
using ELBELIA.Devices.HM800.CAN.IO;
using ELBELIA.Devices.HM800.Modules;
using ELBELIA.Devices.HM800.Properties;
using ELBELIA.Devices.Properties;
using ELBELIA.Devices.Scripting;

namespace ELBELIA.Devices.HM800
{
  public class DoubleGrainGage : PlotCollector, IFirmwareInstallable, IHMGrainGage
  {
    /// <summary>
    /// Key under which the threshold setting is registered in the constructor and read or written
    /// by MinimumWeightThreshold.
    /// </summary>
    public static readonly string MinimumWeightThresholdPropertyName = "MinimumWeightThreshold";
    /// <summary>
    /// Starting value for ModulePingTimeout, in milliseconds, because it becomes the timeout of
    /// WaitHandle.WaitAll in RetrieveFirmwareVersions.
    /// </summary>
    private const int DefaultModulePingTimeout = 1500;
    /// <summary>
    /// Starting value for ModuleResetTimeout, which is passed to the bulk module reset and
    /// validation in ValidateModules.
    /// </summary>
    private const int DefaultModuleResetTimeout = 3000;
    private readonly IModuleMessageProvider _messageProvider;
    private readonly List<IFirmwareInstaller> _firmwareInstallers;
    /// <summary>
    /// Modules that may fail to answer without failing the enable. It is filled in the constructor,
    /// removed from the failure list in RetrieveFirmwareVersions and passed to each firmware
    /// version check.
    /// </summary>
    private readonly List<HM800Module> _ignoreMissing = new List<HM800Module>();
    private readonly string _version;
    /// <summary>
    /// Set by Connect or ValidateModules when a ConnectFailed handler asks to abort. EnableDevice
    /// clears it first and checks it after each step.
    /// </summary>
    private bool _abortConnection;
    /// <summary>
    /// Collection cycles started on either side and not yet completed. OnCycleStarted raises it,
    /// OnCycleCompleted lowers it and clamps it at zero.
    /// </summary>
    private int _cyclesStarted;
    /// <summary>
    /// True while a cycle is held back waiting for a PlotCompleted, after the countdown expired
    /// with cycles still running.
    /// </summary>
    private bool _plotQueued;

    /// <summary>
    /// Passes every script command to the left and right runners in turn. Header, module paths and
    /// variables are read from the left runner alone.
    /// </summary>
    public class DoubleScriptRunner : IDeviceScriptRunner
    {
      protected IList<IDeviceScriptRunner> Runners
      {
        get
        {
          // Device is set only after the base constructor has taken this runner, so until then the
          // list is empty and every forwarding loop does nothing.
          if (Device == null)
            return new IDeviceScriptRunner[0];
          return new List<IDeviceScriptRunner> {Device.LeftGrainGage.ScriptRunner, Device.RightGrainGage.ScriptRunner};
        }
      }

      public DoubleGrainGage Device { get; set; }
      public event EventHandler<ScriptCompletedEventArgs> CustomScriptCompleted;

      public event EventHandler<CycleScriptCompletedEventArgs> CycleScriptCompleted;

      public event EventHandler<CycleScriptStartingEventArgs> CycleScriptStarting;

      public event EventHandler<DeviceScriptCompletedEventArgs> DeviceScriptCompleted;

      public event EventHandler<DeviceScriptStartingEventArgs> DeviceScriptStarting;

      public bool HasRunningScript
      {
        // True when either side has a running script.
        get { return Runners.Any(r => r.HasRunningScript); }
      }

      public IScriptHeader Header
      {
        get { return Device.LeftGrainGage.ScriptRunner.Header; }
      }

      public IList<string> ModulePaths
      {
        get { return Device.LeftGrainGage.ScriptRunner.ModulePaths; }
      }

      public IList<ScriptVariable> Variables
      {
        get { return Device.LeftGrainGage.ScriptRunner.Variables; }
      }

      public void QueueCustomScript(string script, params ScriptVariable[] scriptVariables)
      {
        foreach (var runner in Runners)
          runner.QueueCustomScript(script, scriptVariables);
      }

      public void QueueCustomScriptFromFile(string file, params ScriptVariable[] scriptVariables)
      {
        foreach (var runner in Runners)
          runner.QueueCustomScriptFromFile(file, scriptVariables);
      }

      public void AddModulePath(string path)
      {
        foreach (var runner in Runners)
          runner.AddModulePath(path);
      }

      public void AddVariable(ScriptVariable variable)
      {
        foreach (var runner in Runners)
          runner.AddVariable(variable);
      }

      public void Dispose()
      {
        foreach (var runner in Runners)
          runner.Dispose();
      }

      public bool HasCycleScript(CycleScriptType cycleScriptType, int observer)
      {
        // True only when both sides report the script; if one side lacks it, the result is false.
        return Runners.All(r => r.HasCycleScript(cycleScriptType, observer));
      }

      public bool HasDeviceScript(DeviceScriptType deviceScriptType)
      {
        return Runners.All(r => r.HasDeviceScript(deviceScriptType));
      }

      public bool HasRunningOrQueuedCycleScript(CycleScriptType cycleScriptType, int observer)
      {
        return Runners.All(r => r.HasRunningOrQueuedCycleScript(cycleScriptType, observer));
      }

      public bool HasRunningOrQueuedDeviceScript(DeviceScriptType deviceScriptType)
      {
        return Runners.All(r => r.HasRunningOrQueuedDeviceScript(deviceScriptType));
      }

      public void LoadAssembly(string assemblyName)
      {
        foreach (var runner in Runners)
          runner.LoadAssembly(assemblyName);
      }

      public void LoadAssembly(Assembly assembly)
      {
        foreach (var runner in Runners)
          runner.LoadAssembly(assembly);
      }

      public void LoadCycleScript(CycleScriptType cycleScriptType, int observer, string script)
      {
        foreach (var runner in Runners)
          runner.LoadCycleScript(cycleScriptType, observer, script);
      }

      public void LoadCycleScriptFromFile(CycleScriptType cycleScriptType, int observer, string file)
      {
        foreach (var runner in Runners)
          runner.LoadCycleScriptFromFile(cycleScriptType, observer, file);
      }

      public void LoadDeviceScript(DeviceScriptType deviceScriptType, string script)
      {
        foreach (var runner in Runners)
          runner.LoadDeviceScript(deviceScriptType, script);
      }

      public void LoadDeviceScriptFromFile(DeviceScriptType deviceScriptType, string file)
      {
        foreach (var runner in Runners)
          runner.LoadDeviceScriptFromFile(deviceScriptType, file);
      }

      public void QueueCycleScript(CycleScriptType cycleScriptType, int observer, params ScriptVariable[] scriptVariables)
      {
        foreach (var runner in Runners)
          runner.QueueCycleScript(cycleScriptType, observer, scriptVariables);
      }

      public void QueueDeviceScript(DeviceScriptType deviceScriptType, params ScriptVariable[] scriptVariables)
      {
        foreach (var runner in Runners)
          runner.QueueDeviceScript(deviceScriptType, scriptVariables);
      }

      public void Suspend()
      {
        foreach (var runner in Runners)
          runner.Suspend();
      }
    }

    /// <summary>
    /// The runner has to exist before the base constructor runs, so it cannot get this device until
    /// the first statement. The sides are built after that, and they must exist before anything
    /// below touches them.
    /// </summary>
    public DoubleGrainGage(ICanCommunication messageProvider, IHM800Builder leftBuilder, IHM800Builder rightBuilder, IDeviceLogger logger)
      : base(new DoubleScriptRunner(), logger)
    {
      ((DoubleScriptRunner) ScriptRunner).Device = this;
      LeftGrainGage = leftBuilder.Build(logger, messageProvider);
      RightGrainGage = rightBuilder.Build(logger, messageProvider);
      // Both sides skip their own firmware post-install step. Firmware completion is handled here
      // instead, through the merged installers wired further down to
      // ValidateAfterFirmwareCompletes.
      LeftGrainGage.SkipFirmwarePostInstall = true;
      RightGrainGage.SkipFirmwarePostInstall = true;
      LeftGrainGage.IsRealTimeDataRequested = true;
      RightGrainGage.IsRealTimeDataRequested = true;


      _messageProvider = messageProvider;
      var attrs = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof (AssemblyInformationalVersionAttribute), false);
      // First throws if the executing assembly has no informational version attribute.
      _version = ((AssemblyInformationalVersionAttribute) attrs.First()).InformationalVersion;
      ModuleResetTimeout = DefaultModuleResetTimeout;
      ModulePingTimeout = DefaultModulePingTimeout;

      // The second actuator module and the console module of each side may be absent without
      // failing validation.
      IgnoreMissingModule(LeftGrainGage.ActuatorModule2);
      IgnoreMissingModule(LeftGrainGage.ConsoleModule);
      IgnoreMissingModule(RightGrainGage.ActuatorModule2);
      IgnoreMissingModule(RightGrainGage.ConsoleModule);
      // CodeBase is a URI, so the directory name keeps a "file:\" prefix that is stripped before
      // GetFullPath. Resources and Firmware\v3 are resolved as siblings of the assembly's folder;
      // if the path is empty, both roots stay null.
      var path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
      if (!string.IsNullOrEmpty(path))
      {
        var dllPath = path.Replace(@"file:\", string.Empty);
        ResourcesRoot = Path.GetFullPath(Path.Combine(dllPath, @"..\Resources"));
        FirmwareRoot = Path.GetFullPath(Path.Combine(dllPath, @"..\Firmware\v3"));
      }
      // These four handlers are what turn collection script starts and completions into observer 1
      // and observer 2 notifications.
      LeftGrainGage.ScriptRunner.CycleScriptStarting += WhenLeftCycleScriptStarting;
      LeftGrainGage.ScriptRunner.CycleScriptCompleted += WhenLeftCycleScriptCompleted;
      RightGrainGage.ScriptRunner.CycleScriptStarting += WhenRightCycleScriptStarting;
      RightGrainGage.ScriptRunner.CycleScriptCompleted += WhenRightCycleScriptCompleted;

      // Registers the threshold as a weight-sensor setting from 0 to float.MaxValue with two
      // decimals, shown in grams, kilograms or pounds.
      RegisterProperty<double>(
        MinimumWeightThresholdPropertyName,
        new DevicePropertyMetadata(
          Resource.MinimumWeightThreshold,
          Resource.MinimumWeightThreshold_Description),
        new DevicePropertyValueMetadata(
          new DecimalPropertyValueValidator(0, float.MaxValue, 2),
          new DecimalValueFormatter(4, 2),
          new DevicePropertyUnits(
            JS.Common.Units.Unit.Grams,
            JS.Common.Units.Unit.Kilograms,
            JS.Common.Units.Unit.Pounds))).AsSetting(ReservedPropertyGroupings.WeightSensorGrouping);

      _firmwareInstallers = new List<IFirmwareInstaller>();
      // Union drops duplicates, so an installer instance shared by both sides appears once. Each
      // installer type found is wrapped in one MultiFirmwareInstaller so a single update covers
      // both sides; a type with no installers adds no entry.
      var hM800FirmwareInstallers =
        LeftGrainGage.FirmwareInstallers.OfType<HM800FirmwareInstaller>()
          .Union(RightGrainGage.FirmwareInstallers.OfType<HM800FirmwareInstaller>())
          .ToList();
      if (hM800FirmwareInstallers.Count > 0)
        _firmwareInstallers.Add(new MultiFirmwareInstaller<HM800FirmwareInstaller>(hM800FirmwareInstallers.ToArray()));

      var dspFirmwareInstallers =
        LeftGrainGage.FirmwareInstallers.OfType<DspFirmwareInstaller>()
          .Union(RightGrainGage.FirmwareInstallers.OfType<DspFirmwareInstaller>())
          .ToList();
      if (dspFirmwareInstallers.Count > 0)
        _firmwareInstallers.Add(new MultiFirmwareInstaller<DspFirmwareInstaller>(dspFirmwareInstallers.ToArray()));

      var m2FirmwareInstallers =
        LeftGrainGage.FirmwareInstallers.OfType<M2FirmwareInstaller>()
          .Union(RightGrainGage.FirmwareInstallers.OfType<M2FirmwareInstaller>())
          .ToList();
      if (m2FirmwareInstallers.Count > 0)
        _firmwareInstallers.Add(new MultiFirmwareInstaller<M2FirmwareInstaller>(m2FirmwareInstallers.ToArray()));

      // Starting connects the provider if it is off; completing revalidates firmware versions.
      foreach (var installer in _firmwareInstallers)
      {
        installer.FirmwareUpdateStarting += WhenFirmwareUpdateIsStarting;
        installer.FirmwareUpdateCompleted += WhenFirmwareUpdateCompletes;
      }
      HookEvents(new List<IHMGrainGage> {LeftGrainGage, RightGrainGage});
    }

    public override System.Collections.ObjectModel.ReadOnlyCollection<IDeviceModule> DeviceModules
    {
      // A new read-only list on every call, with modules present on both sides listed once.
      get { return LeftGrainGage.DeviceModules.Union(RightGrainGage.DeviceModules).ToList().AsReadOnly(); }
    }

    public override string DisplayName
    {
      get
      {
        var hm800 = LeftGrainGage;
        // Falls back to "Double" when the left side is not built.
        return hm800 == null ? "Double" : string.Format(Resource.DoublePrefixFormat, hm800.DisplayName);
      }
    }

    public HM800Device LeftGrainGage { get; private set; }

    public int ModuleResetTimeout { get; set; }

    public HM800Device RightGrainGage { get; private set; }

    public bool SkipInitialization { get; set; }

    public bool SkipModuleValidation { get; set; }

    protected string FirmwareRoot { get; private set; }

    protected int ModulePingTimeout { get; set; }

    protected string ResourcesRoot { get; private set; }

    public string CollectionVerbage
    {
      get { return LeftGrainGage.CollectionVerbage; }
    }

    public string CollectionImagePath
    {
      get { return LeftGrainGage.CollectionImagePath; }
    }

    public IList<IFirmwareInstaller> FirmwareInstallers
    {
      get { return _firmwareInstallers; }
    }

    public void AddFirmwareSearchPath(string path)
    {
      foreach (var installer in _firmwareInstallers)
        installer.AddSearchPath(path);
    }

    public override bool IsManualCycleAllowed
    {
      get { return true; }
    }

    public override string Name
    {
      // Unlike DisplayName, this has no null check on the left side.
      get { return string.Format(Resource.DoublePrefixFormat, LeftGrainGage.Name); }
    }

    public override bool SupportsCountdown
    {
      get { return true; }
    }

    public override int TotalObservers
    {
      // Observer 1 is the left side and observer 2 the right, as used by the cycle and value
      // handlers below.
      get { return 2; }
    }

    public override string Version
    {
      get { return _version; }
    }

    public int FlushesDuringStrip
    {
      get { return 1; }
    }

    public IGrainMeasurementAggregator GrainMeasurementAggregator { get; private set; }

    public event EventHandler RemoteEnterPressed;

    public AutoManualMode AutoManualMode
    {
      get { return LeftGrainGage.AutoManualMode; }
    }

    public bool HaltOnLimitSwitchTimeout
    {
      get { return LeftGrainGage.HaltOnLimitSwitchTimeout; }
    }

    public double MinimumWeightThreshold
    {
      get { return GetPropertyValue<double>(MinimumWeightThresholdPropertyName); }
      set { SetPropertyValue(MinimumWeightThresholdPropertyName, value); }
    }

    public void SimulateRemoteEnter()
    {
      LeftGrainGage.SimulateRemoteEnter();
      RightGrainGage.SimulateRemoteEnter();
    }

    public bool IsGleanModeActive
    {
      get { return LeftGrainGage.IsGleanModeActive || RightGrainGage.IsGleanModeActive; }
    }

    public void EnterGlean()
    {
      LeftGrainGage.EnterGlean();
      RightGrainGage.EnterGlean();
    }

    public void ExitGlean()
    {
      LeftGrainGage.ExitGlean();
      RightGrainGage.ExitGlean();
    }

    public event EventHandler GleanStarted
    {
      add
      {
        LeftGrainGage.GleanStarted += value;
        RightGrainGage.GleanStarted += value;
      }
      remove
      {
        LeftGrainGage.GleanStarted -= value;
        RightGrainGage.GleanStarted -= value;
      }
    }

    public event EventHandler GleanStopped
    {
      add
      {
        LeftGrainGage.GleanStopped += value;
        RightGrainGage.GleanStopped += value;
      }
      remove
      {
        LeftGrainGage.GleanStopped -= value;
        RightGrainGage.GleanStopped -= value;
      }
    }

    public IMoistureCurveProvider MoistureCurveProvider
    {
      // Moisture curves come from the left analog module alone.
      get { return LeftGrainGage.AnalogModule; }
    }

    public IMoistureCurveConfigurable MoistureCurveConfigurable
    {
      get { return LeftGrainGage.MoistureCurveConfigurable; }
      // One assignment sets the same configurable object on both sides.
      set { LeftGrainGage.MoistureCurveConfigurable = RightGrainGage.MoistureCurveConfigurable = value; }
    }

    public IDeviceCommandResult ResetSettings(DeviceCommandCallback callback)
    {
      // The left reset gets no callback; the caller's callback and the returned result belong to
      // the right side.
      LeftGrainGage.ResetSettings(null);
      return RightGrainGage.ResetSettings(callback);
    }

    public IDataSourceProperty MoistureDataSource
    {
      get { return LeftGrainGage.MoistureDataSource; }
    }

    public bool RepetitiveWeightSupported
    {
      get { return false; }
    }

    public IDataSourceProperty TestWeightDataSource
    {
      get { return LeftGrainGage.TestWeightDataSource; }
    }

    public TestWeightType TestWeightType
    {
      get { return LeftGrainGage.TestWeightType; }
    }

    public IDataSourceProperty WeightDataSource
    {
      get { return LeftGrainGage.WeightDataSource; }
    }

    public override bool CanCollectInMode(CollectionMode collectionMode)
    {
      // Only Normal is accepted here; StartCollection may still switch the sides to one-plus-one.
      return collectionMode == CollectionMode.Normal;
    }

    public override void DisableDiagnostics()
    {
      // Both sides run at once; if either task throws, WaitAll throws an AggregateException after
      // both finish.
      var leftTask = Task.Factory.StartNew(() => LeftGrainGage.DisableDiagnostics());
      var rightTask = Task.Factory.StartNew(() => RightGrainGage.DisableDiagnostics());
      Task.WaitAll(leftTask, rightTask);
    }

    public override void EnableDiagnostics()
    {
      var leftTask = Task.Factory.StartNew(() => LeftGrainGage.EnableDiagnostics());
      var rightTask = Task.Factory.StartNew(() => RightGrainGage.EnableDiagnostics());
      Task.WaitAll(leftTask, rightTask);
    }

    public override void RefreshSettings()
    {
      // Sides are refreshed before the base so the base sees their current settings.
      LeftGrainGage.RefreshSettings();
      RightGrainGage.RefreshSettings();
      base.RefreshSettings();
    }

    public override void SaveSettings()
    {
      LeftGrainGage.SaveSettings();
      RightGrainGage.SaveSettings();
      base.SaveSettings();
    }

    public override void SetupForCollect()
    {
      // Pending commands are cleared before the PreCollection scripts run in parallel. Attachments
      // are set up only after both scripts have finished.
      LeftGrainGage.Dispatcher.ResetCommands();
      RightGrainGage.Dispatcher.ResetCommands();
      var leftTask = Task.Factory.StartNew(() => LeftGrainGage.ScriptRunner.RunDeviceScript(DeviceScriptType.PreCollection));
      var rightTask = Task.Factory.StartNew(() => RightGrainGage.ScriptRunner.RunDeviceScript(DeviceScriptType.PreCollection));
      Task.WaitAll(leftTask, rightTask);
      SetupAttachmentsForCollect();
    }

    public event EventHandler<TareWarningEventArgs> TareWarning;
    public event EventHandler Tared;

    public bool HaltOnTareWarning
    {
      get { return LeftGrainGage.HaltOnTareWarning; }
      set
      {
        LeftGrainGage.HaltOnTareWarning = value;
        RightGrainGage.HaltOnTareWarning = value;
      }
    }

    public void Tare()
    {
      LeftGrainGage.Tare();
      RightGrainGage.Tare();
    }

    public IList<IActuator> Actuators
    {
      // A new list on each call, with actuators shared by both sides listed once.
      get { return LeftGrainGage.Actuators.Union(RightGrainGage.Actuators).ToList(); }
    }

    private void HookEvents(IEnumerable<IHMGrainGage> plotCollectors)
    {
      foreach (var plotCollector in plotCollectors)
      {
        plotCollector.CollectionHaltedChanged += WhenCollectionHaltedChanges;
        plotCollector.DiagnosticsDisabled += WhenDiagnosticsDisabled;
        plotCollector.DiagnosticsEnabled += WhenDiagnosticsEnabled;
        plotCollector.ErrorOccurred += WhenErrorOccurs;
        plotCollector.Halted += WhenHalted;
        plotCollector.Resumed += WhenDeviceResumes;
        plotCollector.SettingsSaved += WhenSettingsSaved;
        plotCollector.WarningOccurred += WhenWarningOccurs;
        plotCollector.Enabled += WhenEnabled;
        plotCollector.Enabling += WhenEnabling;
        plotCollector.Disabled += WhenDisabled;
        plotCollector.Disabling += WhenDisabling;
        plotCollector.CycleRequested += WhenCycleRequested;
        plotCollector.Tared += WhenTared;
        plotCollector.TareWarning += WhenTareWarningReceived;
      }
    }

    private void WhenTareWarningReceived(object sender, TareWarningEventArgs e)
    {
      // Any sender other than the left gage is treated as the right one. The side prefix is put in
      // front of the owner on the same event args before it is raised again.
      var owner = sender.Equals(LeftGrainGage) ? Resource.DoubleGGLeftPrefix : Resource.DoubleGGRightPrefix;
      e.PropertyOwner = owner + e.PropertyOwner;
      RaiseTareWarning(e);
    }

    private void WhenTared(object sender, EventArgs e)
    {
      RaiseTared();
    }

    private void WhenCycleRequested(object sender, EventArgs e)
    {
      RaiseCycleRequested();
    }

    private void WhenDisabling(object sender, CancelEventArgs e)
    {
      RaiseDisabling(e);
    }

    private void WhenDisabled(object sender, DisabledEventArgs e)
    {
      if (LeftGrainGage.IsEnabled ^ RightGrainGage.IsEnabled)
        RaiseDeviceDisabled(new DisabledEventArgs(this, e.Reason, e.Unexpected, e.Recoverable, e.Error));
    }

    private void WhenEnabling(object sender, CancelEventArgs e)
    {
      RaiseEnabling(e);
    }

    private void WhenEnabled(object sender, EnabledEventArgs e)
    {
      // Raised only when both sides are enabled, so the first side to enable does not raise it and
      // the second does.
      if (LeftGrainGage.IsEnabled && RightGrainGage.IsEnabled)
        RaiseDeviceEnabled(new EnabledEventArgs(this, e.IsReconnect));
    }

    private void WhenWarningOccurs(object sender, WarningEventArgs e)
    {
      // A new warning is raised whose message carries the side prefix; the original args are not
      // changed.
      var owner = sender.Equals(LeftGrainGage) ? Resource.DoubleGGLeftPrefix : Resource.DoubleGGRightPrefix;
      RaiseWarningOccurred(new WarningEventArgs(string.Format("{0}{1}", owner, e.Message)));
    }

    private void WhenSettingsSaved(object sender, EventArgs e)
    {
      RaiseSettingsSaved();
    }

    private void WhenDeviceResumes(object sender, EventArgs e)
    {
      RaiseResumed();
    }

    private void WhenHalted(object sender, HaltedEventArgs e)
    {
      RaiseHalted(e);
    }

    private void WhenErrorOccurs(object sender, ErrorEventArgs e)
    {
      var owner = sender.Equals(LeftGrainGage) ? Resource.DoubleGGLeftPrefix : Resource.DoubleGGRightPrefix;
      // Here the message is changed in place on the received args.
      e.Message = owner + e.Message;
      RaiseErrorOccurred(e);
    }

    private void WhenDiagnosticsEnabled(object sender, EventArgs e)
    {
      RaiseDiagnosticsEnabled();
    }

    private void WhenDiagnosticsDisabled(object sender, EventArgs e)
    {
      RaiseDiagnosticsDisabled();
    }

    private void WhenCollectionHaltedChanges(object sender, EventArgs e)
    {
      // The pair counts as halted when either side is. The message comes from the left if it is
      // halted, otherwise from the right; when neither is halted, the left message is copied.
      if (LeftGrainGage.IsCollectionHalted || RightGrainGage.IsCollectionHalted)
      {
        CollectionHaltedMessage = LeftGrainGage.IsCollectionHalted
          ? LeftGrainGage.CollectionHaltedMessage
          : RightGrainGage.CollectionHaltedMessage;
        IsCollectionHalted = true;
      }
      else
      {
        CollectionHaltedMessage = LeftGrainGage.CollectionHaltedMessage;
        IsCollectionHalted = false;
      }
      RaiseIsCollectionHaltedChanged();
    }

    private void WhenFirmwareUpdateCompletes(object sender, EventArgs e)
    {
      ValidateAfterFirmwareCompletes();
    }

    /// <summary>
    /// A failed check disconnects and raises an unexpected, non-recoverable disable instead of
    /// throwing into the installer.
    /// </summary>
    protected void ValidateAfterFirmwareCompletes()
    {
      try
      {
        ValidateFirmwareVersions();
      }
      catch (Exception ex)
      {
        Disconnect();
        RaiseDeviceDisabled(new DisabledEventArgs(this, ex.Message, true, false));
      }
    }

    private void WhenFirmwareUpdateIsStarting(object sender, CancelEventArgs e)
    {
      // A firmware update can start while the provider is off, so it is connected first; a failed
      // connect is logged and cancels the update through e.Cancel.
      if (!_messageProvider.IsEnabled)
      {
        Logger.Debug("Enabling connection for firmware update. Skipping module validation.");
        try
        {
          Connect();
        }
        catch (Exception ex)
        {
          Logger.Error(ex.Message, ex);
          e.Cancel = true;
        }
      }
    }

    protected virtual void HandleSuccessfulReconnect()
    {
      // After a reconnect in manual collection, level triggering is turned back on for both analog
      // modules.
      if (CollectionEnabled && CollectionMode == CollectionMode.Manual)
      {
        Logger.Info(Resource.HM800Device_HandleSuccessfulReconnect_Reenabling_the_level_detect_on_a_reconnect_);
        LeftGrainGage.AnalogModule.EnableLevelTrigger();
        RightGrainGage.AnalogModule.EnableLevelTrigger();
      }
    }

    protected virtual void Initialize()
    {
      // Pending commands on both sides are cleared before the initialize scripts run in parallel.
      LeftGrainGage.Dispatcher.ResetCommands();
      RightGrainGage.Dispatcher.ResetCommands();
      try
      {
        var leftTask = Task.Factory.StartNew(() => LeftGrainGage.ScriptRunner.RunDeviceScript(DeviceScriptType.Initialize));
        var rightTask = Task.Factory.StartNew(() => RightGrainGage.ScriptRunner.RunDeviceScript(DeviceScriptType.Initialize));
        Task.WaitAll(leftTask, rightTask);
      }
      catch (Exception ex)
      {
        // Any script failure becomes a DeviceEnableException after a disconnect. Because WaitAll
        // wraps failures, the message is the aggregate one.
        HandleEnableError(ex.Message, ex);
      }
    }

    protected virtual void ValidateModules()
    {
      // A reset failure is logged and kept, and firmware validation still runs after it.
      Exception deviceResetException = null;
      try
      {
        BulkModuleHelper.ResetAndValidateModuleCommunication(DeviceModules.OfType<HM800Module>().ToList(), _ignoreMissing, ModuleResetTimeout);
      }
      catch (Exception ex)
      {
        deviceResetException = ex;
        Logger.Error(ex.Message, ex);
      }
      try
      {
        ValidateFirmwareVersions();
      }
      catch (FirmwareUpdateRequiredException ex)
      {
        HandleEnableError(ex.Message, ex);
      }
      catch (Exception ex)
      {
        Logger.Error(ex.Message, ex);
        // Handlers see the reset failure when there was one, otherwise the validation failure. An
        // Abort sets the flag and returns, and EnableDevice then disables the device instead of
        // throwing.
        var caughtException = deviceResetException ?? ex;
        var eventArgs = new ConnectFailedEventArgs {Exception = caughtException};
        if (ConnectFailed != null)
          ConnectFailed(this, eventArgs);
        if (eventArgs.Abort)
        {
          _abortConnection = true;
          return;
        }

        HandleEnableError(caughtException.Message, caughtException);
      }
    }

    protected virtual void WhenMessageProviderDisconnects(object sender, DisabledEventArgs e)
    {
      // Expected disconnects are ignored. An unrecoverable one triggers a soft reset, and a
      // recoverable one is passed up as disabled with its Recovering flag copied.
      if (!e.Unexpected)
        return;
      DisableDiagnostics();
      if (!e.Recoverable)
      {
        SoftReset();
        return;
      }
      RaiseDeviceDisabled(new DisabledEventArgs(this, e.Reason, e.Unexpected, e.Recoverable) {Recovering = e.Recovering});
    }


    protected override void Cycle(CollectionMode collectionMode)
    {
      // Only a warning is logged if cycles are still running; the new cycle still goes ahead.
      Logger.InfoFormatted("Starting Double GrainGage Cycle");
      if (_cyclesStarted > 0)
        Logger.WarnFormatted("Cycle started was at {0} when another cycle was issued", _cyclesStarted);
      // The flag is set for every mode, but only Normal mode starts a cycle on the two sides.
      IsCycling = true;
      if (collectionMode == CollectionMode.Normal)
      {
        LeftGrainGage.Cycle();
        RightGrainGage.Cycle();
      }
    }

    protected override void DisableDevice()
    {
      // The base runs first, then the provider is closed and both sides are flagged disabled.
      base.DisableDevice();
      Disconnect();
      LeftGrainGage.SetIsEnabled(false);
      RightGrainGage.SetIsEnabled(false);
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        LeftGrainGage.Dispose();
        RightGrainGage.Dispose();
      }
      base.Dispose(disposing);
    }

    protected override bool EnableDevice()
    {
      // Steps run in order: connect, then validate modules or mark them connected, then
      // initialize, then flag both sides enabled. An abort from either connect or validation
      // disables the device and returns false.
      _abortConnection = false;
      Connect();
      if (_abortConnection)
      {
        DisableDevice();
        return false;
      }
      if (!SkipModuleValidation)
      {
        // Modules are marked not connected until validation has run; when validation is skipped,
        // they are marked connected at once.
        LeftGrainGage.Dispatcher.SetModuleConnectionStatus(false);
        RightGrainGage.Dispatcher.SetModuleConnectionStatus(false);
        ValidateModules();
        if (_abortConnection)
        {
          DisableDevice();
          return false;
        }
      }
      else
      {
        LeftGrainGage.Dispatcher.SetModuleConnectionStatus(true);
        RightGrainGage.Dispatcher.SetModuleConnectionStatus(true);
      }
      if (!SkipInitialization)
        Initialize();
      LeftGrainGage.SetIsEnabled(true);
      RightGrainGage.SetIsEnabled(true);
      return true;
    }

    /// <summary>
    /// Each side queues its CountingDown device script when the countdown starts.
    /// </summary>
    protected override void NotifyCountdownTimerStarted(CollectionMode collectionMode)
    {
      LeftGrainGage.ScriptRunner.QueueDeviceScript(DeviceScriptType.CountingDown);
      RightGrainGage.ScriptRunner.QueueDeviceScript(DeviceScriptType.CountingDown);
    }

    protected override void OnCountdownTimerExpired(CollectionMode collectionMode)
    {
      if (collectionMode != CollectionMode.Normal)
        return;
      // If cycles are still running, a warning is raised and one PlotCompleted handler is attached
      // to start the cycle later. A second expiry while one is already queued is logged and
      // dropped.
      if (_cyclesStarted > 0)
      {
        Logger.WarnFormatted("Cycle started was at {0} when countdown expired", _cyclesStarted);
        RaiseWarningOccurred(new WarningEventArgs(Resources.DoubleGrainGage_OnCountdownTimerExpired_Countdown_time_appears_too_short__Previous_cycle_was_in_progress_when_countdown_expired));
        if (_plotQueued)
        {
          Logger.Error("Previous plot was already queued and countdown had expired previously");
          return;
        }
        PlotCompleted += WhenPlotCompletesAfterCountdownExpires;
        _plotQueued = true;
        return;
      }
      Cycle(collectionMode);
    }

    /// <summary>
    /// Example: with both sides cycling the count is 2; the left completion brings it to 1 and this
    /// handler returns; the right completion brings it to 0, and the handler detaches itself and
    /// starts the queued cycle.
    /// </summary>
    private void WhenPlotCompletesAfterCountdownExpires(object sender, CollectionEventArgs e)
    {
      if (_cyclesStarted > 0)
      {
        Logger.WarnFormatted("Cycle started was at {0} when plot completed after countdown expired.", _cyclesStarted);
        return;
      }
      _plotQueued = false;
      PlotCompleted -= WhenPlotCompletesAfterCountdownExpires;
      Logger.Warn("Starting queued cycle after countdown expired and plots completed.");
      Cycle(CollectionMode);
    }


    protected override void StartCollection(CollectionMode collectionMode)
    {
      // Both sides get the requested mode before the mode check can switch them.
      LeftGrainGage.CollectionMode = collectionMode;
      RightGrainGage.CollectionMode = collectionMode;
      // An H2 side refuses Normal: it takes its plain plot cycle, one-plus-one, instead.
      if (!LeftGrainGage.CanCollectInMode(collectionMode))
        LeftGrainGage.CollectionMode = RightGrainGage.CollectionMode = CollectionMode.OnePlusOne;

      // Left starts before right.
      LeftGrainGage.StartCollection();
      RightGrainGage.StartCollection();

      // Units default to none and dependencies to empty for any data source that is null.
      DevicePropertyUnits leftWeightUnits = new DevicePropertyUnits(JS.Common.Units.Unit.None), leftMoistureUnits = new DevicePropertyUnits(JS.Common.Units.Unit.None), leftTestWeightUnits = new DevicePropertyUnits(JS.Common.Units.Unit.None);
      var leftWeightDependencies = new Dictionary<string, IDeviceProperty>();
      var leftMoistureDependencies = new Dictionary<string, IDeviceProperty>();
      var leftTestWeightDependencies = new Dictionary<string, IDeviceProperty>();
      // The data sources read here are the left side's, so units and dependencies come from the
      // left. Each handler is removed before being added so repeated starts do not subscribe
      // twice.
      if (this.WeightDataSource != null)
      {
        leftWeightUnits = this.WeightDataSource.DevicePropertyUnits;
        leftWeightDependencies = this.WeightDataSource.Dependencies.ToDictionary(property => property.Name, property => property);
        LeftGrainGage.WeightDataSource.ValueReceived -= WhenLeftWeightIsRetrieved;
        LeftGrainGage.WeightDataSource.ValueReceived += WhenLeftWeightIsRetrieved;

        RightGrainGage.WeightDataSource.ValueReceived -= WhenRightWeightIsRetrieved;
        RightGrainGage.WeightDataSource.ValueReceived += WhenRightWeightIsRetrieved;
      }

      if (this.MoistureDataSource != null)
      {
        leftMoistureUnits = this.MoistureDataSource.DevicePropertyUnits;
        leftMoistureDependencies = this.MoistureDataSource.Dependencies.ToDictionary(property => property.Name, property => property);
        LeftGrainGage.MoistureDataSource.ValueReceived -= WhenLeftMoistureIsRetrieved;
        LeftGrainGage.MoistureDataSource.ValueReceived += WhenLeftMoistureIsRetrieved;

        RightGrainGage.MoistureDataSource.ValueReceived -= WhenRightMoistureIsRetrieved;
        RightGrainGage.MoistureDataSource.ValueReceived += WhenRightMoistureIsRetrieved;
      }
      if (this.TestWeightDataSource != null)
      {
        leftTestWeightUnits = this.TestWeightDataSource.DevicePropertyUnits;
        leftTestWeightDependencies = this.TestWeightDataSource.Dependencies.ToDictionary(property => property.Name, property => property);
        LeftGrainGage.TestWeightDataSource.ValueReceived -= WhenLeftTestWeightIsRetrieved;
        LeftGrainGage.TestWeightDataSource.ValueReceived += WhenLeftTestWeightIsRetrieved;

        RightGrainGage.TestWeightDataSource.ValueReceived -= WhenRightTestWeightIsRetrieved;
        RightGrainGage.TestWeightDataSource.ValueReceived += WhenRightTestWeightIsRetrieved;
      }

      // A new aggregator is built on every start, using the threshold as it is at this moment.
      GrainMeasurementAggregator = new GrainMeasurementAggregator(
        leftWeightUnits,
        leftWeightDependencies,
        leftMoistureUnits,
        leftMoistureDependencies,
        leftTestWeightUnits,
        leftTestWeightDependencies,
        MinimumWeightThreshold);
    }

    protected override void StopCollection(CollectionMode collectionMode)
    {
      LeftGrainGage.StopCollection();
      RightGrainGage.StopCollection();
    }

    /// <summary>
    /// Cycle script completions reach OnCycleCompleted through the left and right handlers instead
    /// of the base.
    /// </summary>
    protected override void WhenCycleScriptCompletes(object sender, CycleScriptCompletedEventArgs e)
    {
    }

    protected void CleanupAfterFailure(string message, Exception exception)
    {
      // Each stage has its own try so that a failure in shutdown or in stopping collection still
      // leads to the disconnect and the disabled event.
      try
      {
        DisableDiagnostics();
        ScriptRunner.Suspend();
        LeftGrainGage.Dispatcher.ResetCommands();
        RightGrainGage.Dispatcher.ResetCommands();
      }
      catch (Exception ex)
      {
        Logger.Error("An error occurred while shutting down the script engine.", ex);
      }
      if (CollectionEnabled)
      {
        try
        {
          IsCycling = false;
          StopCollection();
        }
        catch (Exception ex)
        {
          Logger.Error("An error occurred while stopping collection.", ex);
        }
      }
      Disconnect();
      RaiseDeviceDisabled(new DisabledEventArgs(this, message, true, false, exception));
    }

    protected void Connect()
    {
      // Any running process with this name is ended, with a half-second pause after each, before
      // the provider is enabled.
      foreach (var process in Process.GetProcessesByName("ELBELIA.CANIO.Service"))
      {
        process.Kill();
        Logger.Warn("Found previously running CANIO service.  Killing the process before enabling device.");
        Thread.Sleep(500);
      }
      try
      {
        var moduleAddresses = LeftGrainGage.Dispatcher.ModuleAddresses.Union(RightGrainGage.Dispatcher.ModuleAddresses).ToArray();
        // A CAN service provider is enabled with no arguments; any other provider gets the
        // combined module addresses of both sides.
        var service = _messageProvider as ICanCommunication;
        if (service != null)
          service.Enable();
        else
          _messageProvider.Enable(moduleAddresses);
        LeftGrainGage.Dispatcher.ResetCommands();
        RightGrainGage.Dispatcher.ResetCommands();
      }
      catch (HM800MessageProviderException ex)
      {
        var eventArgs = new ConnectFailedEventArgs {Exception = ex};
        if (ConnectFailed != null)
          ConnectFailed(this, eventArgs);
        // Unless a handler sets Handled, the failure is thrown again as a DeviceEnableException.
        // If it is handled, Abort decides whether EnableDevice gives up. Other exception types
        // pass through.
        if (!eventArgs.Handled)
          throw new DeviceEnableException(ex.Message, ex);
        if (eventArgs.Abort)
          _abortConnection = true;
      }
    }

    public event EventHandler<ConnectFailedEventArgs> ConnectFailed;

    protected void Disconnect()
    {
      try
      {
        // A provider failure is logged, and the modules below are still marked unavailable.
        if (_messageProvider != null)
          _messageProvider.Disable();
      }
      catch (Exception ex)
      {
        Logger.Error(ex.Message, ex);
      }
      foreach (var canModule in LeftGrainGage.Dispatcher.Modules.Union(RightGrainGage.Dispatcher.Modules))
      {
        var hm800Module = canModule as IHM800Module;
        if (hm800Module != null)
        {
          // For HM800 modules, any firmware update is stopped and pending commands are cleared
          // before the connection is marked unavailable.
          hm800Module.StopFirmwareUpdate();
          hm800Module.ResetCommands();
        }
        canModule.ConnectionAvailable = false;
      }
    }

    protected void HandleEnableError(string errorMessage)
    {
      HandleEnableError(errorMessage, null);
    }

    /// <summary>
    /// Never returns normally: it tries to disconnect, logs any failure, then throws.
    /// </summary>
    protected void HandleEnableError(string errorMessage, Exception innerException)
    {
      try
      {
        Disconnect();
      }
      catch (Exception ex)
      {
        Logger.Error(ex.Message, ex);
      }
      throw new DeviceEnableException(errorMessage, innerException);
    }

    protected void IgnoreMissingModule(HM800Module module)
    {
      // Guards against adding the same module twice.
      if (!_ignoreMissing.Contains(module))
        _ignoreMissing.Add(module);
    }

    private void RetrieveFirmwareVersions(bool ignoreModulesInBootloader)
    {
      var results = new Dictionary<DeviceModule, IDeviceCommandResult>();
      var canModules = LeftGrainGage.Dispatcher.Modules.Union(RightGrainGage.Dispatcher.Modules);
      // With the flag set, modules in the bootloader are left out, since they are not asked for
      // build info.
      var modules =
        !ignoreModulesInBootloader
          ? canModules
          : canModules.OfType<HM800Module>().Where(module => !module.InBootloader);
      try
      {
        Task.Factory.StartNew(() =>
        {
          var waitHandles = new List<WaitHandle>();
          // Each HM800 module gets a fresh build-info request, and all the wait handles are then
          // waited on together for up to ModulePingTimeout milliseconds.
          foreach (var module in modules.OfType<HM800Module>())
          {
            module.ResetCommand(CommandIdentifier.BuildInfo);
            var result = module.RetrieveBuildInfo();
            results.Add(module, result);
            waitHandles.Add(result.CommandWaitHandle);
          }
          
          if (results.Count > 0 && waitHandles.Count == 0)
          {
            waitHandles.Add(results.First().Value.CommandWaitHandle);
          }

          if (waitHandles.Count > 0)
          {
            WaitHandle.WaitAll(waitHandles.ToArray(), ModulePingTimeout);
          }
        }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default).Wait();
        // A module whose request did not complete successfully counts as failed unless it is in
        // the ignore list.
        var failedResults = results.Where(result => !result.Value.CompletedSuccessfully).Select(result => result.Key).ToList();
        foreach (HM800Module module in _ignoreMissing)
        {
          if (failedResults.Contains(module))
          {
            failedResults.Remove(module);
          }
        }

        if (failedResults.Count > 0)
        {
          string message;
          if (failedResults.Count == 1)
            message = string.Format(CultureInfo.CurrentCulture, Resource.HM800Device_RetrieveFirmwareVersions_Failed_to_communicate_with_the__0__module_, failedResults[0].ModuleName);
          else
          {
            var messageBuilder = new StringBuilder();
            messageBuilder.AppendLine(Resource.HM800Device_RetrieveFirmwareVersions_Failed_to_communicate_with_the_following_modules_);
            messageBuilder.AppendLine();
            foreach (var module in failedResults)
              messageBuilder.Append(string.Format(CultureInfo.CurrentCulture, "{0}, ", module.ModuleName));
            // Example with modules A and B: the text ends in "A, B, "; Trim removes the trailing
            // space and Trim(',') the trailing comma, leaving "A, B".
            message = messageBuilder.ToString().Trim().Trim(',');
          }
          throw new ModuleCommunicationFailedException(message, failedResults.ToArray());
        }
      }
      finally
      {
        // Results are disposed whether the check passed or threw.
        foreach (var result in results)
          result.Value.Dispose();
      }
    }

    private void SoftReset()
    {
      try
      {
        // The provider is disabled and enabled again with both sides' addresses, then the modules
        // are asked for build info. Success is reported as a reconnect enable, and any failure
        // falls to CleanupAfterFailure.
        Logger.Error("Communication with the device failed. Performing a reset of the message provider to try and fix it.");
        Disconnect();
        var moduleAddresses = LeftGrainGage.Dispatcher.ModuleAddresses.Union(RightGrainGage.Dispatcher.ModuleAddresses).ToArray();
        _messageProvider.Enable(moduleAddresses);
        RetrieveFirmwareVersions(false);
        RaiseDeviceEnabled(new EnabledEventArgs(this, true));
        HandleSuccessfulReconnect();
        Logger.Error("Communication with the device restored.");
      }
      catch (Exception ex)
      {
        CleanupAfterFailure(Resource.HM800_UnableToRestoreConnection, ex);
      }
    }

    private void ValidateFirmwareVersions()
    {
      foreach (var installer in FirmwareInstallers)
      {
        // Each merged installer checks both sides' modules, skipping those in the ignore list.
        installer.ValidateFirmwareVersionRequirement(_ignoreMissing.Cast<IDeviceModule>().ToList(), ModulePingTimeout);
      }
    }

    private void WhenLeftCycleScriptCompleted(object sender, CycleScriptCompletedEventArgs e)
    {
      Logger.InfoFormatted("Completing left {0} script", e.ScriptType);
      if (e.ScriptType == CycleScriptType.Collection)
      {
        // Cycle completion comes before plot completion, so the count is already lowered when
        // PlotCompleted handlers such as the queued-cycle handler run.
        OnCycleCompleted(1, 1, false);
        OnPlotCompleted(1, 1);
      }
    }

    private void WhenLeftCycleScriptStarting(object sender, CycleScriptStartingEventArgs e)
    {
      if (e.ScriptType == CycleScriptType.Collection)
      {
        // Plot start comes before cycle start, and the cycle number is always 1.
        OnPlotStarted(1, 1);
        OnCycleStarted(1, 1, false);
      }
    }

    private void WhenLeftMoistureIsRetrieved(object sender, DevicePropertyValueReceivedEventArgs e)
    {
      // Values are dropped when collection is off, before the first StartCollection has built an
      // aggregator, for diagnostic reads, or when the left moisture source is disabled.
      if (!CollectionEnabled || GrainMeasurementAggregator == null || e.Diagnostic || !MoistureDataSource.IsEnabled)
        return;
      GrainMeasurementAggregator.SetMoistureData((double) e.Value, 1, CurrentCycle, e.DependencyValues);
    }

    private void WhenLeftTestWeightIsRetrieved(object sender, DevicePropertyValueReceivedEventArgs e)
    {
      if (!CollectionEnabled || GrainMeasurementAggregator == null || e.Diagnostic || !TestWeightDataSource.IsEnabled)
        return;
      GrainMeasurementAggregator.SetTestWeightData((double) e.Value, 1, CurrentCycle, e.DependencyValues);
    }

    private void WhenLeftWeightIsRetrieved(object sender, DevicePropertyValueReceivedEventArgs e)
    {
      // Weight values, unlike moisture and test weight, have no enabled check on their source.
      if (!CollectionEnabled || GrainMeasurementAggregator == null || e.Diagnostic)
        return;
      GrainMeasurementAggregator.SetWeightData((double) e.Value, 1, CurrentCycle, e.DependencyValues);
    }

    private void WhenRightCycleScriptCompleted(object sender, CycleScriptCompletedEventArgs e)
    {
      Logger.InfoFormatted("Completing right {0} script", e.ScriptType);
      if (e.ScriptType == CycleScriptType.Collection)
      {
        OnCycleCompleted(2, 1, false);
        OnPlotCompleted(2, 1);
      }
    }

    protected override void OnCycleCompleted(int observer, int currentCycle, bool flush)
    {
      base.OnCycleCompleted(observer, currentCycle, flush);
      // Example: at 1, a completion gives 0 and cycling ends. An extra completion at 0 gives -1,
      // which is logged and reset to 0.
      _cyclesStarted--;
      if (_cyclesStarted < 0)
      {
        Logger.Warn("Cycles started cannot be less than 0");
        _cyclesStarted = 0;
      }
      if (_cyclesStarted == 0)
      {
        IsCycling = false;
      }
    }

    protected override void OnPlotCompleted(int observer, int currentCycle)
    {
      base.OnPlotCompleted(observer, currentCycle);
      // A plot stays in progress while cycles remain or a cycle is queued behind an expired
      // countdown.
      IsPlotInProgress = _cyclesStarted > 0 || _plotQueued;
      if (_cyclesStarted > 0)
        Logger.InfoFormatted("{0} cycles were still in progress when cycle completed on observer {1}", _cyclesStarted, observer);
    }

    protected override void OnCycleStarted(int observer, int currentCycle, bool flush)
    {
      base.OnCycleStarted(observer, currentCycle, flush);
      _cyclesStarted++;
      // One cycle per side is expected, so a count above 2 is logged but still allowed.
      if (_cyclesStarted > 2)
        Logger.WarnFormatted("Cycles started was {0} which is greater than the maximum allowed of 2", _cyclesStarted);
      IsCycling = true;
      IsPlotInProgress = true;
    }

    private void WhenRightCycleScriptStarting(object sender, CycleScriptStartingEventArgs e)
    {
      if (e.ScriptType == CycleScriptType.Collection)
      {
        OnPlotStarted(2, 1);
        OnCycleStarted(2, 1, false);
      }
    }

    private void WhenRightMoistureIsRetrieved(object sender, DevicePropertyValueReceivedEventArgs e)
    {
      if (!CollectionEnabled || GrainMeasurementAggregator == null || e.Diagnostic || !MoistureDataSource.IsEnabled)
        return;
      GrainMeasurementAggregator.SetMoistureData((double) e.Value, 2, CurrentCycle, e.DependencyValues);
    }

    private void WhenRightTestWeightIsRetrieved(object sender, DevicePropertyValueReceivedEventArgs e)
    {
      if (!CollectionEnabled || GrainMeasurementAggregator == null || e.Diagnostic || !TestWeightDataSource.IsEnabled)
        return;
      GrainMeasurementAggregator.SetTestWeightData((double) e.Value, 2, CurrentCycle, e.DependencyValues);
    }

    private void WhenRightWeightIsRetrieved(object sender, DevicePropertyValueReceivedEventArgs e)
    {
      if (!CollectionEnabled || GrainMeasurementAggregator == null || e.Diagnostic)
        return;
      GrainMeasurementAggregator.SetWeightData((double) e.Value, 2, CurrentCycle, e.DependencyValues);
    }

    protected virtual void RaiseTareWarning(TareWarningEventArgs e)
    {
      // The event is raised only if it has subscribers.
      TareWarning?.Invoke(this, e);
    }

    protected virtual void RaiseTared()
    {
      Tared?.Invoke(this, EventArgs.Empty);
    }
  }
}
