/*
 * Drives an H2 grain gage on top of VCGDevice. The constructor builds the command registry,
 * modules, property registrations, firmware installer and script header. Load and EnableDevice
 * then resolve folders, copy default curves, load and validate the Python cycle and device
 * scripts, and bring the node to an operational state. During collection, VCG plot, cycle and
 * sub-cycle start and complete events queue strip or flush scripts, record timings in
 * GrainMeasurementAggregator, and hand measurement frames to DataReceived listeners and attached
 * grain gage attachments. A per-observer set of Synchronizer gates orders these handlers:
 * sub-cycle data and completion come before cycle work, and cycle work comes before plot work,
 * while much other behaviour switches on GrainGageType.
 */
using static ELBELIA.Devices.VCG.VCG;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using ELBELIA.Devices.Actuators;
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.Firmware;
using ELBELIA.Devices.Scripting;
using ELBELIA.Devices.VCG.Commands;
using ELBELIA.Devices.VCG.DeviceProperties;
using ELBELIA.Devices.VCG.Emulator.H2;
using ELBELIA.Devices.VCG.Properties;
using JS.Common;
using JS.Common.Units;
using JetBrains.Annotations;
using Resource = ELBELIA.Devices.Properties.Resource;

namespace ELBELIA.Devices.VCG
{
	/// <summary>
	///     Base class for all H2 graingage devices
	/// </summary>
	public class H2GrainGage : VCGDevice, IH2GrainGage
	{
		/// <summary>
		/// Returned as Name, and used by the public constructor as the device name for both the
		/// base class and the script runner.
		/// </summary>
		public const string VCGGrainGageName = "H2GrainGage";

		// Relative paths for supporting files
		public const string MoistureCurveFolderName = "Curves";
		public const string ScriptsFolderName = "Scripts";
		/// <summary>
		/// Minimum firmware version handed to the VCG firmware installer in the constructor;
		/// because it is a settable static, a change only affects devices constructed afterwards.
		/// </summary>
		public static FirmwareVersionRequirement FirmwareVersionRequirement { get; set; } = FirmwareVersionRequirement.ForMinimumVersion(new FirmwareVersion(new Version(7, 52, 0)), false);
		/// <summary>
		/// Despite its name, this 5000 ms limit also bounds the waits for calibration and harvest
		/// cycle requests, for storing the grain gage type, for exiting collection, and for the
		/// node reset and reinitialize steps of RefreshSettings.
		/// </summary>
		private const int PlotCompleteWaitTimeout = 5000;
		/// <summary>
		/// Upper limit in ms for each Synchronizer data or completion wait; a timeout is only
		/// logged and processing carries on.
		/// </summary>
		private const int DataWaitTimeout = 3000;
		private const int CompletionWaitTimeout = 3000;
		/// <summary>
		/// Script file names that LoadScripts resolves through ScriptHelper, preferring the
		/// configuration Scripts folder and falling back to the device Scripts folder.
		/// </summary>
		private const string TareScriptName = "Tare.py";
		private const string InitializationScriptFileName = "Initialization.py";
		private const string CalibrationScriptName = "Calibration.py";
		private const string CollectionSetupFileName = "CollectionSetup.py";
		private const string GleanStartScriptName = "GleanStart.py";
		private const string GleanStopScriptName = "GleanStop.py";
		private const string SinglePlotScriptName = "Plot.py";
		private const string SingleStripScriptName = "Strip.py";
		private const string SingleFlushScriptName = "Flush.py";
		private const string LeftFlushScriptFileName = "LeftFlush.py";
		private const string LeftPlotScriptFileName = "LeftPlot.py";
		private const string LeftStripScriptFileName = "LeftStrip.py";
		private const string RightFlushScriptFileName = "RightFlush.py";
		private const string RightPlotScriptFileName = "RightPlot.py";
		private const string RightStripScriptFileName = "RightStrip.py";
		private const string CountdownScriptFileName = "Countdown.py";
		/// <summary>
		/// The single installer that GetFirmwareInstaller returns for every module; its first two
		/// search paths are added in the constructor.
		/// </summary>
		private readonly VCGFirmwareInstaller _vcgFirmwareInstaller;
		/// <summary>
		/// Times one plot: reset at collection start, restarted in OnVCGPlotStart, and stopped in
		/// OnVCGPlotComplete, where its elapsed ms are stored against CycleTime for the plot.
		/// </summary>
		private readonly Stopwatch _plotTimer = new Stopwatch();
		/// <summary>
		/// Set by Load and used when copying default curves and resolving scripts.
		/// </summary>
		private string _moistureCurvesPath;
		private string _defaultCurvesPath;
		private string _defaultScriptsPath;
		/// <summary>
		/// Record which actuator moves EnableDiagnostics made, so that DisableDiagnostics reverses
		/// only those and then clears both flags.
		/// </summary>
		private bool _diagnosticIsolationClosed;
		private bool _diagnosticSeparatorDrop;
		/// <summary>
		/// Created by GetCanPort only when EnableEmulator is set; DisableDevice saves, disposes and
		/// clears it.
		/// </summary>
		private H2GrainGageEmulator _emulator;
		/// <summary>
		/// True while a cycle request waits for an ongoing flush; it limits the queue to one
		/// pending cycle until WhenFlushCompletesAfterQueue runs.
		/// </summary>
		private bool _hasQueuedCycle;
		/// <summary>
		/// Level trip source in force before SetExternalTripSource disabled it; null until then,
		/// and read when switching back from an external source.
		/// </summary>
		private LevelSensorSdoCommands.TripTrigger? _previousTripSource;

		/// <summary>
		/// Uses VCGGrainGageName as the device name; derived types pass their own name through the
		/// protected constructor.
		/// </summary>
		public H2GrainGage([NotNull] string configurationRoot, [NotNull] string deviceRoot, IDeviceLoggerProvider loggerProvider = null)
			: this(configurationRoot, deviceRoot, VCGGrainGageName, loggerProvider)
		{ }

		/// <summary>
		/// The script runner is created with the same device name, and a null logger provider falls
		/// back to DefaultLoggerProvider.Default.
		/// </summary>
		protected H2GrainGage([NotNull] string configurationRoot, [NotNull] string deviceRoot, string deviceName, IDeviceLoggerProvider loggerProvider = null)
			: base(configurationRoot, deviceRoot, new ELBELIA.Devices.Scripting.DeviceScriptRunner(deviceName), loggerProvider ?? DefaultLoggerProvider.Default, deviceName)
		{
			// Optionally enable the emulator
			SupportsEmulation = true;

			// Commands must exist before anything below, because the event subscriptions, modules
			// and property registrations read it; VcgCommands exposes the same registry to the
			// base class.
			Commands = H2VCGCommands.CreateInstance(this);
			VcgCommands = Commands;

			// Routed through RunOnPreviewCommandFailed so that listeners subscribe to the device
			// rather than to the command object.
			Commands.H2ControlCommands.PreviewCommandFailed += RunOnPreviewCommandFailed;

			// Every reported sensor type is passed to
			// UpdatePropertyRegistrationsBasedOnMoistureSensorType, which invalidates the
			// moisture-dependent properties and diagnostics.
			Commands.SystemInfo.MoistureSensorTypeProperty.ValueReceived += OnMoistureSensorTypeValueReceived;

			// Raised once the command registry and its subscriptions are in place and before any
			// module is added.
			RaiseCommandInitializationComplete(this, EventArgs.Empty);

			// Curves are configured under the configuration root's Curves folder, which is the
			// same folder that Load fills from the device defaults.
			MoistureCurveConfigurable = new MoistureConfiguration(this, Path.Combine(ConfigurationRoot, MoistureCurveFolderName));

			// Standard diagnostic module
			DiagnosticModule = new DiagnosticModule(this);
			AddModule(DiagnosticModule);

			// Warnings from CciModule are re-raised as device warnings, and its halt changes are
			// copied into IsCollectionHalted by WhenCciHaltsCollection.
			CciModule = new CciModule(this);
			AddModule(CciModule);
			CciModule.Warning += OnModuleWarningOccurred;
			CciModule.CollectionHaltedChanged += WhenCciHaltsCollection;

			// Must know when a device is enabled to save emulator settings
			Enabled += WhenEnabled;

			// Support module supposes really old DSPs don't support this
			DspTiltSettingsModule = new DspTiltSettingsModule(this, 50);
			AddModule(DspTiltSettingsModule);

			// H2 should support the standard DSP module
			DspModule = new VCGHardwareModule(this, Resource.DSP_Module, 48);
			AddModule(DspModule);

			RepetitiveWeightSupported = false;

			// Registrations must be done before the firmware installer because the installer looks up the property registrations
			// on the two installed VCG modules that are added.
			RegisterProperties();

			// Two firmware folders are searched relative to DeviceRoot: a sibling Firmware folder,
			// and a v7 firmware folder two levels up.
			_vcgFirmwareInstaller = new VCGFirmwareInstaller(this, FirmwareVersionRequirement);
			_vcgFirmwareInstaller.AddSearchPath(Path.Combine(DeviceRoot, @"..\Firmware"));
			_vcgFirmwareInstaller.AddSearchPath(Path.Combine(DeviceRoot, @"..\..\HM800\Firmware\v7"));

			// Because this virtual method is called from the constructor, a derived override runs
			// before the derived constructor body has set its own fields.
			ConfigureScriptEngine();
		}

		private void OnMoistureSensorTypeValueReceived(object sender, DevicePropertyValueReceivedEventArgs e)
		{
			UpdatePropertyRegistrationsBasedOnMoistureSensorType((MoistureSensorType)e.Value);
		}

		/// <summary>
		/// The sensor type is pushed into the diagnostic module and three command groups, so that
		/// each can invalidate the properties that depend on it.
		/// </summary>
		private void UpdatePropertyRegistrationsBasedOnMoistureSensorType(MoistureSensorType moistureSensorType)
		{
			DiagnosticModule.InvalidateMoistureDiagnostics(moistureSensorType);
			Commands.MoistureSensor.InvalidateMoistureProperties(moistureSensorType);
			Commands.EM2Version.InvalidateMoistureProperties(moistureSensorType);
			Commands.MoistureCurve.InvalidateMoistureProperties(moistureSensorType);
		}

		/// <summary>
		///     Registers script assembly, and more (temporary) header information to run H2 Graingage scripts
		/// </summary>
		protected virtual void ConfigureScriptEngine()
		{
			// Loads this assembly into the script runner so that scripts can import its types. The
			// header lines then give scripts sys.exit, the scriptutil and vcg names, and bind h2,
			// gateway, actuate and tare all to the one object returned by H2Control.Get.
			var assembly = Assembly.GetExecutingAssembly();

			ScriptRunner.LoadAssembly(assembly);
			ScriptRunner.Header.Add("from sys import exit");

			// Shim the standard scriptutil module
			ScriptRunner.Header.Add("from scriptutil import *");

			// These context aliases must be defined
			ScriptRunner.Header.Add("from vcg import *");
			ScriptRunner.Header.Add("h2 = H2Control.Get(device,logger)");
			ScriptRunner.Header.Add("gateway = h2");
			ScriptRunner.Header.Add("actuate = h2");
			ScriptRunner.Header.Add("tare = h2");
		}

		/// <summary>
		/// The base is disposed first and the command registry afterwards.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			Commands.Dispose();
		}

		#region Commands

		#region Properties

		/// <summary>
		/// Shared property definitions taken from VCGProperties; RegisterProperties makes them data
		/// sources or dependencies of this device.
		/// </summary>
		protected internal DeviceProperty<double> Moisture { get; } = VCGProperties.Moisture;
		protected internal DeviceProperty<double> EmMoisture { get; } = VCGProperties.EmMoisture;
		protected internal DeviceProperty<double> TestWeight { get; } = VCGProperties.TestWeight;

		#endregion

		public event EventHandler<ErrorEventArgs> OnPreviewCommandFailed;
		/// <summary>
		/// Re-raises failures reported by the H2 control commands and keeps the original sender.
		/// </summary>
		private void RunOnPreviewCommandFailed(object sender, ErrorEventArgs e)
		{
			OnPreviewCommandFailed?.Invoke(sender, e);
		}
		/// <summary>
		/// Cast with as, so the value is null when the registry is not a VCGCommandRegistry.
		/// </summary>
		protected internal override VCGCommandRegistry CommandRegistry => Commands as VCGCommandRegistry;

		#endregion

		#region Options

		/// <summary>
		/// These option flags live in the device's value store under their property names;
		/// Reconnect and OverrideSettings toggle them around connection and migration work.
		/// </summary>
		public override bool SkipFirmwareValidation
		{
			get => GetValue<bool>(nameof(SkipFirmwareValidation));
			set => SetValue(value, nameof(SkipFirmwareValidation));
		}

		public override bool SkipInitialization
		{
			get => GetValue<bool>(nameof(SkipInitialization));
			set => SetValue(value, nameof(SkipInitialization));
		}

		public override bool SkipSettingsRefresh
		{
			get => GetValue<bool>(nameof(SkipSettingsRefresh));
			set => SetValue(value, nameof(SkipSettingsRefresh));
		}

		#endregion

		#region Configuration

