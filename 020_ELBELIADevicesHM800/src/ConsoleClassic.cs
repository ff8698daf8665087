/*
 * Drives a classic-style console over the HM800 module stack. At construction it relabels and
 * hides properties, names the four gate actuators, exposes them to scripts and subscribes to
 * console cycle, flush and limit-switch events. For plot collection it starts and stops a
 * console-side state machine. It turns the console's cycle and flush events into plot and cycle
 * notifications, using cycle counters and flush bookkeeping that all share one lock. Each weight,
 * test weight and moisture reading is stored in the aggregator under the cycle it belongs to.
 * After a reconnect during collection, the console is hard reset, the actuators are set up and
 * closed, the state machine is restarted, and the lost plot is reported and closed.
 */
namespace ELBELIA.Devices.HM800
{
	#region Using Directives

	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;
	using System.Reflection;
	using System.Threading;
	using System.Threading.Tasks;
	using ELBELIA.Devices;
	using ELBELIA.Devices.Actuators;
	using ELBELIA.Devices.DeviceProperties;
	using ELBELIA.Devices.HM800.CAN.IO;
	using ELBELIA.Devices.HM800.Commands.CAN;
	using ELBELIA.Devices.HM800.Modules;
	using ELBELIA.Devices.HM800.Modules.Actuators;
	using ELBELIA.Devices.Properties;
	using ELBELIA.Devices.Scripting;
	using JetBrains.Annotations;
	using TPL;
	using Runner = ELBELIA.Devices.Scripting.DeviceScriptRunner;

	#endregion

	[PublicAPI]
	public class ConsoleClassic : HM800Device
	{
		#region Constructors

		/// <summary>
		/// Builds the default collaborators: a script runner under the device name and a CAN-backed
		/// module builder, both given the same logger.
		/// </summary>
		public ConsoleClassic([NotNull] IDeviceLogger logger)
			: this(
				new Runner(DeviceName), new CanModuleBuilder(new CanCommunication(logger), logger), logger)
		{
		}

		public ConsoleClassic(
			[NotNull] Runner scriptRunner, [NotNull] HM800ModuleBuilder moduleBuilder, [NotNull] IDeviceLogger logger)
			: base(scriptRunner, moduleBuilder, logger)
		{
			// Runs after the base constructor, because setup uses AnalogModule, ActuatorModule1,
			// ConsoleModule and ScriptRunner from the base.
			SetUpDevice();
		}
		#endregion

		#region Properties

		/// <summary>
		/// The same count of two is assigned to _flushCyclesPending when a flush starts.
		/// </summary>
		public override int FlushesDuringStrip
		{
			get
			{
				return 2;
			}
		}

		public override string Name
		{
			get
			{
				return DeviceName;
			}
		}

		/// <summary>
		/// Milliseconds slept after the actuator settings are saved during reconnect recovery;
		/// SetUpDevice sets it to 1000.
		/// </summary>
		public int ReconnectActuatorSetupDelay { get; set; }

		/// <summary>
		/// Milliseconds slept after the hard reset during reconnect recovery; SetUpDevice sets it
		/// to 2000.
		/// </summary>
		public int ReconnectResetDelay { get; set; }

		/// <summary>
		///   Standard classic only supports removal values from the weight sensor
		/// </summary>
		public override bool SupportsCountdown
		{
			get
			{
				return false;
			}
		}

		public override IDataSourceProperty TestWeightDataSource
		{
			get
			{
				// Reads GHMTestWeight, whose metadata OverrideProperties replaces, while
				// EMTestWeight is unregistered as a data source.
				return AnalogModule.GetProperty("GHMTestWeight");
			}
		}

		public override TestWeightType TestWeightType
		{
			get
			{
				return TestWeightType.Constant;
			}
		}

		public override int TotalObservers
		{
			get
			{
				return ObserversCount;
			}
		}

		public override string Version
		{
			get
			{
				return _version;
			}
		}

		#endregion

		#region Public Methods And Operators

		/// <summary>
		/// Only plots are collected; Cycle, StartCollection and StopCollection also return early
		/// for sample collection.
		/// </summary>
		public override bool CanCollectInMode(CollectionMode collectionMode)
		{
			return collectionMode == CollectionMode.PlotCollection;
		}
		#endregion

		#region Methods

		/// <summary>
		/// Handles the console's cycle-completed event. Cycling ends when the completed counter has
		/// caught up with the top (started) counter. A cycle counts as a flush cycle if flushes are
		/// pending and it is at or after _startingFlush. Each flush cycle lowers the pending count,
		/// and the last one finishes the plot only if the flush-completed event already arrived.
		/// Example: with _startingFlush 3 and two flushes pending, cycle 3 completes as a flush,
		/// one remains and the counter moves to 4; then cycle 4 completes, none remain and the plot
		/// finishes if signalled.
		/// </summary>
		protected virtual void WhenClassicCycleCompletes(object sender, EventArgs e)
		{
			lock (_lock)
			{
				int currentCycle = GetCurrentCycleCount();
				if (currentCycle == GetCurrentTopCycleCount())
				{
					IsCycling = false;
				}

				bool flush = (_flushCyclesPending > 0) && !(currentCycle < _startingFlush);

				OnCycleCompleted(1, currentCycle, flush);
				Logger.InfoFormatted(CultureInfo.InvariantCulture, flush ? Resource.Finishing_cycle__0___flush : Resource.Finishing_cycle__0__, currentCycle);
				if (flush)
				{
					_flushCyclesPending--;
					if (_flushCyclesPending > 0)
					{
						Logger.InfoFormatted(CultureInfo.InvariantCulture, Resource.__0__flush_remaining_, _flushCyclesPending);
					}
				}

				if (flush)
				{
					if (_flushCyclesPending == 0)
					{
						if (_signalPlotCompleted)
						{
							FinishPlot();
						}
					}
					else
					{
						IncrementCycleCount();
					}
				}
				else
				{
					IncrementCycleCount();
				}
			}
		}

		/// <summary>
		/// Opens a plot on the first start after one ended and lifts the completed counter from 0
		/// to 1, so it names the cycle in progress. The top counter then numbers the started cycle.
		/// Example: after StartPlot both counters are 0; the first start makes both 1, and the
		/// completion later advances the completed counter to 2 before cycle 2 starts.
		/// </summary>
		protected virtual void WhenClassicCycleStarts(object sender, EventArgs e)
		{
			lock (_lock)
			{
				if (!_plotStarted)
				{
					StartPlot();
				}

				if (GetCurrentCycleCount() == 0)
				{
					IncrementCycleCount();
				}

				int currentCycle = IncrementTopCycleCount();
				IsCycling = true;
				bool flush = (_flushCyclesPending > 0) && !(currentCycle < _startingFlush);

				OnCycleStarted(1, currentCycle, flush);
				Logger.InfoFormatted(CultureInfo.InvariantCulture, flush ? Resource.Starting_cycle__0___flush : Resource.Starting_cycle__0__, currentCycle);
			}
		}

		/// <summary>
		/// If every flush cycle has already completed, the plot finishes now; otherwise the last
		/// flush-cycle completion finishes it via _signalPlotCompleted. Clearing _plotStarted makes
		/// the next cycle or flush start open a new plot.
		/// </summary>
		protected virtual void WhenClassicFlushCompletes(object sender, EventArgs e)
		{
			lock (_lock)
			{
				if (_flushCyclesPending == 0)
				{
					FinishPlot();
				}
				else
				{
					_signalPlotCompleted = true;
				}
				_plotStarted = false;
			}
		}

		/// <summary>
		/// Arms two flush cycles. If Actuator3, the hopper gate, is already open, the current top
		/// cycle counts as the first flush cycle; otherwise flushing starts with the next cycle.
		/// Example: with top 5 and the hopper closed, _startingFlush becomes 6, so cycles 6 and 7
		/// complete as flush cycles.
		/// </summary>
		protected virtual void WhenClassicFlushStarts(object sender, EventArgs e)
		{
			lock (_lock)
			{
				if (!_plotStarted)
				{
					StartPlot();
				}

				_flushCyclesPending = 2;
				int currentCycle = GetCurrentTopCycleCount();
				if (ActuatorModule1.Actuator3.State == ActuatorState.Open)
				{
					_startingFlush = currentCycle;
				}
				else
				{
					_startingFlush = currentCycle + 1;
				}

				QueueScript(CycleScriptType.Flush, 1);

				Logger.InfoFormatted(CultureInfo.InvariantCulture, Resource.Flush_starts_on_cycle__0, _startingFlush);
			}
		}