		/// <summary>
		///     Forces the H2 into calibration mode and runs a calibration cycle
		/// </summary>
		public virtual void RunCalibrationCycle()
		{
			// Marks the coming cycles as externally requested and clears aggregated data, so the
			// calibration starts from an empty measurement.
			Logger.Info("Running calibration cycle");
			Commands.H2StateInfo.ExternalHarvestCyclesExpected = true;
			ResetDataAggregation();
			IDeviceCommandResult request = Commands.H2ControlCommands.Send(Rpdo1Command.Commands.CycleRequest);

			// A request that does not reach Ran within 5000 ms is logged, with the exception
			// message when there is one, and the method returns without waiting for a plot.
			if (request.Wait(PlotCompleteWaitTimeout) != CommandHandlerWaitResult.Ran)
			{
				Logger.Error(request.Exception?.Message ?? "Calibration cycle request did not run", request.Exception);
				return;
			}

			// The plot wait grows with the sub-cycle count: with MaxSubSampleCount at 3 the limit
			// is 20000 + 3 × 10000 = 50000.
			Commands.H2StateInfo.AwaitPlotCompletion(20000 + (10000 * MaxSubSampleCount));
			Commands.H2StateInfo.ExternalHarvestCyclesExpected = false;
		}
		#endregion

		#region Instance Properties

		public override string DisplayName => GetDisplayName();