		/// <summary>
		/// For plots the console is asked to run a classic flush, and FlushCallback deals with a
		/// failed command.
		/// </summary>
		protected override void Cycle(CollectionMode collectionMode)
		{
			if (collectionMode == CollectionMode.SampleCollection)
			{
				return;
			}

			ConsoleModule.FlushClassic(false, FlushCallback);
		}

		/// <summary>
		/// A reconnect during collection loses the plot in progress. Recovery runs in a fixed
		/// order: suspend scripts, hard reset (6 s wait plus ReconnectResetDelay), save actuator
		/// settings (3 s plus ReconnectActuatorSetupDelay), close all four actuators, then restart
		/// the state machine (3 s). Any failed step calls CleanupAfterFailure and returns. The loss
		/// is reported and the plot closed only after every step succeeds.
		/// </summary>
		protected override void HandleSuccessfulReconnect()
		{
			base.HandleSuccessfulReconnect();
			if (CollectionEnabled)
			{
				if (ScriptRunner != null)
				{
					ScriptRunner.Suspend();
				}

				Logger.Error(Resource.Classic_LostPlot);
				
				// While set, WhenModuleUnexpectedlyResets ignores the reset this method causes; it
				// is cleared on both the failure and success paths.
				_resetting = true;

				Logger.Error("Resetting the console.");

				using (IDeviceCommandResult result = ConsoleModule.ResetHard(null))
				{
					result.CommandWaitHandle.WaitOne(6000);
					if (!result.CompletedSuccessfully)
					{
						Logger.Error("Resetting the console failed.");
						CleanupAfterFailure(Resource.Classic_UnableToShutdown, new DeviceEnableException(Resource.Classic_UnableToShutdown));
						_resetting = false;
						return;
					}
				}

				Thread.Sleep(ReconnectResetDelay);

				_resetting = false;

				Logger.Error("Setting up the actuators."); 

				using (IDeviceCommandResult result = ConsoleModule.SaveActuatorSettings(ActuatorModule1, null))
				{
					result.CommandWaitHandle.WaitOne(3000);
					if (!result.CompletedSuccessfully)
					{
						Logger.Error("Restarting the classic state machine failed.");
						CleanupAfterFailure(Resource.Classic_UnableToStart, new DeviceEnableException(Resource.Classic_UnableToStart));
						return;
					}
				}

				Thread.Sleep(ReconnectActuatorSetupDelay);

				// All four closes are issued before any wait, so they run together; the handle
				// list keeps the same order.
				List<IDeviceCommandResult> actuatorCloseResults = new List<IDeviceCommandResult>
					{
						ActuatorModule1.Actuator4.Close(null),
						ActuatorModule1.Actuator3.Close(null),
						ActuatorModule1.Actuator2.Close(null),
						ActuatorModule1.Actuator1.Close(null)
					};
				List<WaitHandle> actuatorCloseWaitHandles = new List<WaitHandle>
					{
						actuatorCloseResults[0].CommandWaitHandle,
						actuatorCloseResults[1].CommandWaitHandle,
						actuatorCloseResults[2].CommandWaitHandle,
						actuatorCloseResults[3].CommandWaitHandle
					};
				try
				{
					// WaitAll waits with no timeout; an exception here or during disposal takes
					// the same failure path as an unsuccessful close.
					WaitHandle.WaitAll(actuatorCloseWaitHandles.ToArray());
					foreach (IDeviceCommandResult result in actuatorCloseResults)
					{
						result.Dispose();
					}
					if (actuatorCloseResults.Any(r => !r.CompletedSuccessfully))
					{
						Logger.Error("Setting up actuators failed.");
						CleanupAfterFailure(Resource.Classic_UnableToStart, new DeviceEnableException(Resource.Classic_UnableToStart));
						return;
					}
				}
				catch
				{
					Logger.Error("Setting up actuators failed.");
					CleanupAfterFailure(Resource.Classic_UnableToStart, new DeviceEnableException(Resource.Classic_UnableToStart));
					return;
				}
				Logger.Error("Restarting the state machine.");

				ClassicStateMachineSetup sm = ClassicStateMachineSetup.GetSetupForDevice(this);

				using (IDeviceCommandResult result = ConsoleModule.StartClassicStateMachine(sm, null))
				{
					result.CommandWaitHandle.WaitOne(3000);
					if (!result.CompletedSuccessfully)
					{
						Logger.Error("Restarting the classic state machine failed.");
						CleanupAfterFailure(Resource.Classic_UnableToStart, new DeviceEnableException(Resource.Classic_UnableToStart));
						return;
					}
				}

				// Offered with no retry or abort, since recovery has already finished.
				RaiseErrorOccurred(new ErrorEventArgs(Resource.Classic_LostPlot) { CanAbort = false, CanRetry = false });

				// The aggregator reset and the plot close happen under the lock, so cycle and
				// reading handlers cannot interleave with them.
				lock (_lock)
				{
					if (GrainMeasurementAggregator != null)
					{
						GrainMeasurementAggregator.Reset(1);
					}

					FinishPlot();
					_plotStarted = false;
				}
			}
		}

		protected override void OnCycleScriptStarted(object sender, CycleScriptStartingEventArgs e)
		{
		}

		/// <summary>
		/// _starting blocks a second start until StartStateMachineCallback clears it. Counters and
		/// flush state are reset before the start request, and the flag is cleared again if the
		/// request throws.
		/// </summary>
		protected override void StartCollection(CollectionMode collectionMode)
		{
			base.StartCollection(collectionMode);
			if (collectionMode == CollectionMode.SampleCollection)
			{
				return;
			}

			lock (_lock)
			{
				if (_starting)
				{
					return;
				}

				ClassicStateMachineSetup sm = ClassicStateMachineSetup.GetSetupForDevice(this);
				try
				{
					ResetCurrentCycle();
					_plotStarted = false;
					_starting = true;
					_flushCyclesPending = 0;
					_startingFlush = 0;

					ConsoleModule.StartClassicStateMachine(sm, StartStateMachineCallback);
				}
				catch
				{
					_starting = false;
					throw;
				}
			}
		}

		/// <summary>
		/// Skipped while a start or shutdown is still pending; ShutdownStateMachineCallback clears
		/// _shuttingDown.
		/// </summary>
		protected override void StopCollection(CollectionMode collectionMode)
		{
			base.StopCollection(collectionMode);
			if (collectionMode == CollectionMode.SampleCollection)
			{
				return;
			}

			lock (_lock)
			{
				if (_starting || _shuttingDown)
				{
					return;
				}

				try
				{
					ResetCurrentCycle();
					_plotStarted = false;
					_shuttingDown = true;
					_flushCyclesPending = 0;
					_startingFlush = 0;

					ConsoleModule.ShutdownClassicStateMachine(ShutdownStateMachineCallback);
				}
				catch
				{
					_shuttingDown = false;
					throw;
				}
			}
		}