		protected virtual string GetDisplayName()
		{
			// Every listed type except ELWS shares the H2 display name; a value outside the listed
			// ones throws ArgumentOutOfRangeException.
			switch (GrainGageType)
			{
				case GrainGageType.Unknown:
				case GrainGageType.Single:
				case GrainGageType.Triple:
				case GrainGageType.Twin:
				case GrainGageType.Classic:
				case GrainGageType.Stationary:
				case GrainGageType.Generic:
					return Resources.H2GrainGage_DisplayName_H2_GrainGage;
				case GrainGageType.ELWS:
					return Resources.H2GrainGage_GetDisplayName_W1_Weigh_System;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Null-conditional, so reading it while Commands is unset returns null instead of
		/// throwing.
		/// </summary>
		public IMoistureCurveProvider MoistureCurveProvider => Commands?.MoistureCurve;

		/// <summary>
		/// Read-only through the interface, because assigning it throws NotSupportedException.
		/// </summary>
		IMoistureCurveConfigurable IHMGrainGage.MoistureCurveConfigurable
		{
			get => MoistureCurveConfigurable;
			set => throw new NotSupportedException();
		}

		/// <summary>
		/// Switching to an external trip source disables the level trip source and remembers the
		/// old one. Switching back restores the remembered value or, when none was saved, a default
		/// chosen from GrainGageType. Both paths set the value and then await StoreAsync.
		/// </summary>
		public async Task SetExternalTripSource(bool isExternalTripSource)
		{
			if (isExternalTripSource)
			{
				// When the trip source is already disabled nothing is saved, so a later restore
				// uses an earlier saved value or the type default.
				if (Commands.LevelSensor.LevelTripSource.Value != LevelSensorSdoCommands.TripTrigger.Disabled)
				{
					Logger.Info("Disabling trip source, because external trip source is being configured");
					_previousTripSource = Commands.LevelSensor.LevelTripSource.Value;
					Commands.LevelSensor.LevelTripSource.SetValue(LevelSensorSdoCommands.TripTrigger.Disabled);
					await Commands.LevelSensor.LevelTripSource.StoreAsync();
				}
				else
					Logger.Info("Trip source was already disabled and set up for external source");
			}
			else
			{
				if (!_previousTripSource.HasValue)
				{
					// Default trip sources are Weight for Single, Classic and ELWS, and
					// LeftOrRight for Triple and Twin. Unknown, Stationary and Generic get none,
					// so nothing is restored for them.
					switch (GrainGageType)
					{
						case GrainGageType.Single:
						case GrainGageType.Classic:
						case GrainGageType.ELWS:
							_previousTripSource = LevelSensorSdoCommands.TripTrigger.Weight;
							break;
						case GrainGageType.Triple:
						case GrainGageType.Twin:
							_previousTripSource = LevelSensorSdoCommands.TripTrigger.LeftOrRight;
							break;
						case GrainGageType.Unknown:
						case GrainGageType.Stationary:
						case GrainGageType.Generic:
							break;
						default:
							throw new ArgumentOutOfRangeException();
					}
					Logger.Warn($"Previous trip source is unknown, so default will be assumed {_previousTripSource}");
				}

				// The restore happens only when a value is known; with no saved value and no type
				// default, the trip source stays as it is.
				if (_previousTripSource.HasValue)
				{
					Logger.Info($"Restoring trip source to {_previousTripSource}");
					Commands.LevelSensor.LevelTripSource.SetValue(_previousTripSource.Value);
					await Commands.LevelSensor.LevelTripSource.StoreAsync();
				}
			}
		}

		/// <summary>
		///     Sends a software trip cycle request to the H2
		/// </summary>
		public void RunTripCycle()
		{
			Logger.Info("Sending software trip cycle request");
			// Sent without waiting for the command result.
			Commands.H2ControlCommands.Send(Rpdo1Command.Commands.SoftwareTrip);
		}
		public MoistureConfiguration MoistureCurveConfigurable { get; }
		public IH2VCGCommands Commands { get; }
		public string CollectionVerbage => Resource.Harvest;

		public string CollectionImagePath => ImagePath;

		/// <summary>
		/// ImagePath and CollectionImagePath both resolve to DeviceImage.
		/// </summary>
		public override string ImagePath => DeviceImage;
		public string DeviceImage { get; set; }
		#endregion

		#region Operations
		/// <summary>
		///     Adds a location on the firmware installer's file system to search for firmware files used for updating the
		///     DSP.
		/// </summary>
		/// <param name="path"></param>
		public override void AddFirmwareSearchPath(string path)
		{
			// Adds the path to every installer in FirmwareInstallers.
			foreach (var installer in FirmwareInstallers)
			{
				installer.AddSearchPath(path);
			}
		}
		public event EventHandler<SubSampleEventArgs> SubSampleStarted;
		public event EventHandler<SubSampleEventArgs> SubSampleCompleted;
		/// <summary>
		/// Read from the system settings on each access; RunCalibrationCycle uses it to size its
		/// plot wait.
		/// </summary>
		public int MaxSubSampleCount => Commands.SystemSettings.MaxSubCycleCount.Value;
		#endregion

		#region Overrides of VCGDevice

		public override string Name => VCGGrainGageName;

		/// <summary>
		/// Triple gages allow countdown and manual cycles only in developer mode; every other type
		/// always allows them.
		/// </summary>
		public override bool SupportsCountdown => GrainGageType != GrainGageType.Triple || IsDeveloperModeActive;

		public override bool IsManualCycleAllowed =>
			GrainGageType != GrainGageType.Triple || IsDeveloperModeActive;

		/// <summary>
		/// Twin and Triple report two observers and all others report one; CycleImmediate and the
		/// plot bookkeeping in OnVCGCycleStart depend on this count.
		/// </summary>
		public override int TotalObservers
		{
			get
			{
				switch (GrainGageType)
				{
					case GrainGageType.Twin:
					case GrainGageType.Triple:
						return 2;
					default:
						return 1;
				}
			}
		}

		/// <summary>
		/// Unknown never collects, Classic only harvests, Single, Triple and Twin do both, and
		/// Stationary, ELWS and Generic only glean. A type outside these logs a warning and returns
		/// false.
		/// </summary>
		public override bool CanCollectInMode(CollectionMode collectionMode)
		{
			switch (GrainGageType)
			{
				case GrainGageType.Unknown:
					return false;
				case GrainGageType.Classic:
					return collectionMode == CollectionMode.Harvest;
				case GrainGageType.Single:
				case GrainGageType.Triple:
				case GrainGageType.Twin:
					return true;
				case GrainGageType.Stationary:
				case GrainGageType.ELWS:
				case GrainGageType.Generic:
					return collectionMode == CollectionMode.Glean;
				default:
					Logger.Warn($"Unknown graingage type {GrainGageType}");
					return false;
			}
		}

		/// <summary>
		///     Gets or sets the Halt on Tare Warning.
		/// </summary>
		public override bool HaltOnTareWarning
		{
			// The setter changes only the in-memory property value;
			// EnsureHaltOnTareWarningIsDisabled calls SaveSettings afterwards to persist its
			// change.
			get => Commands.SystemSettings.HaltOnTareWarning.Value;
			set
			{
				Commands.SystemSettings.HaltOnTareWarning.SetValue(value);
				Logger.Warn("Halt on tare warning setting will not be saved automatically");
			}
		}

		/// <summary>
		///     Runs a tare on the graingage. This sets all sensors to a zero state.
		/// </summary>
		public override void Tare()
		{
			this.Logger.Info("Performing Tare");
			// A loaded Tare script takes precedence over the TareAll command. A non-null script
			// result becomes a ScriptException, so RaiseTared is not reached when the script
			// fails.
			if (ScriptRunner.HasDeviceScript(DeviceScriptType.Tare))
			{
				this.Logger.Debug("Performing tare from script.");
				var tareResult = this.RunDeviceScript(DeviceScriptType.Tare);
				if (tareResult != null)
					throw new ScriptException(tareResult.Message, tareResult);
			}
			else
			{
				this.Logger.Debug("Performing tare all command.");
				// TareAll is given up to 15000 ms, and RaiseTared follows once the wait returns.
				var result = Commands.H2ControlCommands.Send(Rpdo1Command.Commands.TareAll);
				result.Wait(15000);
			}
			RaiseTared();
			this.Logger.Debug("Completed tare");
		}

		/// <summary>
		/// Cast with as, so the interface view is null when the actuator collection is not an IList
		/// of IActuator.
		/// </summary>
		IList<IActuator> IActuatorProvider.Actuators => Commands.ActuatorCommands.Actuators as IList<IActuator>;

		public H2ActuatorCommandHost Actuators => Commands.ActuatorCommands as H2ActuatorCommandHost;

		protected override FirmwareInstaller GetFirmwareInstaller(IVCGModule module)
		{
			// Every module gets the one installer built in the constructor.
			return _vcgFirmwareInstaller;
		}

		public override IDataSourceProperty MoistureDataSource => Moisture;
		public override IDataSourceProperty TestWeightDataSource => TestWeight;

		/// <summary>
		/// Stationary, ELWS and Generic report test weight as stationary; all other types report a
		/// continuous process.
		/// </summary>
		public override TestWeightType TestWeightType => GrainGageType switch
			{
				GrainGageType.Stationary => TestWeightType.Stationary,
				GrainGageType.ELWS => TestWeightType.Stationary,
				GrainGageType.Generic => TestWeightType.Stationary,
				_ => TestWeightType.ContinuousProcess
			};

		#endregion

		#region Implementation of IH2GrainGage

		public event EventHandler AutoManualModeChanged;
		public event EventHandler RemoteEnterPressed;

		/// <summary>
		/// Always automatic; AutoManualModeChanged is raised only through
		/// RaiseAutoManualModeChanged.
		/// </summary>
		public AutoManualMode AutoManualMode => AutoManualMode.AutomaticMode;
		public bool HaltOnLimitSwitchTimeout => Commands.SystemSettings.HaltOnLimitSwitchTimeout.Value;
		public IDiagnosticLogger CalibrationLogger { get; set; }

		/// <summary>
		///     Simulates a remote enter occurring
		/// </summary>
		public void SimulateRemoteEnter()
		{
			// Raises a cycle request first and then RemoteEnterPressed.
			RaiseCycleRequested();
			RaiseRemoteEnterPressed();
		}

		/// <summary>
		/// A scriptable attachment gets this assembly loaded into its engine before the base
		/// attach, so its scripts can use the same types. Grain gage attachments also drive the
		/// cycle lock through LockAssertionChanged.
		/// </summary>
		public override void AttachAttachment(IPlotCollectorAttachment device)
		{
			(device as IScriptable)?.EngineWrapper.LoadAssembly(Assembly.GetExecutingAssembly());
			base.AttachAttachment(device);

			if (device is IGrainGageAttachment wrapper)
				wrapper.LockAssertionChanged += OnLockAssertionChanged;
		}

		public override void DetachAttachment(IPlotCollectorAttachment device)
		{
			// Unsubscribes after the base detach, so a detached attachment no longer changes the
			// cycle lock.
			base.DetachAttachment(device);

			if (device is IGrainGageAttachment wrapper)
				wrapper.LockAssertionChanged -= OnLockAssertionChanged;
		}

		public double TripWeightThreshold => Commands.WeightSensor.WeightTripThreshold.Value;

		#endregion

		#region Initialization

		protected override void OverrideSettings()
		{
			// With the emulator enabled nothing beyond the base runs. Otherwise tilt calibrations
			// are validated, skip flags cleared, settings persisted, legacy settings and curves
			// migrated, and the shadow file invalidated, after which the caller's
			// SkipInitialization value is put back.
			base.OverrideSettings();

			if (EnableEmulator)
				return;

			if (!SkipModuleValidation && !SkipSettingsRefresh)
			{
				// Tilt validation needs the tilt module to be among the device modules, and it is
				// skipped for Stationary and Generic gages.
				if (!DeviceModules.Contains(DspTiltSettingsModule) || GrainGageType == GrainGageType.Stationary || GrainGageType == GrainGageType.Generic)
					Logger.Info($"GrainGage tilt calibrations will not be validated for {GrainGageType}");
				else
					DspTiltSettingsModule.ValidateTiltCalibrations();
			}

			// Defer these settings because shadow files should not exist if no settings
			// exist on disk.
			var skipInitialization = SkipInitialization;
			// SkipInitialization was saved just above because it is cleared here together with the
			// other skip flags and is restored only after migration.
			SkipSettingsRefresh = false;
			SkipFirmwareValidation = false;
			SkipInitialization = false;
			SkipModuleValidation = false;
			if (!SkipSettingsRefresh)
				PersistSettings();

			// Removes legacy settings if exists, and runs H2 migration if needed
			MigrateLegacyGrainGageSettings();

			// Removes legacy moisture curve settings if exist
			MigrateLegacyGrainGageMoistureCurves();

			// Purge out the official shadow file, so its state matches on disk settings.
			InvalidateShadowSettings();

			// Enable reinstatee the requested setting
			SkipInitialization = skipInitialization;

			Logger.Info($"Initialized H2 GrainGage as {GrainGageType}");
		}

		/// <summary>
		/// Never returns normally: with no task exception it throws InvalidOperationException,
		/// otherwise it wraps the first inner exception, or the aggregate itself, in
		/// DeviceEnableException.
		/// </summary>
		private static Exception ThrowAggregateException(Task initializeTask)
		{
			if (initializeTask.Exception == null)
				throw new InvalidOperationException();

			var ex = initializeTask.Exception.InnerException ?? initializeTask.Exception.InnerExceptions.FirstOrDefault() ?? initializeTask.Exception;
			throw new DeviceEnableException(ex.Message, ex);
		}

		private void MigrateLegacyGrainGageMoistureCurves()
		{
			// Lists to file path for legacy curves
			var legacyCurvesPath = string.Empty;

			// Only Classic, Single, Twin and Triple have a legacy folder; other types keep the
			// empty path and return below.
			switch (GrainGageType)
			{
				case GrainGageType.Classic:
					legacyCurvesPath = Path.Combine(ConfigurationRoot, @"..\\H2Classic", MoistureCurveFolderName);
					break;
				case GrainGageType.Single:
					legacyCurvesPath = Path.Combine(ConfigurationRoot, @"..\\SingleH2", MoistureCurveFolderName);
					break;
				case GrainGageType.Twin:
					legacyCurvesPath = Path.Combine(ConfigurationRoot, @"..\\TwinH2", MoistureCurveFolderName);
					break;
				case GrainGageType.Triple:
					legacyCurvesPath = Path.Combine(ConfigurationRoot, @"..\\TripleH2", MoistureCurveFolderName);
					break;
			}

			if (string.IsNullOrEmpty(legacyCurvesPath) || !Directory.Exists(legacyCurvesPath))
			{
				Logger.DebugFormatted($@"No legacy curves folder exists; no curve migration will be performed. '{legacyCurvesPath}'");
				return;
			}

			// DefaultH2.xml is excluded, so a folder holding only that file counts as empty and
			// nothing is asked or moved.
			var foundLegacyCurves = Directory.GetFiles(legacyCurvesPath).Where(file => !file.EndsWith("DefaultH2.xml", StringComparison.OrdinalIgnoreCase)).ToList();
			var foundLegacyCount = foundLegacyCurves.Count;
			if (foundLegacyCount <= 0)
			{
				Logger.DebugFormatted("found no curves for migration at: '" + legacyCurvesPath);
				return;
			}

			Logger.Info("Requesting user action to migrate Curves.");
			// Yes maps to Retry and No to Ignore, and Abort is not offered. The answer is read
			// from Retry right after RaiseErrorOccurred returns, so a handler has to answer
			// synchronously.
			var migrateCurvesRequest = new ErrorEventArgs(
				string.Format(
					Resources.H2GrainGage_MigrateLegacyGrainGageMoistureCurves_We_found_preexisting_curves__Would_you_like_to_migrate__0__curves_from_the_previous_version__You_will_need_to_perfrom_a_Test_Weight_calibration_before_these_curves_can_be_used__Curves_will_be_archived_either_way_,
					foundLegacyCount)
			)
			{
				IsWarning = true,
				CanAbort = false,
				CanRetry = true,
				IgnoreText = Devices.Properties.Resource.No,
				RetryText = Devices.Properties.Resource.Yes,
				Caption = Resources.H2GrainGage_MigrateLegacyGrainGageMoistureCurves_Migrate_Previous_Curves
			}
			;

			RaiseErrorOccurred(migrateCurvesRequest);
			var migrateLegacyCurves = migrateCurvesRequest.Retry;

			Logger.Info(migrateLegacyCurves ? "User selected to migrate curves." : "User selected to discard previous curves. No migration will occur but backup will.");
			// Each curve is optionally copied and is then always backed up and deleted. For
			// example, Corn.xml on a Twin gage becomes Corn-Twin.xml in the Curves folder next to
			// SettingsRoot, and the original moves to a backup subfolder.
			foreach (var legacyCurve in foundLegacyCurves)
			{
				var curveName = Path.GetFileNameWithoutExtension(legacyCurve);
				var curveSuffix = $"-{GrainGageType}.xml";
				var directory = Path.GetDirectoryName(legacyCurve);
				var curveDestination = Path.Combine(SettingsRoot, @"..\Curves");
				if (directory != null)
				{
					var legacyCurveDestination = string.Empty;
					if (migrateLegacyCurves)
						//Migrate the Curve
					{
						var newCurve = Path.Combine(curveDestination, curveName + curveSuffix);
						Logger.InfoFormatted("Migrating curve found: " + legacyCurve + " to " + newCurve);
						// File.Copy without the overwrite flag throws when the destination file
						// already exists.
						File.Copy(legacyCurve, newCurve);
					}

					//Backup the name we originally used and flag it as do not move
					var legacyCurveDirectory = Path.Combine(directory, "backup");
					legacyCurveDestination = Path.Combine(legacyCurveDirectory, Path.GetFileName(legacyCurve));
					Logger.InfoFormatted("backing up curve: " + legacyCurve + " to " + legacyCurveDestination);
					Directory.CreateDirectory(legacyCurveDirectory);
					// This backup copy also uses no overwrite, so an existing backup with the same
					// name makes File.Copy throw before the delete.
					File.Copy(legacyCurve, legacyCurveDestination);

					Logger.InfoFormatted("removing old curve: " + legacyCurve);
					File.Delete(legacyCurve);
				}
			}
		}

		private void MigrateLegacyGrainGageSettings()
		{
			var legacySettings = string.Empty;

			// Legacy settings sit in an XML file under each type's old folder; other types keep
			// the empty path and return at once.
			switch (GrainGageType)
			{
				case GrainGageType.Classic:
					legacySettings = Path.Combine(ConfigurationRoot, @"..\\H2Classic", SettingsFolderName, "HM800Settings.xml");
					break;
				case GrainGageType.Single:
					legacySettings = Path.Combine(ConfigurationRoot, @"..\\SingleH2", SettingsFolderName, "HM800Settings.xml");
					break;
				case GrainGageType.Twin:
					legacySettings = Path.Combine(ConfigurationRoot, @"..\\TwinH2", SettingsFolderName, "HM800Settings.xml");
					break;
				case GrainGageType.Triple:
					legacySettings = Path.Combine(ConfigurationRoot, @"..\\TripleH2", SettingsFolderName, "HM800Settings.xml");
					break;
			}

			if (string.IsNullOrEmpty(legacySettings) || !File.Exists(legacySettings))
				return;

			Logger.InfoFormatted("Previous version of device settings were found. attempting migration.");
			// The current settings are read so the migrator can derive H2 settings from both the
			// legacy file and the present ones.
			var current = H2Settings.FromFile(SettingsFilepath);
			H2Settings derived = null;

			try
			{
				// An ArgumentException or MissingSettingsException from the conversion ends
				// migration early, before the backup and delete below, so the legacy file stays in
				// place.
				derived = SettingsMigrator.ConvertHM800ToH2Settings(legacySettings, current);
			}
			catch (ArgumentException e)
			{
				Logger.Debug("Previous version of settings do not exist. no settings migration needed.", e);
				return;
			}
			catch (MissingSettingsException e)
			{
				Logger.Debug("Previous version of settings exists but was empty. no settings migration needed.", e);
				return;
			}

			// If the new settings are consistent with the migrated settings
			// then migration is not needed.
			if (!string.IsNullOrEmpty(derived?.Diff(current)))
			{
				// The user is asked only when Diff reports a difference; a null derived result or
				// an empty diff goes straight to the backup.
				Logger.Info("Requesting user action to migrate Settings.");
				var migrateRequest = new ErrorEventArgs(Resources.H2GrainGage_MigrateLegacyGrainGageSettings_Would_you_like_to_migrate_previous_GrainGage_settings__Select_yes_overwrite_if_you_have_used_a_previous_version_of_Melbevo_with_this_GrainGage_and_you_have_recently_upgraded_Melbevo__otherwise__No__)
				{
					IsWarning = true,
					CanAbort = false,
					CanRetry = true,
					IgnoreText = Devices.Properties.Resource.NoDiscard,
					RetryText = Devices.Properties.Resource.YesOverwrite,
					Caption = Resources.H2GrainGage_MigrateLegacyGrainGageSettings_Migrate_Previous_Settings
				}
				;

				RaiseErrorOccurred(migrateRequest);

				if (migrateRequest.Retry)
				{
					Logger.Info("User selected to migrate settings, creating shadow file.");
					// Yes writes the derived settings to the temporary settings path, not to the
					// main settings file.
					H2Settings.Serialize(TempSettingsFilepath, derived);
				}
				else
				{
					Logger.Info("User selected to discard previous settings. No migration will occur.");
				}
			}

			// Reached whether the user accepted or declined, and also when nothing differed, so
			// the legacy file is always backed up and removed from here on.
			Logger.Info("Backing up and removing previous version of device settings.");
			// remove the settings if the setting path is valid
			var directory = Path.GetDirectoryName(legacySettings);
			if (directory != null)
			{
				var backupDir = Path.Combine(directory, "backup");
				var backupFilename = Path.Combine(backupDir, Path.GetFileName(legacySettings));
				Logger.InfoFormatted("backing up settings: " + legacySettings + " to " + backupFilename);
				Directory.CreateDirectory(backupDir);
				// Unlike the curve backup, this copy overwrites an earlier backup of the same
				// name.
				File.Copy(legacySettings, backupFilename, true);
			}

			Logger.InfoFormatted("removing old settings: " + legacySettings);
			File.Delete(legacySettings);
		}

		private void RegisterProperties()
		{
			// Watch out the order of these registrations is probably important.
			RegisterProperty(Weight).AsDataSource();
			// Weight, Moisture and TestWeight become data sources, and EmMoisture is registered as
			// depending on Moisture.
			RegisterProperty(Moisture).AsDataSource();
			RegisterProperty(EmMoisture).AsDependency(Moisture);
			RegisterProperty(TestWeight).AsDataSource();

			// Simple self registrations
			CycleTime = RegisterProperty(CreateProperty<int>("CycleTime", new DevicePropertyMetadata(Resource.CycleTime), new DevicePropertyValueMetadata(new NumericPropertyValueValidator(), new NumericValueFormatter(), new DevicePropertyUnits(Unit.Milliseconds))));
			CycleTime.AsDependency(Weight);
		}

		public override DeviceProperty<int> CycleTime { get; protected set; }

		#endregion

		#region Notification

		protected internal virtual void RaiseRemoteEnterPressed()
		{
			RemoteEnterPressed?.Invoke(this, EventArgs.Empty);
		}

		private void WhenCciHaltsCollection(object sender, CollectionHaltedEventArgs e)
		{
			// The halt state and message are copied before raising the change, so listeners read
			// the new values.
			IsCollectionHalted = e.IsHalted;
			CollectionHaltedMessage = e.Message;
			RaiseIsCollectionHaltedChanged();
		}

		private void OnModuleWarningOccurred(object sender, WarningEventArgs e)
		{
			RaiseWarningOccurred(e);
		}

		#endregion

		#region Connection

		protected override async Task Reconnect()
		{
			// Initialization and firmware validation are skipped and heartbeat timeouts suppressed
			// while the base reconnects; the finally block sets all three back to false whether or
			// not the reconnect throws, rather than restoring their earlier values.
			SkipInitialization = true;
			SkipFirmwareValidation = true;
			Commands.Heartbeat.SuppressHeartbeatTimeout = true;

			try
			{
				await base.Reconnect();
			}
			finally
			{
				SkipInitialization = false;
				SkipFirmwareValidation = false;
				Commands.Heartbeat.SuppressHeartbeatTimeout = false;
			}
		}

		protected override bool EnableDevice()
		{
			// Enabling without Load logs a warning and loads first, because the folder paths and
			// settings come from Load.
			if (!IsLoaded)
			{
				Logger.Warn($"{nameof(Load)} was not called on the device prior to enabling");
				Load();
			}

			// Scripts are reloaded on every enable, and any validation failures are passed to
			// NotifyResults.
			NotifyResults(LoadScripts());

			IsEnabling = true;

			// The field location provider is enabled in the background and waited on only after
			// initialization succeeds; if enabling throws, the provider is disabled again before
			// the exception is rethrown.
			var loadTask = FieldLocationProvider?.Enable();
			loadTask?.ConfigureAwait(false);

			Logger.Debug("Detecting H2 Firmware");
			// Firmware versions are invalidated so that the base enable reads them afresh.
			foreach (var module in GetHardwareModules().Cast<VCGHardwareModule>())
				module.FirmwareInfo.InvalidateVersion();

			try
			{
				var timer = Stopwatch.StartNew();

				Logger.Info($"Enabling {Name} - {GrainGageType}");
				// This forces a check against disk, and capture of device info
				base.EnableDevice();

				Logger.Debug($"Initializing as {GrainGageType}");
				Initialize();

				Logger.Info($"Enabled {Name} in {timer.ElapsedMilliseconds} ms");

				// Subscribed on each successful enable; DisableDevice removes the handler again.
				Commands.H2StateInfo.TareCheckComplete += WhenTareCheckCompletes;
				WarnIfObsoleteHaltEnabled();
				loadTask?.Wait();

				return true;
			}
			catch (Exception)
			{
				if (loadTask != null)
				{
					FieldLocationProvider?.Disable();
				}

				throw;
			}
			finally
			{
				// Runs on success and failure alike: the enabling flag and heartbeat suppression
				// are cleared and the calibration state is reset.
				IsEnabling = false;
				Commands.Heartbeat.SuppressHeartbeatTimeout = false;
				Commands.Calibration.ResetState();
			}
		}

		private void WarnIfObsoleteHaltEnabled()
		{
			// Only raises a warning; the setting itself stays enabled.
			if (HaltOnLimitSwitchTimeout)
			{
				RaiseWarningOccurred(new WarningEventArgs(Resources.H2GrainGage_WarnIfObsoleteHaltEnabled_Halt_on_Limit_Switch_Warning_functionality_is_obsolete__but_it_has_been_enabled__If_you_would_like_to_disable_this_permanently__contact_AllaLix_support_, Resources.H2GrainGage_WarnIfObsoleteHaltEnabled_Obsolete__Halt_on_Limit_Switch_Warning, WarningCodes.ActionRequired));
			}
		}

		private void WhenEnabled(object sender, EnabledEventArgs e)
		{
			EnsureHaltOnTareWarningIsDisabled();
		}

		private void EnsureHaltOnTareWarningIsDisabled()
		{
			// Runs on each Enabled event: a set flag is cleared and saved at once, because the
			// property setter alone does not persist it.
			if (HaltOnTareWarning)
			{
				HaltOnTareWarning = false;
				SaveSettings();
				Logger.Warn("Obsolete Halt on Tare Warning: Halt on Tare Warning functionality is obsolete, but it has been found to be enabled. It is now set to disabled.");
			}
		}

		private void WhenTareCheckCompletes(object sender, EventArgs e)
		{
			OnTareCheckComplete();
		}

		/// <summary>
		///     Initializes the device for operation. This prepares the graingage for measurement.
		///     by resetting the hardware modules and allowing some time for the bus to recycle before
		///     continueing.
		/// </summary>
		private void Initialize()
		{
			// InitializeVCG is skipped when SkipInitialization is set; either way heartbeat
			// timeouts are re-enabled before the node state is checked.
			if (!SkipInitialization)
			{
				InitializeVCG();
			}
			else
			{
				Logger.Warn("Skipping initialization");
			}

			Commands.Heartbeat.SuppressHeartbeatTimeout = false;

			// An operational node needs no further error handling.
			if (Commands.Heartbeat.NodeState == NodeState.Operational)
			{
				Logger.Debug("Node state operational returning.");
				return;
			}

			Logger.Debug("Calling HandleInitializationErrors");
			// A result of IgnoreErrors from HandleInitializationErrors means the errors were
			// accepted and enabling continues.
			var message = HandleInitializationErrors();
			if (message == IgnoreErrors)
			{
				return;
			}

			// Check for an operational state
			if (!SkipInitialization && !Commands.Heartbeat.AwaitNext(NodeState.Operational))
			{
				// When no operational heartbeat arrives in time, errors are checked again; if they
				// are not ignored, the thrown message carries that error text or a hint about the
				// initialization script and firmware.
				message = HandleInitializationErrors();
				if (message == IgnoreErrors)
				{
					Logger.Debug("Supressing initialization errors because they are being ignored");
					return;
				}

				// This error should only occur if initialization did not change module states in an unexpected way
				var error = Resources.H2GrainGage_Initialize_Firmware_was_not_in_the_operational_state_in_the_expected_time_;
				if (message != null)
				{
					error += Environment.NewLine + message;
				}
				else
				{
					error += Resources.H2GrainGage_Initialize__Ensure_that_the_GrainGage_initialization_script_is_correct_and_firmware_is_up_to_date_;
				}

				Logger.Warn("VCG was not operational in the expected time");
				if (!SkipInitialization)
				{
					throw new DeviceEnableException(error);
				}
			}
		}

		/// <summary>
		/// Suggests a type from the actuator module count: more than one gives Twin, one gives
		/// Single and none gives Classic. Accepting stores the suggestion and returns IgnoreErrors.
		/// </summary>
		protected override string ConfigureGrainGageType()
		{
			GrainGageType type;
			var ea = new ErrorEventArgs(H2Errors.GrainGageTypeUnconfigured.ToDisplayName())
			{
				RetryText = Devices.Properties.Resource.Yes,
				IgnoreText = Devices.Properties.Resource.No,
				IsWarning = true
			};

			if (ActuatorModules.Count > 1)
			{
				ea.Message = Resources.H2GrainGage_ConfigureGrainGageType__2_actuator_modules_present__Configure_as_an_H2_Twin_;
				type = GrainGageType.Twin;
			}
			else if (ActuatorModules.Count == 1)
			{
				ea.Message = Resources.H2GrainGage_ConfigureGrainGageType__1_actuator_module_present__Configure_as_an_H2_Single_;
				type = GrainGageType.Single;
			}
			else
			{
				ea.Message = Resources.H2GrainGage_ConfigureGrainGageType_No_actuator_modules_detected__Configure_as_an_H2_Classic_;
				type = GrainGageType.Classic;
			}

			RaiseErrorOccurred(ea);
			if (ea.Retry)
			{
				SetGrainGageType(type);
				return IgnoreErrors;
			}

			// When the suggestion is declined, a second prompt offers the other types except
			// Unknown and the suggested one, in enum order.
			var alternatives = Enum.GetValues(typeof(GrainGageType)).Cast<GrainGageType>().Where(t => t != GrainGageType.Unknown && t != type).ToList();

			ea = new ErrorEventArgs(Resources.H2GrainGage_ConfigureGrainGageType_Which_GrainGage_type_is_this_) { IsWarning = true };
			// The first alternative fills IgnoreText, the second RetryText, and each later one
			// writes AbortText, so Abort shows the last alternative.
			foreach (var alternative in alternatives)
			{
				if (ea.IgnoreText == null)
				{
					ea.IgnoreText = alternative.ToString();
				}
				else if (ea.RetryText == null)
				{
					ea.RetryText = alternative.ToString();
				}
				else
				{
					ea.AbortText = alternative.ToString();
				}
			}

			RaiseErrorOccurred(ea);
			// The pressed button's text is parsed back into the enum; when no button was chosen, a
			// warning is logged and null is returned without storing a type.
			if (ea.Ignore)
			{
				Enum.TryParse(ea.IgnoreText, out type);
			}
			else if (ea.Retry)
			{
				Enum.TryParse(ea.RetryText, out type);
			}
			else if (ea.Abort)
			{
				Enum.TryParse(ea.AbortText, out type);
			}
			else
			{
				Logger.Warn("Graingage type could not be determined");
				return null;
			}

			SetGrainGageType(type);
			return IgnoreErrors;
		}

		private void SetGrainGageType(GrainGageType type)
		{
			Logger.Info("Configuring graingage as " + type);

			// Sets the type on the device and waits up to 5000 ms for the store to finish.
			Commands.SystemSettings.GrainGageType.SetValue(type);
			Commands.SystemSettings.GrainGageType.StorePropertyValue().Wait(PlotCompleteWaitTimeout);
		}
		/// <summary>
		/// Disables the device first, logging any failure from that step, and then always throws
		/// DeviceEnableException with the given message.
		/// </summary>
		protected void HandleEnableError(string errorMessage, Exception innerException)
		{
			// Device state changes first, so it can't reference anything that becomes unsafe after error (i.e. CanPort, which is clean)
			try
			{
				base.DisableDevice();
			}
			catch (Exception ex)
			{
				Logger.Error(ex.Message, ex);
			}

			throw new DeviceEnableException(errorMessage, innerException);
		}

		/// <summary>
		/// Heartbeat timeouts are suppressed while collection is left and the base disables, then
		/// re-enabled. Afterwards the plot flag is cleared, an enabled field location provider is
		/// disabled synchronously, and the emulator saves its state before being disposed.
		/// </summary>
		protected override void DisableDevice()
		{
			Logger.InfoFormatted("Disabling {0}", DisplayName);
			Commands.Heartbeat.SuppressHeartbeatTimeout = true;

			if (CollectionEnabled)
			{
				Logger.DebugFormatted("Disabling collection mode");
				Commands.H2ControlCommands.ExitHarvestMode();
			}

			Commands.H2StateInfo.TareCheckComplete -= WhenTareCheckCompletes;

			base.DisableDevice();

			Commands.Heartbeat.SuppressHeartbeatTimeout = false;
			IsPlotInProgress = false;

			if (FieldLocationProvider?.IsEnabled == true)
			{
				FieldLocationProvider.Disable().ConfigureAwait(false).GetAwaiter().GetResult();
			}

			_emulator?.Save();
			_emulator?.Dispose();
			_emulator = null;
		}
		#endregion

		#region Command Overrides
		/// <summary>
		/// Glean is left first. Only moves made by EnableDiagnostics are undone: the isolation gate
		/// reopens if it was closed there and still is, and the separator closes if it was dropped
		/// and is still open. All commands share one 10000 ms wait before the base disables
		/// diagnostics and both flags are cleared.
		/// </summary>
		public override void DisableDiagnostics()
		{
			Commands.H2ControlCommands.DiagnosticsDisable = true;
			if (IsGleanModeActive)
				{
					Logger.Info("Exiting glean upon exting diagnostics");
					ExitGlean();
				}

				// Track commands and then do any needed waits
				var pendingResults = new List<IDeviceCommandResult>();
				if (Actuators.Isolation != null && Actuators.Isolation.ActuatorType != ActuatorType.NoIsolation && _diagnosticIsolationClosed && Actuators.Isolation.IsClosed)
				{
					pendingResults.Add(Actuators.Isolation.Open());
				}

				if (_diagnosticSeparatorDrop && Actuators.Separator.IsOpen)
				{
					pendingResults.Add(Actuators.Separator.Close());
				}

				pendingResults.WaitOnMultipleResults(10000);
				base.DisableDiagnostics();
				_diagnosticIsolationClosed = false;
				_diagnosticSeparatorDrop = false;
			}

			/// <summary>
			/// Closes an open isolation gate unless its type is NoIsolation, and opens a closed
			/// separator, recording each so DisableDiagnostics can reverse it. Both commands are
			/// sent before one shared 10000 ms wait.
			/// </summary>
			public override void EnableDiagnostics()
			{
				Commands.H2ControlCommands.DiagnosticsDisable = false;

				// Track commands and then do any needed waits
				var pendingResults = new List<IDeviceCommandResult>();
				if (Actuators.Isolation != null && Actuators.Isolation.ActuatorType != ActuatorType.NoIsolation && !Actuators.Isolation.IsClosed)
				{
					Logger.Info("Closing isolation gate upon entering diagnostics");
					_diagnosticIsolationClosed = true;
					pendingResults.Add(Actuators.Isolation.Close());
				}

				if (Actuators.Separator != null && Actuators.Separator.IsClosed)
				{
					Logger.Info("Dropping separator into measurement configuration upon entering diagnostics");
					pendingResults.Add(Actuators.Separator.Open());
					_diagnosticSeparatorDrop = true;
				}

				pendingResults.WaitOnMultipleResults(10000);
				base.EnableDiagnostics();
			}

			/// <summary>
			/// Manual and countdown cycles both go through RequestCycleWaitIfFlushing, so a flush
			/// in progress defers the cycle.
			/// </summary>
			protected override void Cycle(CollectionMode collectionMode)
			{
				RequestCycleWaitIfFlushing(collectionMode);
			}

			/// <summary>
			/// Clears any collection halt in CciModule. In Glean it queues the plot script for each
			/// observer, for example observers 1 and 2 on a Twin; in Harvest it sends one cycle
			/// request unless a flush is already pending.
			/// </summary>
			private void CycleImmediate(CollectionMode collectionMode)
			{
				CciModule.InvalidateCollectionHalt();

				switch (collectionMode)
				{
					case CollectionMode.Glean:
						for (var i = 1; i <= TotalObservers; i++)
						{
							if (QueueScript(CycleScriptType.Plot, i))
							{
								Logger.InfoFormatted($"Queued plot script for observer {i}.");
							}
							else
							{
								Logger.ErrorFormatted($"Failed to queue plot script for observer {i}.");
							}
						}
						break;
					case CollectionMode.Harvest:
						// A pending flush suppresses the harvest cycle request and only logs a
						// warning.
						if (!Commands.H2StateInfo.FlushPending)
						{
							var result = Commands.H2ControlCommands.Send(Rpdo1Command.Commands.CycleRequest);
							if (result.Wait(PlotCompleteWaitTimeout) != CommandHandlerWaitResult.Ran)
							{
								Logger.Error(result.Exception?.Message ?? "Cycle request did not run", result.Exception);
							}
						}
						else
						{
							Logger.WarnFormatted("Flush was already pending previously when flush requested.");
						}
						break;
				}
			}
		#endregion

		/// <summary>
		/// Glean always queues the countdown script; Harvest queues it only when SupportsCountdown
		/// is true.
		/// </summary>
		protected override void NotifyCountdownTimerStarted(CollectionMode collectionMode)
		{
			// Only need countdown script for stationary graingages (H2 Classic)
			switch (collectionMode)
			{
				case CollectionMode.Glean:
					QueueCountdownScript();
					break;
				case CollectionMode.Harvest:
					if (SupportsCountdown)
					{
						QueueCountdownScript();
					}
					break;
			}
		}

		protected override void OnCountdownTimerExpired(CollectionMode collectionMode)
		{
			RequestCycleWaitIfFlushing(collectionMode);
		}

		/// <summary>
		/// While flushing, the first request is queued on PlotCompleted with a user warning and
		/// later ones are dropped until it runs; otherwise the cycle starts at once.
		/// </summary>
		private void RequestCycleWaitIfFlushing(CollectionMode collectionMode)
		{
			// If already flushing, then the cycle will need to wait until the flush is completed.
			if (Commands.H2StateInfo.Flushing)
			{
				// Ignore increment request if one is already queued. UI doesn't support multiple increment operations.
				if (_hasQueuedCycle)
				{
					Logger.Info("Countdown expired and Cycle Already Queued. Cycle button should not allow this.");
					return;
				}

				_hasQueuedCycle = true;

				// Notify client that the request to cycle will have to wait until the flush is completed.
				RaiseWarningOccurred(new WarningEventArgs(Resources.H2GrainGage_RequestCycleWaitIfFlushing_Cycle_Requested_while_flush_was_still_in_progress__Lengthen_count_down_timer_or_reduce_ground_speed_));
				PlotCompleted += WhenFlushCompletesAfterQueue;
			}
			else
			{
				CycleImmediate(collectionMode);
			}
		}

		/// <summary>
		/// Runs once: it unsubscribes, clears the queue flag and starts a cycle in the current
		/// CollectionMode, which may differ from the mode in force when the cycle was requested.
		/// </summary>
		private void WhenFlushCompletesAfterQueue(object sender, EventArgs e)
		{
			// Unsubscribe from event after it occurs the first time
			PlotCompleted -= WhenFlushCompletesAfterQueue;
			_hasQueuedCycle = false;
			CycleImmediate(CollectionMode);
		}

		/// <summary>
		/// Resets the plot timer and aggregated data, sets TestWeightDisable from
		/// TestWeight.IsEnabled, and then sends EnterHarvest with the glean or harvest gateway
		/// mode.
		/// </summary>
		protected override void StartCollection(CollectionMode collectionMode)
		{
			// Normally the Enter Harvest command will detect a problem with the device state, but it will be set to ready in this scenario,
			// so globally check the state prior to enabling harvest mode
			if (Commands.Heartbeat.NodeState != NodeState.Operational)
			{
				throw new InvalidOperationException("Node state must be operation before entering Harvest");
			}

			_plotTimer.Reset();
			Logger.Info("Starting collection on " + Name);

			// A non-positive streaming rate only raises a warning, and only in Harvest.
			if (Commands.WeightSensor.RealTimeStreamingRate.Value <= 0 && collectionMode == CollectionMode.Harvest)
			{
				RaiseWarningOccurred(new WarningEventArgs(Resources.H2GrainGage_StartCollection_Real_time_streaming_is_disabled_so_weight_tripping_will_be_disabled_));
			}

			ResetDataAggregation();

			// H2 needs this set before collection to know whether or not to wait for test weight data
			Commands.H2ControlCommands.TestWeightDisable = !TestWeight.IsEnabled;

			var results = Commands.H2ControlCommands.Send(Rpdo1Command.Commands.EnterHarvest, collectionMode == CollectionMode.Glean ? GatewayCollectionMode.Glean : GatewayCollectionMode.Harvest);
			var cmdWaitResult = results.Wait(10000);
			// Fails when the command did not run within 10000 ms, or when it ran with an exception
			// and did not complete successfully; && binds tighter than || here.
			if (cmdWaitResult != CommandHandlerWaitResult.Ran || results.Exception != null && !results.CompletedSuccessfully)
			{
				Logger.ErrorFormatted("Failed to start collection: {0} {1}", cmdWaitResult, results.Exception);
				throw new DeviceCommandException("Failed to start collection", results.Exception);
			}
		}

		/// <summary>
		/// Both data disable flags are cleared before exiting, so the next collection starts with
		/// moisture and test weight enabled; CurrentPlot returns to 0.
		/// </summary>
		protected override void StopCollection(CollectionMode collectionMode)
		{
			Commands.H2ControlCommands.MoistureDisable = false;
			Commands.H2ControlCommands.TestWeightDisable = false;
			Logger.InfoFormatted("Exiting collection mode {0}", collectionMode);
			Commands.H2ControlCommands.Send(Rpdo1Command.Commands.ExitHarvest).Wait(PlotCompleteWaitTimeout);
			_plotTimer.Stop();
			CurrentPlot = 0;
		}

		/// <summary>
		/// Any attachment lock change recomputes the combined lock from scratch.
		/// </summary>
		private void OnLockAssertionChanged(object sender, CycleLock e)
		{
			InvalidateCycleLock(CycleLock.None);
		}

		/// <summary>
		///     Inspects the attachment's asserted cycle locks and sends the command to lock the cycle until these are complete
		/// </summary>
		/// <param name="internalLockState"></param>
		protected virtual void InvalidateCycleLock(CycleLock internalLockState = CycleLock.None)
		{
			// Drop in internal lock states
			foreach (var wrapper in AttachedDevices.OfType<IGrainGageAttachment>())
			{
				// Locks are ORed across attachments: attachments asserting A and B give A|B. None
				// contributes nothing, and a flag already present leaves the state unchanged.
				if (wrapper.LockAsserted == CycleLock.None)
				{
					continue;
				}

				if (internalLockState == CycleLock.None)
				{
					internalLockState = wrapper.LockAsserted;
				}
				else if (!internalLockState.HasFlag(wrapper.LockAsserted))
				{
					internalLockState |= wrapper.LockAsserted;
				}
			}

			Logger.Info($"Attachments asserted lock: {internalLockState}");

			// With no lock the evac handler is removed; with a lock it is removed and added again
			// so it is attached exactly once. Lock is sent in both cases, so None releases an
			// earlier lock.
			if (internalLockState == CycleLock.None)
			{
				Commands.H2StateInfo.EvacConfirmationRequested -= OnEvacConfirm;
			}
			else
			{
				// Always detach and then reatach handlers before sending the lock event
				Commands.H2StateInfo.EvacConfirmationRequested -= OnEvacConfirm;
				Commands.H2StateInfo.EvacConfirmationRequested += OnEvacConfirm;
			}

			Commands.H2ControlCommands.Lock(internalLockState);
		}

		/// <summary>
		///     Automatically handle evac confirmation. This doesn't happen before harvest mode begins.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnEvacConfirm(object sender, Tpdo1Command.ConfirmEventArgs e)
		{
			// Marks each evac confirmation as handled, so none waits for the user.
			e.Handled = true;
		}

		// Synchronization state used to signal data complete syncs
		private readonly ConcurrentDictionary<int, (Synchronizer SubCycle, Synchronizer Cycle, Synchronizer Plot)> _synchronizers = new ConcurrentDictionary<int, (Synchronizer SubCycle, Synchronizer Cycle, Synchronizer Plot)>();

		/// <summary>
		/// Two gates that start open, so waits return at once until Reset closes both;
		/// NotifyDataReceived opens the data gate and NotifyComplete opens the completion gate.
		/// GetSynchronizer keeps one for each of SubCycle, Cycle and Plot per observer.
		/// </summary>
		private sealed class Synchronizer
		{
			private readonly ManualResetEventSlim _gate = new ManualResetEventSlim(true);
			private readonly ManualResetEventSlim _dataGate = new ManualResetEventSlim(true);

			public void Reset()
			{
				_gate.Reset();
				_dataGate.Reset();
			}

			public void NotifyDataReceived()
			{
				_dataGate.Set();
			}

			public void NotifyComplete()
			{
				_gate.Set();
			}

			public bool WaitForData(int timeout)
			{
				return _dataGate.Wait(timeout);
			}

			public bool WaitForCompletion(int timeout)
			{
				return _gate.Wait(timeout);
			}
		}

		private Synchronizer GetSynchronizer(int observer, GrainGageDataType grainGageDataType)
		{
			// GetOrAdd creates all three synchronizers on first use for an observer; an unlisted
			// data type throws ArgumentOutOfRangeException.
			var synchronizers = _synchronizers.GetOrAdd(observer, _ => (new Synchronizer(), new Synchronizer(), new Synchronizer()));
			switch (grainGageDataType)
			{
				case GrainGageDataType.Cycle:
					return synchronizers.Cycle;
				case GrainGageDataType.SubCycle:
					return synchronizers.SubCycle;
				case GrainGageDataType.Plot:
					return synchronizers.Plot;
				default:
					throw new ArgumentOutOfRangeException(nameof(grainGageDataType));
			}
		}

		protected internal override void AwaitDataReceived(GrainGageDataType type, int expectedCounter, int observer)
		{
			// When a data aggregate occurs, listeners must notified after all data is added to the measurement object, but before the
			// data objects need to be added. Otherwise, it is possible for a script to run to fast so a data frame isn't processed before the data gets added to the object and
			// it won't be outputted.
			// Events are reset whenever a cycle, subcycle, or plot starts.
			base.AwaitDataReceived(type, expectedCounter, observer);
			// After the base wait, OnDataReceived applies the data order for the given observer.
			OnDataReceived(type, observer);
		}

		/// <summary>
		/// The base plot completion waits up to 5000 ms for OnVCGPlotComplete to open the plot
		/// completion gate; on timeout it logs and proceeds anyway.
		/// </summary>
		protected override void OnPlotCompleted(int observer, int currentCycle)
		{
			// If the synchronization has already occurred, then proceeding ahead should occur quickly.
			if (!GetSynchronizer(observer, GrainGageDataType.Plot).WaitForCompletion(PlotCompleteWaitTimeout))
			{
				Logger.Error("Synchronized vcg plot completion didn't occur");
			}

			base.OnPlotCompleted(observer, currentCycle);
		}

		/// <summary>
		/// Plot data waits for sub-cycle and cycle data before notifying. Cycle data waits for
		/// sub-cycle data, aggregates the cycle, and also aggregates the plot when IsFlush is set.
		/// Sub-cycle data notifies at once, and each wait lasts at most 3000 ms and only logs on
		/// timeout.
		/// </summary>
		protected virtual void OnDataReceived(GrainGageDataType type, int observer)
		{
			switch (type)
			{
				case GrainGageDataType.Plot:
					var subCycleSync = GetSynchronizer(observer, GrainGageDataType.SubCycle);
					if (!subCycleSync.WaitForData(DataWaitTimeout))
					{
						Logger.Error("Synchronized vcg sub cycle data completion didn't occur after plot data received");
					}

					var cycleSync = GetSynchronizer(observer, GrainGageDataType.Cycle);
					if (!cycleSync.WaitForData(DataWaitTimeout))
					{
						Logger.Error("Synchronized vcg cycle data completion didn't occur after plot data received");
					}

					NotifyPlotDataReceived();
					break;
				case GrainGageDataType.Cycle:
					// Always ensure the sub-cycle data has been received before entering the cycle logic.
					var subCycleSynchronizer = GetSynchronizer(observer, GrainGageDataType.SubCycle);
					if (!subCycleSynchronizer.WaitForData(DataWaitTimeout))
					{
						Logger.Error("Synchronized vcg sub-cycle data completion didn't occur after cycle data received");
					}

					Logger.Debug($"Aggregating cycle data with Current Cycle Count: {CurrentVCGCycle}.");
					GrainMeasurementAggregator.AggregateCycleData(CurrentCycle);
					if (IsFlush)
					{
						Logger.Debug($"Aggregating plot data because of flush with Current Cycle Count: {CurrentVCGCycle}.");
						GrainMeasurementAggregator.AggregatePlotData(CurrentPlot);
					}

					Logger.Debug($"Notifying Cycle Data Received with Current Cycle Count: {CurrentVCGCycle}.");
					NotifyCycleDataReceived(CurrentVCGCycle);
					break;
				case GrainGageDataType.SubCycle:
					Logger.Debug($"Notifying Sub-Cycle Data Received with Current Cycle and Sub-Cycle Count: {CurrentVCGCycle}:{CurrentSubCycle}.");
					NotifySubCycleDataReceived(CurrentSubCycle);
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(type), type, null);
			}
		}

		/// <summary>
		/// In Harvest, CurrentCycle resets to 0 at each plot start; the plot timer restarts in
		/// every mode.
		/// </summary>
		protected override void OnVCGPlotStart(object sender, VCGCycleEventArgs args)
		{
			base.OnVCGPlotStart(sender, args);

			var observer = args.Observer;
			var isFlush = args.IsFlush;
			if (CollectionMode == CollectionMode.Harvest)
			{
				CurrentCycle = 0;
			}

			_plotTimer.Restart();

			// Plot starts early because the H2 v6.87 firmware introduces a 500-1000ms delay when it controls lock for nv/rp assertion
			if (CollectionMode == CollectionMode.Harvest && Commands.H2ControlCommands.LockPlotStart)
			{
				// With a plot lock, the flush or strip script is queued here rather than at cycle
				// start; OnVCGCycleStart later sees it queued and does not add another.
				var scriptType = isFlush ? CycleScriptType.Flush : CycleScriptType.Strip;

				if (ScriptRunner.HasRunningOrQueuedCycleScript(scriptType, observer))
				{
					Logger.Warn($"{scriptType} script was already queued when VCG plot started");
				}
				else
				{
					Logger.Debug($"Queuing the {scriptType} script early on observer {observer} because a plot lock is present");
					ScriptRunner.QueueCycleScript(scriptType, observer);
				}
			}
		}

		/// <summary>
		/// Waits for the cycle completion and plot data gates and records the plot time. The plot
		/// completion gate is opened in finally, even if recording or the warnings throw, so
		/// OnPlotCompleted is not held for its full timeout.
		/// </summary>
		protected override void OnVCGPlotComplete(object sender, VCGCycleEventArgs args)
		{
			base.OnVCGPlotComplete(sender, args);

			var observer = args.Observer;
			Logger.Debug($"Plot completed on cycle {CurrentCycle} observer: {observer} after {_plotTimer.ElapsedMilliseconds} ms");

			// With CANv3 it is possible for the plot complete to occur before in an address group, but CAN v2 (an emulator) does not behave that way
			// because the time values change automatically, which raise a second event handler.
			var cycleSync = GetSynchronizer(observer, GrainGageDataType.Cycle);
			if (!cycleSync.WaitForCompletion(DataWaitTimeout))
			{
				Logger.Error("Synchronized vcg cycle completion didn't occur during plot completion");
			}

			var plotSync = GetSynchronizer(observer, GrainGageDataType.Plot);
			if (!plotSync.WaitForData(DataWaitTimeout))
			{
				Logger.Error("Synchronized vcg plot data completion didn't occur during plot completion");
			}

			try
			{
				_plotTimer.Stop();
				// Elapsed plot time in ms is stored against CycleTime for the aggregator's current
				// plot and the current observer.
				GrainMeasurementAggregator.AddPlotData(CycleTime, GrainMeasurementAggregator.CurrentPlot, CurrentObserver, Convert.ToInt32(_plotTimer.Elapsed.TotalMilliseconds));

				// If this was a single cycle calibration in harvest mode, warn when no cycle of the plot met the minimum weight
				if (Commands.Calibration.CalibrationState == CalibrationCommands.State.NotCalibrated
					&& Commands.H2StateInfo.HarvestModeActive
					&& !Commands.SystemSettings.OverrideThreshold.Value
					&& !Enumerable.Range(1, CurrentCycle).Any(c => GrainMeasurementAggregator.WasCycleMinimumWeightMet(observer, c) == true))
				{
					// The warning needs an uncalibrated harvest with no threshold override and no
					// cycle from 1 to CurrentCycle reporting true, with null counted as not met.
					// With CurrentCycle at 0 the range is empty, so it fires whenever the other
					// conditions hold.
					RaiseWarningOccurred(new WarningEventArgs(Resources.H2GrainGage_OnVCGPlotComplete_Moisture_and_test_weight_data_are_not_available_for_the_last_plot__as_the_minimum_weight_threshold_was_not_met__Ensure_that_there_is_enough_grain_to_fill_the_measurement_chamber__as_well_as_the_chamber_calibration_is_correct_, Resources.H2GrainGage_OnVCGPlotComplete_Plot_data_not_available));
				}

				if (IsFlush)
				{
					Logger.Info($"VCG Completing flush on observer {observer}");
				}
				// IsFlush, set in OnCycleStarted, is cleared at the end of every plot.
				IsFlush = false;
			}
			finally
			{
				plotSync.NotifyComplete();
			}
		}

		/// <summary>
		/// Missing weight, moisture or test weight become 0; the plot number is the observer's
		/// total cycle count, which is also used to look up whether it was a flush.
		/// </summary>
		protected void NotifyPlotDataReceived()
		{
			var weight = GrainMeasurementAggregator.GetTotalWeight(CurrentObserver)?.Data ?? 0;
			var moisture = (GrainMeasurementAggregator.GetPlotValue(Moisture, CurrentObserver) as GrainGagePlotValue)?.Data ?? 0;
			var testWeight = (GrainMeasurementAggregator.GetPlotValue(TestWeight, CurrentObserver) as GrainGagePlotValue)?.Data ?? 0;
			var plotNumber = GrainMeasurementAggregator.GetTotalCycleCount(CurrentObserver);
			var isFlush = GrainMeasurementAggregator.IsFlushCycle(CurrentObserver, plotNumber) ?? false;
			var data = new GrainGageCycleData(weight, moisture, testWeight, CurrentObserver, isFlush, GrainGageDataType.Plot, plotNumber);
			NotifyAttachmentsDataReceived(data);
		}

		/// <summary>
		/// Works out the cycle number used for plot bookkeeping. With a plot, flush or strip script
		/// running or queued the current count is used; otherwise observer 1 looks one ahead.
		/// Example: CurrentCycle 2 gives 3 on observer 1 and 2 on observer 2.
		/// </summary>
		protected override void OnVCGCycleStart(object sender, VCGCycleEventArgs args)
		{
			base.OnVCGCycleStart(sender, args);

			var observer = args.Observer;
			var isFlush = args.IsFlush;

			// If a custom script is running on the current cycle, use the current cycle count, otherwise when using regular scripts
			// so add to the cycle count that an already queued script will use.
			int cycle;
			if (ScriptRunner.HasRunningOrQueuedCycleScript(CycleScriptType.Plot, observer) || ScriptRunner.HasRunningOrQueuedCycleScript(isFlush ? CycleScriptType.Flush : CycleScriptType.Strip, observer))
			{
				cycle = CurrentCycle;
			}
			else
			{
				// Always use the current cycle unless dual observer mode
				if (observer == 1)
				{
					cycle = CurrentCycle + 1;
				}
				else
				{
					cycle = CurrentCycle;
				}
			}

			// Only increment cycles here when not in harvest mode
			if (!Commands.H2StateInfo.HarvestModeActive)
			{
				// Outside harvest mode the cycle count is advanced here; in harvest mode this
				// handler leaves it unchanged.
				CurrentCycle++;
			}

			// From the second cycle on, gages with two observers shift CurrentPlot: observer 1
			// steps back by one and observer 2 steps forward by one.
			if (cycle > 1)
			{
				if (TotalObservers > 1)
				{
					// Reset the plot on observers asynchronously between cycles
					if (observer == 1)
					{
						CurrentPlot--;
						Logger.Debug($"Resetting plot back to {CurrentPlot} on observer {observer}");
					}
					else
					{
						CurrentPlot++;
					}
				}
			}

			// In Harvest, a flush or strip script is queued at each cycle start unless one is
			// already running or queued for this observer.
			if (CollectionMode == CollectionMode.Harvest)
			{
				var scriptType = isFlush ? CycleScriptType.Flush : CycleScriptType.Strip;
				if (ScriptRunner.HasRunningOrQueuedCycleScript(scriptType, observer))
				{
					Logger.Info($"{scriptType} script was already queued when VCG cycle started.");
				}
				else
					ScriptRunner.QueueCycleScript(scriptType, observer);
			}
		}

		/// <summary>
		/// Stores the cycle time, waits for sub-cycle completion and cycle data, raises quality
		/// warnings, and in finally opens the cycle completion gate that OnVCGPlotComplete waits
		/// on.
		/// </summary>
		protected override void OnVCGCycleComplete(object sender, VCGCycleEventArgs args)
		{
			base.OnVCGCycleComplete(sender, args);

			var observer = args.Observer;
			var isFlush = args.IsFlush;
			GrainMeasurementAggregator.AddCycleData(CycleTime, CurrentCycle, observer, Convert.ToInt32(CycleTimer.Elapsed.TotalMilliseconds));

			var subCycleSync = GetSynchronizer(observer, GrainGageDataType.SubCycle);
			if (!subCycleSync.WaitForCompletion(DataWaitTimeout))
			{
				Logger.Error("Synchronized vcg sub-cycle completion didn't occur during cycle completion");
			}

			var cycleSync = GetSynchronizer(observer, GrainGageDataType.Cycle);
			if (!cycleSync.WaitForData(DataWaitTimeout))
			{
				Logger.Error("Synchronized vcg cycle data completion didn't occur during cycle completion");
			}

			try
			{
				// Warn if minimum weight not met when not flushing during a single cycle calibration, or when reported outside harvest mode
				bool? minimumWeightMet = GrainMeasurementAggregator.WasCycleMinimumWeightMet(observer, CurrentCycle);
				var singleCycleCalibration = Commands.Calibration.CalibrationState == CalibrationCommands.State.NotCalibrated && Commands.H2StateInfo.HarvestModeActive;
				// Minimum weight warns on a non-flush cycle of an uncalibrated harvest whose check
				// returned false, or outside harvest mode when the plot data flag is set; a null
				// check result does not warn.
				if ((singleCycleCalibration && !isFlush && minimumWeightMet == false) ||
					(!Commands.H2StateInfo.HarvestModeActive && Commands.H2PlotData.MinWeightNotSatisfied.Value))
				{
					RaiseWarningOccurred(new WarningEventArgs(Resources.H2GrainGage_OnVCGCycleComplete_Moisture_and_test_weight_data_may_not_be_accurate_for_the_last_cycle__as_the_minimum_weight_threshold_was_not_met__Ensure_that_there_is_enough_grain_to_fill_the_measurement_chamber__as_well_as_the_chamber_calibration_is_correct_, Resources.H2GrainGage_OnVCGCycleComplete_Minimum_weight_threshold_not_met));
				}

				// Vibration warns only for Stationary gages in harvest mode; when that warning
				// fires, low supply voltage is not reported for the same cycle.
				if (Commands.Errors.ErrorIdList.Contains(H2Errors.ExcessVibration) && Commands.H2StateInfo.HarvestModeActive && GrainGageType == GrainGageType.Stationary)
				{
					RaiseWarningOccurred(new WarningEventArgs(Resources.H2GrainGage_OnVCGCycleComplete_Excessive_Vibration_has_occurred__This_may_result_in_invalid_data_));
				}
				else if (Commands.Errors.ErrorIdList.Contains(H2Errors.LowSupplyVoltage))
				{
					RaiseWarningOccurred(new WarningEventArgs(Resources.H2GrainGage_OnVCGCycleComplete_Power_supply_voltage_has_dropped_below_recommended_operating_voltage__Check_power_supply_));
				}
			}
			finally
			{
				cycleSync.NotifyComplete();
			}
		}

		/// <summary>
		/// A missing weight is logged and sent as 0, while missing moisture or test weight stay
		/// null; EM moisture is the property's current value rather than a per-cycle aggregate.
		/// </summary>
		protected void NotifyCycleDataReceived(int cycle)
		{
			Logger.Debug($"Retrieving Cycle Data for cycle: {cycle}.");

			var weight = (GrainMeasurementAggregator.GetCycleValue(Weight, CurrentObserver, cycle) as GrainGageCycleValue)?.Data;
			if (!weight.HasValue)
			{
				Logger.Warn($"Failed to find weight data for cycle {cycle}");
				weight = 0;
			}

			var moisture = (GrainMeasurementAggregator.GetCycleValue(Moisture, CurrentObserver, cycle) as GrainGageCycleValue)?.Data;
			var emMoisture = EmMoisture.Value;
			var testWeight = (GrainMeasurementAggregator.GetCycleValue(TestWeight, CurrentObserver, cycle) as GrainGageCycleValue)?.Data;
			var plotNumber = GrainMeasurementAggregator.GetTotalCycleCount(CurrentObserver);
			var isFlush = GrainMeasurementAggregator.IsFlushCycle(CurrentObserver, plotNumber) ?? false;
			var data = new GrainGageCycleData(weight, moisture, testWeight, CurrentObserver, isFlush, GrainGageDataType.Cycle, plotNumber, emMoisture);
			NotifyAttachmentsDataReceived(data);
		}

		/// <summary>
		/// Raises SubSampleStarted with current and previous counters, e.g. cycle 2 and sub-cycle 3
		/// give previous values 1 and 2. It then closes the sub-cycle gates, the cycle gates on the
		/// first sub-cycle, and the plot gates on the first sub-cycle of the first cycle, each
		/// reopened for data when its wait task ends.
		/// </summary>
		protected override void OnVCGSubCycleStart(object sender, VCGCycleEventArgs args)
		{
			base.OnVCGSubCycleStart(sender, args);

			var observer = args.Observer;
			var isFlush = args.IsFlush;

			var currentSubCycle = CurrentSubCycle;
			var cycleCounter = CurrentVCGCycle;
			RaiseSubSampleStarted(new SubSampleEventArgs(observer, cycleCounter, cycleCounter - 1, currentSubCycle, currentSubCycle - 1));

			// Prepare the sync for the next sub-cycle data frame
			var subCycleSynchronizer = GetSynchronizer(observer, GrainGageDataType.SubCycle);
			subCycleSynchronizer.Reset();
			// ContinueWith runs whether the wait task succeeds or faults, so the data gate always
			// reopens and a failure is only logged.
			AwaitDataReceivedAsync(GrainGageDataType.SubCycle, currentSubCycle, observer).ContinueWith(t =>
				                                                                                            {
					                                                                                            subCycleSynchronizer.NotifyDataReceived();
					                                                                                            if (t.Exception != null)
					                                                                                            {
						                                                                                            Logger.Error("The task responsible for waiting for sub-cycle data failed", t.Exception.Flatten());
					                                                                                            }
				                                                                                            }
			);

			// Prepare the sync for the cycle data frame
			if (currentSubCycle == 1)
			{
				var cycleSynchronizer = GetSynchronizer(observer, GrainGageDataType.Cycle);
				cycleSynchronizer.Reset();
				AwaitDataReceivedAsync(GrainGageDataType.Cycle, cycleCounter, observer).ContinueWith(t =>
					                                                                                     {
						                                                                                     cycleSynchronizer.NotifyDataReceived();
						                                                                                     if (t.Exception != null)
						                                                                                     {
							                                                                                     Logger.Error("The task responsible for waiting for cycle data failed", t.Exception.Flatten());
						                                                                                     }
					                                                                                     }
				);
			}

			// Prepare the sync for the plot data frame
			if (cycleCounter == 1 && currentSubCycle == 1)
			{
				var plotSynchronizer = GetSynchronizer(observer, GrainGageDataType.Plot);
				plotSynchronizer.Reset();
				AwaitDataReceivedAsync(GrainGageDataType.Plot, CurrentPlot, observer).ContinueWith(t =>
					                                                                                   {
						                                                                                   plotSynchronizer.NotifyDataReceived();
						                                                                                   if (t.Exception != null)
						                                                                                   {
							                                                                                   Logger.Error("The task responsible for waiting for plot data failed", t.Exception.Flatten());
						                                                                                   }
					                                                                                   }
				);
			}
		}

		/// <summary>
		/// Records the sub-cycle time, waits up to 3000 ms for its data, raises SubSampleCompleted,
		/// and logs any mismatch between the event counter and the aggregator's; the sub-cycle
		/// completion gate that OnVCGCycleComplete waits on is opened in finally.
		/// </summary>
		protected override void OnVCGSubCycleComplete(object sender, VCGCycleEventArgs args)
		{
			base.OnVCGSubCycleComplete(sender, args);

			var observer = args.Observer;
			var currentSubCounter = CurrentSubCycle;
			GrainMeasurementAggregator.AddSubSampleData(CycleTime, currentSubCounter, observer, Convert.ToInt32(CycleTimer.Elapsed.TotalMilliseconds));

			var subCycleSync = GetSynchronizer(observer, GrainGageDataType.SubCycle);
			if (!subCycleSync.WaitForData(DataWaitTimeout))
			{
				Logger.Error("Synchronized vcg sub-cycle data completion didn't occur during sub-cycle completion");
			}

			try
			{
				RaiseSubSampleCompleted(new SubSampleEventArgs(observer, CurrentCycle, CurrentCycle, currentSubCounter, currentSubCounter));

				// Debug
				if (currentSubCounter != GrainMeasurementAggregator.CurrentSubSample)
				{
					Logger.Error($"H2 received {currentSubCounter} sub cycle start events, but the data aggregator had data for {GrainMeasurementAggregator.CurrentSubSample} sub-cycles");
				}

				Logger.Debug($"Finished processing sub-cycle {currentSubCounter}");
			}
			finally
			{
				// Allow plot, cycle and sub-samples arrive from same array before clearing frames in aggregator.
				subCycleSync.NotifyComplete();
			}
		}

		/// <summary>
		/// A missing weight is logged, and shown as a warning only in harvest mode, but stays null
		/// in the data sent; the sequence number comes from the aggregator's current sub-sample.
		/// </summary>
		protected void NotifySubCycleDataReceived(int subCycle)
		{
			var weight = GrainMeasurementAggregator.GetSubCycleValue(Weight, CurrentObserver, subCycle)?.Data;
			if (!weight.HasValue)
			{
				Logger.Error($"Failed to find weight data for sub cycle {subCycle} on observer {CurrentObserver} Cycle: {CurrentCycle}");
				if (Commands.H2StateInfo.HarvestModeActive)
				{
					RaiseWarningOccurred(new WarningEventArgs(string.Format(Resources.H2GrainGage_NotifySubCycleDataReceived_Failed_to_find_sub_cycle__0__data_on_observer__1__Cycle___2_, subCycle, CurrentObserver, CurrentCycle)));
				}
			}

			var moisture = GrainMeasurementAggregator.GetSubCycleValue(Moisture, CurrentObserver, subCycle)?.Data;
			var testWeight = GrainMeasurementAggregator.GetSubCycleValue(TestWeight, CurrentObserver, subCycle)?.Data;
			var isFlush = GrainMeasurementAggregator.IsFlushSubCycle(CurrentObserver, subCycle) ?? false;
			var data = new GrainGageCycleData(weight, moisture, testWeight, CurrentObserver, isFlush, GrainGageDataType.SubCycle, GrainMeasurementAggregator.CurrentSubSample);

			NotifyAttachmentsDataReceived(data);
		}

		/// <summary>
		///     Notifies listeners and attached graingage attachments that data was received
		/// </summary>
		/// <param name="data"></param>
		private async void NotifyAttachmentsDataReceived(GrainGageCycleData data)
		{
			// DataReceived listeners are notified first and synchronously; attachments are
			// notified afterwards, and only when at least one is attached.
			RaiseDataReceived(data);

			var grainGageAttachments = AttachedDevices.OfType<IGrainGageAttachment>().ToList();
			if (grainGageAttachments.Count <= 0)
				return;

			Logger.Debug($"Notifying attachments {data.DataType} data received");

			// The handle from CreateExternalWaitHandle is set once the attachments have been
			// notified or have failed, unless it was closed meanwhile.
			var handle = CreateExternalWaitHandle(false);
			try
			{
				// Attachments are called one after another on a pool thread; one that throws stops
				// the rest, and the exception is logged and raised as a warning.
				var timer = Stopwatch.StartNew();
				try
				{
					// If run on the same thread as VCG device, it will not be able to complete its generation of the complete transaction.
					await Task.Run(() =>
					{
						foreach (var wrapper in grainGageAttachments)
						{
							wrapper.OnDataRetrieved(data);
						}
					});
				}
				catch (Exception ex)
				{
					Logger.Error(ex.Message, ex);
					RaiseWarningOccurred(new WarningEventArgs(ex.Message));
				}

				Logger.Info($"It took {timer.ElapsedMilliseconds} ms to notify attachments that {data.DataType} was retrieved");
				if (!handle.SafeWaitHandle.IsClosed)
					handle.Set();
			}
			catch (Exception ex)
			{
				// The outer catch keeps any exception from escaping this async void method.
				Logger.Error(ex.Message, ex);
			}
		}

		#region Main Data

		public event EventHandler<GrainGageCycleData> DataReceived;

		#endregion

		#region Events

		protected virtual void RaiseAutoManualModeChanged()
		{
			AutoManualModeChanged?.Invoke(this, EventArgs.Empty);
		}

		protected virtual void RaiseSubSampleStarted(SubSampleEventArgs e)
		{
			SubSampleStarted?.Invoke(this, e);
		}

		protected virtual void RaiseSubSampleCompleted(SubSampleEventArgs e)
		{
			SubSampleCompleted?.Invoke(this, e);
		}

		#endregion

		#region Utility

		/// <summary>
		/// Without the emulator the base port is used. Otherwise any earlier emulator is disposed
		/// and a new one is loaded from Emulator.xml in the configuration root, with its first
		/// gateway module set to the EM sensor type; First throws when no gateway module exists.
		/// </summary>
		protected override ICanPort GetCanPort(string portName = null)
		{
			if (!EnableEmulator)
				return base.GetCanPort(portName);

			_emulator?.Dispose();
			var fileName = Path.Combine(ConfigurationRoot, "Emulator.xml");
			_emulator = new H2GrainGageEmulator(fileName, LoggerProvider.GetDeviceLogger("EMU"));
			var gatewayModule = _emulator.Modules.OfType<EmulatedGatewayModule>().First();
			gatewayModule.MoistureSensorType = MoistureSensorType.EM;
			return _emulator;
		}

		public string ScriptsPath { get; protected set; }

		/// <summary>
		/// Resolves the curve and script folders, copies missing default curves into the
		/// configuration Curves folder, then loads settings; EnableDevice calls it while IsLoaded
		/// is still false.
		/// </summary>
		public void Load()
		{
			_moistureCurvesPath = Path.Combine(ConfigurationRoot, MoistureCurveFolderName);
			_defaultCurvesPath = Path.Combine(DeviceRoot, MoistureCurveFolderName);
			_defaultScriptsPath = Path.Combine(DeviceRoot, ScriptsFolderName);
			ScriptsPath = Path.Combine(ConfigurationRoot, ScriptsFolderName);
			ValidateDefaultMoistureCurves(_moistureCurvesPath, _defaultCurvesPath);
			LoadSettingsFromDisk();
			IsLoaded = true;
		}

		/// <summary>
		///		Gets a value indicates whether device settings are loaded.
		/// </summary>
		public bool IsLoaded { get; private set; }

		/// <summary>
		/// Each script is resolved by ScriptHelper, preferring ScriptsPath over the device
		/// defaults, then loaded into the runner, and added to the returned list when its
		/// validation does not pass. Single and Left cycle scripts are loaded for observer 1 and
		/// Right ones for observer 2.
		/// </summary>
		protected virtual List<ScriptValidationItem> LoadScripts()
		{
			var scriptHelper = new ScriptHelper(new ScriptFilesValidator(), Logger);
			ScriptValidationResult result;

			// Matches an h2 cycle call with one True or False argument that is not directly
			// preceded by #; the dot is unescaped, so it matches any character.
			var singleCountRequirement = new ScriptContentRequirement(@"(?<!#)h2.cycle\((?:True|False)\)", true)
			{
				Message = Resources.H2GrainGage_NotEnoughH2CycleCountsMessage
			};
			var singleContentRequirements = new ScriptContentRequirements(null, new List<ScriptContentRequirement> { singleCountRequirement });
			var validationErrors = new List<ScriptValidationItem>();

			var pathToScript = scriptHelper.GetScriptPath(SinglePlotScriptName, ScriptsPath, _defaultScriptsPath, out result);
			ScriptRunner.LoadCycleScriptFromFile(CycleScriptType.Plot, 1, pathToScript);
			if (result != ScriptValidationResult.Pass)
				validationErrors.Add(new ScriptValidationItem(SinglePlotScriptName, ScriptsPath, result));

			pathToScript = scriptHelper.GetScriptPath(SingleStripScriptName, ScriptsPath, _defaultScriptsPath, out result);
			ScriptRunner.LoadCycleScriptFromFile(CycleScriptType.Strip, 1, pathToScript);
			if (result != ScriptValidationResult.Pass)
				validationErrors.Add(new ScriptValidationItem(SingleStripScriptName, ScriptsPath, result));

			pathToScript = scriptHelper.GetScriptPath(SingleFlushScriptName, ScriptsPath, _defaultScriptsPath, out result, singleContentRequirements);
			ScriptRunner.LoadCycleScriptFromFile(CycleScriptType.Flush, 1, pathToScript);
			if (result != ScriptValidationResult.Pass)
				validationErrors.Add(new ScriptValidationItem(SingleFlushScriptName, ScriptsPath, result));

			pathToScript = scriptHelper.GetScriptPath(LeftPlotScriptFileName, ScriptsPath, _defaultScriptsPath, out result);
			ScriptRunner.LoadCycleScriptFromFile(CycleScriptType.Plot, 1, pathToScript);
			if (result != ScriptValidationResult.Pass)
				validationErrors.Add(new ScriptValidationItem(LeftPlotScriptFileName, ScriptsPath, result));

			pathToScript = scriptHelper.GetScriptPath(LeftStripScriptFileName, ScriptsPath, _defaultScriptsPath, out result);
			ScriptRunner.LoadCycleScriptFromFile(CycleScriptType.Strip, 1, pathToScript);
			if (result != ScriptValidationResult.Pass)
				validationErrors.Add(new ScriptValidationItem(LeftStripScriptFileName, ScriptsPath, result));

			pathToScript = scriptHelper.GetScriptPath(LeftFlushScriptFileName, ScriptsPath, _defaultScriptsPath, out result, singleContentRequirements);
			ScriptRunner.LoadCycleScriptFromFile(CycleScriptType.Flush, 1, pathToScript);
			if (result != ScriptValidationResult.Pass)
				validationErrors.Add(new ScriptValidationItem(LeftFlushScriptFileName, ScriptsPath, result));

			// Allows any run of True or False values and commas, so both h2.cycle(True,False) and
			// h2.cycle() match.
			var rightCountRequirement = new ScriptContentRequirement(@"(?<!#)h2.cycle\((?:True|False)*,*(?:True|False)*\)", true)
			{
				Message = Resources.H2GrainGage_NotEnoughH2CycleCountsMessage
			};

			var rightContentRequirements = new ScriptContentRequirements(null, new List<ScriptContentRequirement> { rightCountRequirement });

			pathToScript = scriptHelper.GetScriptPath(RightPlotScriptFileName, ScriptsPath, _defaultScriptsPath, out result, rightContentRequirements);
			ScriptRunner.LoadCycleScriptFromFile(CycleScriptType.Plot, 2, pathToScript);
			if (result != ScriptValidationResult.Pass)
				validationErrors.Add(new ScriptValidationItem(RightPlotScriptFileName, ScriptsPath, result));

			pathToScript = scriptHelper.GetScriptPath(RightStripScriptFileName, ScriptsPath, _defaultScriptsPath, out result);
			ScriptRunner.LoadCycleScriptFromFile(CycleScriptType.Strip, 2, pathToScript);
			if (result != ScriptValidationResult.Pass)
				validationErrors.Add(new ScriptValidationItem(RightStripScriptFileName, ScriptsPath, result));

			// User may choose to add "outputPlotData()" to their right flush script in order to delay the printing of the data
			// and this this script is put into auto-migration; however synchronization at the wait_plot
			// can't function correctly when plot doesn't occur at this, so don't allow override.
			var wait_plot_checker = new ScriptContentRequirement(@"(?<!#)h2.wait_plot_complete\(True\)")
			{
				Message = Resources.H2GrainGage_RightFlushScriptMustNotContainOutputPlotCommandsMessage,
				MustMatch = false,
			};
			// The right flush script gets the wait_plot_complete(True) check, whose MustMatch of
			// false means its presence fails validation, in the first list, and the
			// single-argument cycle check in the second.
			var rightFlushConentRequirements = new ScriptContentRequirements(new List<ScriptContentRequirement> { wait_plot_checker }, new List<ScriptContentRequirement> { singleCountRequirement });
			pathToScript = scriptHelper.GetScriptPath(RightFlushScriptFileName, ScriptsPath, _defaultScriptsPath, out result, rightFlushConentRequirements);
			ScriptRunner.LoadCycleScriptFromFile(CycleScriptType.Flush, 2, pathToScript);
			if (result != ScriptValidationResult.Pass)
				validationErrors.Add(new ScriptValidationItem(RightFlushScriptFileName, ScriptsPath, result));

			// Only load a countdown script it exists. some graingages utilize a countdown script.
			pathToScript = scriptHelper.GetScriptPath(CountdownScriptFileName, ScriptsPath, _defaultScriptsPath, out result);
			// The countdown script is optional, so its validation result is not collected and it
			// is loaded only when the resolved file exists.
			if (!string.IsNullOrEmpty(pathToScript) && File.Exists(pathToScript))
			{
				ScriptRunner.LoadDeviceScriptFromFile(DeviceScriptType.CycleCountdownTimerExpired, pathToScript);
			}

			pathToScript = scriptHelper.GetScriptPath(InitializationScriptFileName, ScriptsPath, _defaultScriptsPath, out result);
			ScriptRunner.LoadDeviceScriptFromFile(DeviceScriptType.OnInitializeVCG, pathToScript);
			if (result != ScriptValidationResult.Pass)
				validationErrors.Add(new ScriptValidationItem(InitializationScriptFileName, ScriptsPath, result));

			pathToScript = scriptHelper.GetScriptPath(CollectionSetupFileName, ScriptsPath, _defaultScriptsPath, out result);
			ScriptRunner.LoadDeviceScriptFromFile(DeviceScriptType.CollectionSetup, pathToScript);
			if (result != ScriptValidationResult.Pass)
				validationErrors.Add(new ScriptValidationItem(CollectionSetupFileName, ScriptsPath, result));

			pathToScript = scriptHelper.GetScriptPath(CalibrationScriptName, ScriptsPath, _defaultScriptsPath, out result);
			ScriptRunner.LoadDeviceScriptFromFile(DeviceScriptType.Calibrate, pathToScript);
			if (result != ScriptValidationResult.Pass)
				validationErrors.Add(new ScriptValidationItem(CalibrationScriptName, ScriptsPath, result));

			pathToScript = scriptHelper.GetScriptPath(TareScriptName, ScriptsPath, _defaultScriptsPath, out result);
			ScriptRunner.LoadDeviceScriptFromFile(DeviceScriptType.Tare, pathToScript);
			if (result != ScriptValidationResult.Pass)
				validationErrors.Add(new ScriptValidationItem(TareScriptName, ScriptsPath, result));

			// Glean start and stop scripts are optional as well; a missing file is only logged at
			// debug level, and their validation results are not collected.
			var pathToStartEvent = scriptHelper.GetScriptPath(GleanStartScriptName, ScriptsPath, _defaultScriptsPath, out result, null, true);
			var pathToStopEvent = scriptHelper.GetScriptPath(GleanStopScriptName, ScriptsPath, _defaultScriptsPath, out result, null, true);

			if (pathToStartEvent != null && File.Exists(pathToStartEvent))
			{
				ScriptRunner.LoadDeviceScriptFromFile(DeviceScriptType.OnGleanStart, pathToStartEvent);
			}
			else
			{
				Logger.DebugFormatted($"No start glean script found for {DisplayName}");
			}

			if (pathToStopEvent != null && File.Exists(pathToStopEvent))
			{
				ScriptRunner.LoadDeviceScriptFromFile(DeviceScriptType.OnGleanStop, pathToStopEvent);
			}
			else
			{
				Logger.DebugFormatted($"No stop glean script found for {DisplayName}");
			}

			return validationErrors;
		}

		/// <summary>
		/// Creates both folders when absent and copies each default .xml or .m2m curve whose name
		/// is not yet in the curves folder, clearing ReadOnly on the copy; existing curves are
		/// never overwritten.
		/// </summary>
		private void ValidateDefaultMoistureCurves(string moistureCurvesPath, string defaultsPath)
		{
			if (!Directory.Exists(moistureCurvesPath)) Directory.CreateDirectory(moistureCurvesPath);
			if (!Directory.Exists(defaultsPath)) Directory.CreateDirectory(defaultsPath);

			var masterCurveFullNames = Directory.GetFiles(defaultsPath, "*.xml").ToList();
			masterCurveFullNames.AddRange(Directory.GetFiles(defaultsPath, "*.m2m"));
			foreach (var filename in masterCurveFullNames)
			{
				if (filename == null) continue;

				var resultCurves = Path.Combine(moistureCurvesPath, Path.GetFileName(filename));
				if (!File.Exists(resultCurves))
				{
					File.Copy(filename, resultCurves);
					if (File.Exists(resultCurves))
					{
						var fileInfo = new FileInfo(resultCurves);
						fileInfo.Attributes = fileInfo.Attributes & ~FileAttributes.ReadOnly;
					}
				}
			}
		}

		protected override bool CanProceed(int observer, int currentCycle, int cycleCount, bool flush)
		{
			// Stationary gages proceed only when no plot is in progress and no cycle is running;
			// other types use the base rule.
			if (GrainGageType == GrainGageType.Stationary)
			{
				// Wait until ready to cycle for stationary GG
				if (IsPlotInProgress || IsCycling)
				{
					return false;
				}

				return true;
			}

			return base.CanProceed(observer, currentCycle, cycleCount, flush);
		}

		protected override void OnCycleStarted(int observer, int currentCycle, bool flush)
		{
			// IsFlush is set before the base handler runs, so cycle data aggregation and plot
			// completion see the flag for the current cycle.
			IsFlush = flush;

			Logger.DebugFormatted($"Cycle Started observer: {observer}, cycle:{currentCycle} flushScript:{flush} Flushing:{Commands.H2StateInfo.Flushing}");
			base.OnCycleStarted(observer, currentCycle, flush);
		}

		/// <summary>
		///     Returns the device property that maps to the specified <paramref name="type" />.
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		internal override IDeviceProperty GetTareDeviceProperty(TareType type)
		{
			// Weight uses the base mapping, test weight and moisture map to their data sources,
			// and LevelDetect has no tare property, so it returns null.
			switch (type)
			{
				case TareType.Weight:
					return base.GetTareDeviceProperty(type);
				case TareType.TestWeight:
					return TestWeightDataSource;
				case TareType.Moisture:
					return MoistureDataSource;
				case TareType.LevelDetect:
					return null;
				default:
					throw new ArgumentOutOfRangeException(nameof(type), type, null);
			}
		}

		public override void SetupForCollect()
		{
			// A non-operational node gets one InitializeVCG attempt; if it is still not
			// operational, the first DspModule error, when there is one, is appended to the
			// InvalidOperationException message.
			if (NodeState != NodeState.Operational)
			{
				InitializeVCG();
				if (NodeState != NodeState.Operational)
				{
					var error = DspModule.Errors.ErrorIdList?.FirstOrDefault();
					throw new InvalidOperationException($"{Resources.H2GrainGage_SetupForCollect_GrainGage_could_not_be_initialized_to_an_operational_state__}{error?.ToDisplayName()}");
				}
			}

			// Run these warnings before harvest is entered like H2E, this was done because if the H2 is already in harvest mode and the warning is not
			// displayed, operation quality will be uncertain. A user should receive a warning here about an invallid setting.
			if (Math.Abs(Commands.WeightSensor.LoadCell1Coefficient.Value - 2) < double.Epsilon && Math.Abs(Commands.WeightSensor.LoadCell2Coefficient.Value - 2) < double.Epsilon ||
				Math.Abs(Commands.WeightSensor.LoadCell1Coefficient.Value - 3) < double.Epsilon && Math.Abs(Commands.WeightSensor.LoadCell2Coefficient.Value - 3) < double.Epsilon ||
				Commands.WeightSensor.LoadCell1Coefficient.Value <= 0 || Commands.WeightSensor.LoadCell2Coefficient.Value <= 0)
			{
				// Comparisons against double.Epsilon amount to exact equality. This warning fires
				// when both plot coefficients equal 2, both equal 3, or either is not positive.
				NotifyWarningOccurred(new WarningEventArgs(Devices.Properties.Resource.UncalibratedPlotLoadCellsWarning));
			}

			if (TestWeightDataSource.IsEnabled)
			{
				// Only checked with test weight enabled: a full bucket or chamber weight below 1,
				// or a compensated chamber volume of at most 1, asks for chamber calibration.
				if (Commands.WeightSensor.FullBucketWeight.Value < 1 || Commands.WeightSensor.FullChamberWeight.Value < 1 || Commands.TestWeightSensor.CompensatedChamberVolume.Value <= 1)
				{
					NotifyWarningOccurred(new WarningEventArgs(Devices.Properties.Resource.ChamberCalibrationRequiredWarning));
				}

				var loadCellCoefficient = Commands.TestWeightSensor.LoadCell3Coefficient.Value;
				// A test weight load cell coefficient of exactly 1 or exactly 2 triggers the
				// uncalibrated warning.
				if (Math.Abs(loadCellCoefficient - 2) < double.Epsilon || Math.Abs(loadCellCoefficient - 1) < double.Epsilon)
				{
					NotifyWarningOccurred(new WarningEventArgs(Devices.Properties.Resource.UncalibratedTestWeightLoadCellWarning));
				}
			}

			// Checked only when slope and motion compensation is enabled and its 1G value is
			// exactly 1.
			if (Commands.WeightSensor.SlopeAndMotionCompensationEnabled.Value && Math.Abs(Commands.WeightSensor.SlopeAndMotion1GValue.Value - 1) < double.Epsilon)
			{
				NotifyWarningOccurred(new WarningEventArgs(Devices.Properties.Resource.SlopeAndMotionCalibrationWarning));
			}

			// None of the warnings above block setup; the base runs after all of them.
			base.SetupForCollect();
		}

		protected virtual void RaiseDataReceived(GrainGageCycleData e)
		{
			DataReceived?.Invoke(this, e);
		}

		/// <summary>
		/// Only a GrainGageType change adjusts registrations. Stationary and ELWS disable and
		/// unregister the test weight data source, and ELWS also aliases FullChamberWeight as
		/// MinimumWeightThresholdOverride; other types enable and register TestWeight when no data
		/// source has its name. The base handler runs for every change.
		/// </summary>
		protected override void RaiseDevicePropertyChanged(DevicePropertyChangedEventArgs args)
		{
			// The null check covers calls made while Commands is not yet assigned.
			if (Commands != null && args.Property.Equals(Commands.SystemSettings.GrainGageType))
			{
				var typed = args.ToTypedArgs<GrainGageType>();

				Logger.Info($"Updating actuator names because system type changed to {typed.NewValue} from {typed.OldValue}");

				// MelbevoClient currently very much depends on a load/save/reload cycle to revert modifications to registered properties
				if (typed.NewValue == GrainGageType.Stationary || typed.NewValue == GrainGageType.ELWS)
				{
					TestWeightDataSource.IsEnabled = false;

					if (UnregisterDataSource(TestWeight))
						Logger.Info("Unregistered the testweight datasource");

					if (typed.NewValue == GrainGageType.ELWS)
						RegisterAlias("MinimumWeightThresholdOverride", new DevicePropertyMetadata(Resource.MinimumWeightThreshold, Resource.MinimumWeightThreshold_Description, true), Commands.WeightSensor.FullChamberWeight).AsInfo(ReservedPropertyGroupings.ChamberInfoGrouping);
				}
				else if (DataSources.All(d => d.Name != TestWeight.Name))
				{
					Logger.Info("Registering the test weight data source because graingage is: " + typed.NewValue);
					TestWeight.IsEnabled = true;
					TestWeight.AsDataSource();
				}
			}

			base.RaiseDevicePropertyChanged(args);
		}

		/// <summary>
		/// True for any sensor type other than None.
		/// </summary>
		public override bool MoistureConnected => Commands.SystemInfo.MoistureSensorType != MoistureSensorType.None;

		public IFieldLocationProvider FieldLocationProvider { get; set; }

		#endregion

		#region Overrides of DeviceComponent

		/// <summary>
		///     Refresh settings from device
		/// </summary>
		/// <exception cref="TimeoutException">Module did not reset an initialize</exception>
		/// <exception cref="CommandHandlerException">Module did not reset an initialize</exception>
		/// <exception cref="NodeStateException">When the device fails to operation normally after resetting</exception>
		public override void RefreshSettings()
		{
			// Before resetting the node, modules often need to update their internal settings state first.
			foreach (var module in DeviceModules.Where(m => m.IsEnabled))
			{
				((ISettingsProvider)module).RefreshSettings();
			}

			VCGDevice.RefreshSettings(this, CommandProcessor, Logger, NotifyWarningOccurred, module =>
			{
				// Heartbeat timeouts are suppressed across the reset and are re-enabled only after
				// both steps succeed.
				VcgCommands.Heartbeat.SuppressHeartbeatTimeout = true;
				var resetResult = DspModule.ResetNode.Send();
				resetResult.Wait(PlotCompleteWaitTimeout);
				if (!resetResult.CompletedSuccessfully)
				{
					throw resetResult.Exception ?? new TimeoutException(Resources.H2GrainGage_RefreshSettings_Failed_to_reset_module_);
				}

				var initializeResult = VcgCommands.H2ControlCommands.Initialize();
				initializeResult.Wait(PlotCompleteWaitTimeout);
				if (!initializeResult.CompletedSuccessfully)
				{
					throw initializeResult.Exception ?? new TimeoutException(Resources.H2GrainGage_RefreshSettings_Failed_to_reinitialize_VCG_);
				}

				//Do not adjust node state because we do not become operational until the firmware transitions the state.
				VcgCommands.Heartbeat.SuppressHeartbeatTimeout = false;
			});

			// Runs after the shared refresh and may throw for an unsupported sensor.
			OnRefreshSettingsComplete();
		}

		/// <summary>
		/// A SCiO sensor aborts with DeviceEnableException; no sensor at all raises an info-level
		/// warning on every type except Generic.
		/// </summary>
		protected virtual void OnRefreshSettingsComplete()
		{
			if (Commands.SystemInfo.MoistureSensorType == MoistureSensorType.SCiO)
				throw new DeviceEnableException($"{DisplayName} should not be used with a SCiO sensor. Use the H3GrainGage instead");
			else if (Commands.SystemInfo.MoistureSensorType == MoistureSensorType.None && GrainGageType != GrainGageType.Generic)
				RaiseWarningOccurred(new WarningEventArgs("No Moisture sensor detected.") { Severity = Severity.Info });
		}

		#endregion
	}
}