		/// <summary>
		/// Script errors and user error codes are logged and raised with neither retry nor abort
		/// offered. If a listener still sets Abort, the finally block suspends the runner and stops
		/// collection.
		/// </summary>
		protected override void WhenCycleScriptCompletes(object sender, CycleScriptCompletedEventArgs e)
		{
			bool shutdown = false;
			try
			{
				if (e.ScriptStatus == DeviceScriptStatus.Error)
				{
					string message = string.Format(
						CultureInfo.CurrentCulture,
						Resource.The__0__script_for_observer__1__failed___2_,
						e.ScriptType,
						e.Observer,
						e.Exception.Message);
					Logger.Error(message, e.Exception);
					var eventArgs = new ErrorEventArgs(message, e.Exception)
					                {
					                	CanRetry = false, 
										CanAbort = false
					                };
					RaiseErrorOccurred(eventArgs);
					shutdown = eventArgs.Abort;
				}
				else if (e.ScriptStatus == DeviceScriptStatus.UserError)
				{
					string MessageFormat =
						Resource.ClassicDevice_OnCycleScriptCompleted_Script_aborted_with_error_code__0__;
					Logger.ErrorFormatted(CultureInfo.InvariantCulture, MessageFormat, e.ErrorCode);
					
					var eventArgs = new ErrorEventArgs(
						string.Format(CultureInfo.CurrentCulture, MessageFormat, e.ErrorCode), e.Exception)
					                {
					                	CanRetry = false, 
										CanAbort = false
					                }; 
					RaiseErrorOccurred(eventArgs);
					shutdown = eventArgs.Abort;
				}
			}
			finally
			{
				if (shutdown || e.ScriptType == CycleScriptType.Flush)
				{
					// Suspend the runner for the case where the message box was
					// not presented (e.x. no listeners).
					if (shutdown)
					{
						ScriptRunner.Suspend();
						StopCollection();
					}
				}
			}
		}

		/// <summary>
		/// Base handling is skipped only while the reconnect hard reset is under way.
		/// </summary>
		protected override void WhenModuleUnexpectedlyResets(object sender, EventArgs e)
		{
			if (!_resetting)
			{
				base.WhenModuleUnexpectedlyResets(sender, e);
			}
		}

		/// <summary>
		/// Moisture is keyed on the top (started) counter, while weight and test weight use the
		/// completed counter. Cycle 0, or a cycle that already has moisture, moves the value to the
		/// next cycle. Example: with top 3 and moisture already stored for cycle 3, the value is
		/// saved as cycle 4. Diagnostic readings and readings outside collection are dropped.
		/// </summary>
		protected override void WhenMoistureIsRetrieved(object sender, DevicePropertyValueReceivedEventArgs e)
		{
			lock (_lock)
			{
				if (!CollectionEnabled || GrainMeasurementAggregator == null || e.Diagnostic)
				{
					return;
				}

				int cycle = GetCurrentTopCycleCount();
				if ((cycle == 0)
				    || (GrainMeasurementAggregator.GetMoistureData(cycle, 1) != null))
				{
					cycle++;
				}

				Logger.InfoFormatted(CultureInfo.InvariantCulture, "Saving moisture value ({0}) for cycle {1}", e.Value, cycle);
				GrainMeasurementAggregator.SetMoistureData((double)e.Value, CurrentObserver, cycle, e.DependencyValues);
			}
		}

		protected override void WhenTestWeightIsRetrieved(object sender, DevicePropertyValueReceivedEventArgs e)
		{
			lock (_lock)
			{
				if (!CollectionEnabled || GrainMeasurementAggregator == null || e.Diagnostic)
				{
					return;
				}
				// Uses the completed counter, with the same shift to the next cycle for 0 or an
				// occupied slot.
				int cycle = GetCurrentCycleCount();
				if ((cycle == 0) || (GrainMeasurementAggregator.GetTestWeightData(cycle, 1) != null))
				{
					cycle++;
				}

				Logger.InfoFormatted(CultureInfo.InvariantCulture, Resource.ClassicDevice_WhenTestWeightIsRetrieved_Saving_test_weight_value___0___for_cycle__1_, e.Value, cycle);
				GrainMeasurementAggregator.SetTestWeightData((double)e.Value, CurrentObserver, cycle, e.DependencyValues);
			}
		}

		protected override void WhenWeightIsRetrieved(object sender, DevicePropertyValueReceivedEventArgs e)
		{
			lock (_lock)
			{
				if (!CollectionEnabled || GrainMeasurementAggregator == null || e.Diagnostic)
				{
					return;
				}

				// Uses the completed counter, with the same shift to the next cycle for 0 or an
				// occupied slot.
				int cycle = GetCurrentCycleCount();
				if ((cycle == 0) || (GrainMeasurementAggregator.GetWeightData(cycle, 1) != null))
				{
					cycle++;
				}

				Logger.InfoFormatted(CultureInfo.InvariantCulture, Resource.ClassicDevice_WhenWeightIsRetrieved_Saving_weight_value___0___for_cycle__1_, e.Value, cycle);
				GrainMeasurementAggregator.SetWeightData((double)e.Value, CurrentObserver, cycle, e.DependencyValues);
			}
		}

		/// <summary>
		/// Raises plot completion with the completed counter before it is cleared, then resets
		/// flush state and both counters.
		/// </summary>
		private void FinishPlot()
		{
			OnPlotCompleted(1, GetCurrentCycleCount());

			IsCycling = false;
			Logger.Info("Finishing plot.");
			_startingFlush = 0;
			_signalPlotCompleted = false;
			_flushCyclesPending = 0;
			ResetCurrentCycle();
		}

		/// <summary>
		/// On failure it blocks until an error decision is made, then stops collection on abort or
		/// reissues the flush on retry; with neither, nothing more happens.
		/// </summary>
		private void FlushCallback(IDeviceCommandResult result)
		{
			if (!result.CompletedSuccessfully)
			{
				DeviceCommandResult commandResult = result as DeviceCommandResult;
				if (commandResult != null)
				{
					using (WaitHandle handle = commandResult.ErrorDecisionWaitHandle)
					{
						handle.WaitOne();
					}

					if (commandResult.Abort)
					{
						StopCollection();
					}
					else if (commandResult.Retry)
					{
						ConsoleModule.FlushClassic(false, FlushCallback);
					}
				}
			}
		}

		/// <summary>
		/// A C# lock can be re-entered by the thread that holds it, so handlers already holding
		/// _lock can call these helpers.
		/// </summary>
		private int GetCurrentCycleCount()
		{
			lock (_lock)
			{
				return _currentCycle;
			}
		}

		private int GetCurrentTopCycleCount()
		{
			lock (_lock)
			{
				return _currentTopCycle;
			}
		}

		private int IncrementCycleCount()
		{
			int cycle;
			lock (_lock)
			{
				cycle = ++_currentCycle;
			}
			return cycle;
		}

		private int IncrementTopCycleCount()
		{
			int cycle;
			lock (_lock)
			{
				cycle = ++_currentTopCycle;
			}
			return cycle;
		}

		private void OverrideProperties()
		{
			// Classic uses the constant and analog removal level as the (new) test weight. 
			// Because of that, the test weight should not be gettable by the end user.
			// So changing metadata for the test weight component accordingly.
			DeviceProperty testWeight = AnalogModule.GetProperty("EMTestWeight");
			AnalogModule.UnregisterDiagnostic(testWeight, ReservedPropertyGroupings.TestWeightCategory);
			AnalogModule.UnregisterDiagnostic(
				testWeight, ReservedPropertyGroupings.TestWeightSensorGrouping);

			AnalogModule.UnregisterDataSource(testWeight);
			AnalogModule.OverrideMetadata(
				"GHMTestWeight", new DevicePropertyMetadata(Resource.TestWeight));
			AnalogModule.OverrideMetadata(
				"LeftLevelThreshold", new DevicePropertyMetadata(Resource.LevelOpenThreshold, false));
			AnalogModule.OverrideMetadata("LeftLevelReading", new DevicePropertyMetadata(Resource.LevelReading, false));
			AnalogModule.OverrideMetadata("LeftLevelTare", new DevicePropertyMetadata(Resource.LevelTare, true));

			DeviceProperty testWeightVolume = AnalogModule.GetProperty("TestWeightVolume");
			AnalogModule.RegisterSetting(testWeightVolume, ReservedPropertyGroupings.TestWeightSensorGrouping);

			// Right-side level properties and the level trip trigger are removed from settings and
			// diagnostics, while the left-side ones get level-sensor labels above.
			DeviceProperty levelOpenThreshold = AnalogModule.GetProperty("RightLevelThreshold");
			AnalogModule.UnregisterSetting(levelOpenThreshold, ReservedPropertyGroupings.LevelSensorGrouping);
			
			DeviceProperty testWeightStatic = AnalogModule.GetProperty("RightLevelReading");
			AnalogModule.UnregisterDiagnostic(testWeightStatic, ReservedPropertyGroupings.LevelCategory);
			
			DeviceProperty levelStatic = AnalogModule.GetProperty("RightLevelTare");
			AnalogModule.UnregisterDiagnostic(levelStatic, ReservedPropertyGroupings.LevelCategory);

			DeviceProperty levelTripTrigger = AnalogModule.GetProperty("LevelTripTrigger");
			AnalogModule.UnregisterSetting(levelTripTrigger, ReservedPropertyGroupings.LevelSensorGrouping);

			// Device-level halt and minimum-weight settings are removed from their setting
			// categories.
			DeviceProperty haltOnTareProperty = GetProperty(HaltOnTareWarningPropertyName);
			UnregisterSetting(haltOnTareProperty, ReservedPropertyGroupings.ErrorHandlingCategory);

			DeviceProperty haltOnLimitSwitchTimeoutProperty = GetProperty(HaltOnLimitSwitchTimeoutPropertyName);
			UnregisterSetting(haltOnLimitSwitchTimeoutProperty, ReservedPropertyGroupings.ErrorHandlingCategory);

			DeviceProperty minWeightThresholdProperty = GetProperty(MinimumWeightThresholdPropertyName);
			UnregisterSetting(minWeightThresholdProperty, ReservedPropertyGroupings.WeightSensorGrouping);
		}

		private void ResetCurrentCycle()
		{
			lock (_lock)
			{
				_currentCycle = 0;
				_currentTopCycle = 0;
			}
		}

		/// <summary>
		/// With force, both limit-switch checks are off for this one actuation and restored in
		/// finally, even if Open or Close throws. Other actuation types do nothing.
		/// </summary>
		private void RetryActuation(GateActuator actuator, ActuationType actuationType, bool force)
		{
			bool closeLimitSwitch = actuator.LimitSwitchOnClose;
			bool openLimitSwitch = actuator.LimitSwitchOnOpen;
			try
			{
				if (force)
				{
					actuator.LimitSwitchOnClose = false;
					actuator.LimitSwitchOnOpen = false;
				}

				switch (actuationType)
				{
					case ActuationType.Open:
						actuator.Open(null);
						break;
					case ActuationType.Close:
						actuator.Close(null);
						break;
				}
			}
			finally
			{
				if (force)
				{
					actuator.LimitSwitchOnClose = closeLimitSwitch;
					actuator.LimitSwitchOnOpen = openLimitSwitch;
				}
			}
		}

		/// <summary>
		/// _version comes from the first informational version attribute of the executing assembly,
		/// and First throws if there is none. Scripts reach the gates by aliases: top and hopper
		/// are Actuator3, middle and test are Actuator2, bottom is Actuator1.
		/// </summary>
		private void SetUpDevice()
		{
			var infoAttributes =
				(AssemblyInformationalVersionAttribute[])
				Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false);
			_version = infoAttributes.First().InformationalVersion;

			AnalogModule.GrainGageSystem = GrainGageSystem.Classic;

			OverrideProperties();

			ActuatorModule1.Actuator1.SetActuatorName(Resource.WeighGateActuatorName);
			ActuatorModule1.Actuator2.SetActuatorName(Resource.TestGateActuatorName);
			ActuatorModule1.Actuator3.SetActuatorName(Resource.HopperGateActuatorName);
			ActuatorModule1.Actuator4.SetActuatorName(Resource.AuxActuatorName);
			ConsoleModule.ClassicCycleStarted += WhenClassicCycleStarts;
			ConsoleModule.ClassicCycleCompleted += WhenClassicCycleCompletes;
			ConsoleModule.ClassicFlushStarted += WhenClassicFlushStarts;
			ConsoleModule.ClassicFlushCompleted += WhenClassicFlushCompletes;

			ActuatorModule1.Actuator1.LimitSwitchTimedOut += WhenClassicLimitSwitchTimesOut;
			ActuatorModule1.Actuator2.LimitSwitchTimedOut += WhenClassicLimitSwitchTimesOut;
			ActuatorModule1.Actuator3.LimitSwitchTimedOut += WhenClassicLimitSwitchTimesOut;
			ActuatorModule1.Actuator4.LimitSwitchTimedOut += WhenClassicLimitSwitchTimesOut;
			ActuatorModule1.ActuatorActuated += WhenActuatorActuates;

			ScriptRunner.AddVariable(new ScriptVariable("top", ActuatorModule1.Actuator3));
			ScriptRunner.AddVariable(new ScriptVariable("middle", ActuatorModule1.Actuator2));
			ScriptRunner.AddVariable(new ScriptVariable("bottom", ActuatorModule1.Actuator1));
			ScriptRunner.AddVariable(new ScriptVariable("hopper", ActuatorModule1.Actuator3));
			ScriptRunner.AddVariable(new ScriptVariable("test", ActuatorModule1.Actuator2));

			ReconnectResetDelay = 2000;
			ReconnectActuatorSetupDelay = 1000;
		}

		private void ShutdownStateMachineCallback(IDeviceCommandResult devicecommandresult)
		{
			_shuttingDown = false;
		}

		private void StartPlot()
		{
			_plotStarted = true;
			ResetCurrentCycle();
			OnPlotStarted(1, 1);
		}

		/// <summary>
		/// _starting is cleared whatever the outcome; a failure is raised only when the result is a
		/// DeviceCommandResult.
		/// </summary>
		private void StartStateMachineCallback(IDeviceCommandResult result)
		{
			_starting = false;
			if (!result.CompletedSuccessfully)
			{
				DeviceCommandResult commandResult = result as DeviceCommandResult;
				if (commandResult != null)
				{
					RaiseErrorOccurred(
						new ErrorEventArgs(Resource.ClassicDevice_StartStateMachineCallback_An_error_occurred_while_starting_the_classic_state_machine_, commandResult.Exception)
							{
								CanRetry = false,
								CanAbort = false
							});
				}
			}
		}

		private void WhenActuatorActuates(object sender, ActuatorActuatedEventArgs e)
		{
			lock (_lock)
			{
				if (!CollectionEnabled)
				{
					return;
				}

				Actuator actuator = e.Actuator;
			}
		}

		/// <summary>
		/// The error is raised on a separate task, so the event handler returns without waiting for
		/// a decision. Choosing Retry repeats the actuation with the limit switches in force;
		/// otherwise it is repeated with them ignored.
		/// </summary>
		private void WhenClassicLimitSwitchTimesOut(object sender, LimitSwitchTimedOutEventArgs e)
		{
			if (!CollectionEnabled)
			{
				return;
			}

			GateActuator actuator = sender as GateActuator;
			if (sender == null)
			{
				return;
			}

			Task.Factory.StartNew(
				() =>
					{
						var eventArgs = new ErrorEventArgs(string.Format(
							CultureInfo.InvariantCulture,
							Resource.ClassicDevice_WhenClassicLimitSwitchTimesOut_The_limit_switch_on_the__0__actuator_timed_out_while__1__,
							e.ActuatorName,
							e.ActuationType == ActuationType.Open ? "opening" : "closing"))
						                {
						                	CanRetry = true, 
											CanAbort = false
						                }; 
						RaiseErrorOccurred(eventArgs);
						RetryActuation(actuator, e.ActuationType, !eventArgs.Retry);
					},
				CancellationToken.None,
				TaskCreationOptions.None,
				TaskScheduler.Default,
				CultureInfo.CurrentUICulture);
		}

		#endregion

		#region Fields

		private const string DeviceName = "Classic";

		private const int ObserversCount = 1;

		private readonly object _lock = new object();

		/// <summary>
		/// Number of the cycle whose completion is awaited; advanced on each non-final completion.
		/// </summary>
		private int _currentCycle;

		/// <summary>
		/// Number of the most recently started cycle.
		/// </summary>
		private int _currentTopCycle;

		/// <summary>
		/// Flush cycles still to complete; set to 2 when a flush starts.
		/// </summary>
		private int _flushCyclesPending;

		private bool _plotStarted;

		private bool _resetting;

		private bool _shuttingDown;

		/// <summary>
		/// Set when the flush-completed event arrives before the last flush cycle completes.
		/// </summary>
		private bool _signalPlotCompleted;

		private bool _starting;

		/// <summary>
		/// First cycle number treated as a flush cycle.
		/// </summary>
		private int _startingFlush;

		private string _version;

		#endregion
	}
}
