/*
 * Simulates an HM800 grain gauge with no hardware attached. DemoSingleDevice is built on a
 * TestModuleBuilder, whose modules run stub command objects that mostly return Success and
 * sometimes throw NotSupportedException. Its Cycle override runs one observer pass on a background
 * task: it raises plot and cycle start events, writes random weight, moisture and test-weight
 * values through the Notify methods, then raises the completion events. TestCommunication and
 * TestNamedPipeClient fake the link and the pipe with settable delays, results and byte counts,
 * and raise events at each step so a test can watch or steer them. The Random instance and
 * SModuleBuilder are static, so every device shares them.
 */
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.HM800.Modules;
using ELBELIA.Devices.HM800.Modules.Actuators;
using ELBELIA.Devices.Properties;
using ELBELIA.Devices.Scripting;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ELBELIA.Devices.HM800
{
    /// <summary>
    /// Single-side device whose module set, events and property values are all produced in memory.
    /// The public Notify methods let a test or demo push events and readings as if they came from
    /// the device.
    /// </summary>
    public class DemoSingleDevice : HM800Device
    {
        // Keep this static so that every demo device returns something different.
        private static readonly Random _random = new Random();

        /// <summary>
        /// Each high/low pair is a range that FakeUpdate draws from uniformly. The moisture pair
        /// also gives the two points of the demo moisture curve built in the constructor.
        /// </summary>
        private const double highMoisture = 20;
        private const double highTestWeight = 77;
        private const double highWeight = 9071;
        private const double lowMoisture = 10;
        private const double lowTestWeight = 64;
        private const double lowWeight = 4535;
        /// <summary>
        /// Set once to "Demo" in the constructor and returned by Name. The same text is passed to
        /// the DeviceScriptRunner and to the MoistureCurve.
        /// </summary>
        private readonly string _deviceName;
        /// <summary>
        /// The four DeviceProperty fields keep the objects returned by RegisterProperty so the
        /// data-source overrides can hand them out.
        /// </summary>
        private readonly DeviceProperty _moisture;
        private readonly DeviceProperty _testWeight;
        /// <summary>
        /// Registered as a dependency of _testWeight rather than as a data source, and it has no
        /// data-source override of its own.
        /// </summary>
        private readonly DeviceProperty _testWeightDependency;
        private readonly DeviceProperty _weight;

        /// <summary>
        /// The same MoistureCurve instance that is assigned to AnalogModule.MoistureCurve in the
        /// constructor.
        /// </summary>
        private MoistureCurve _curve;
        private double _lastDouble;
        private double _lastRand;

        /// <summary>
        /// The base call creates a TestModuleBuilder, stores it in the static SModuleBuilder and
        /// passes it on, all inside the argument list. So the static is set before the base
        /// constructor runs, and each new device replaces the builder held by the previous one. The
        /// curve and grain system are set before the properties are registered.
        /// </summary>
        public DemoSingleDevice(IDeviceLogger logger)
            : base(new DeviceScriptRunner("Demo"), SModuleBuilder = new TestModuleBuilder(logger), logger)
        {
            _deviceName = "Demo";
            // The curve holds two points, (lowMoisture, 0) and (highMoisture, 1), which are (10,
            // 0) and (20, 1). It is stored both in the analog module and in _curve.
            AnalogModule.MoistureCurve = _curve = new MoistureCurve(_deviceName, 0) { MoisturePoints = { new MoisturePoint(lowMoisture, 0), new MoisturePoint(highMoisture, 1) } };
            AnalogModule.GrainGageSystem = GrainGageSystem.SingleH2;
            // The lambda selects the auto-property that backs the registration. NotifyWeight later
            // writes it through SetPropertyValue, using the matching nameof(Weight) string.
            _weight = RegisterProperty(() => Weight, new DevicePropertyMetadata(Resource.Weight)).AsDataSource();
            _moisture = RegisterProperty(() => Moisture, new DevicePropertyMetadata(Resource.Moisture)).AsDataSource();
            _testWeight = RegisterProperty(() => TestWeight, new DevicePropertyMetadata(Resource.TestWeight)).AsDataSource();
            // Unlike the other three, the metadata uses the property name instead of a Resource
            // string. The registration is chained with AsDependency(_testWeight) rather than
            // AsDataSource.
            _testWeightDependency = RegisterProperty(() => TestWeightDependency, new DevicePropertyMetadata(nameof(TestWeightDependency))).AsDependency(_testWeight);
        }

        /// <summary>
        /// Static and privately settable. It is assigned only in the constructor's base-call
        /// argument, so it holds the builder of the most recently constructed DemoSingleDevice and
        /// stays null until one is created.
        /// </summary>
        public static TestModuleBuilder SModuleBuilder
        {
            get;
            private set;
        }

        /// <summary>
        /// MoistureDataSource, TestWeightDataSource and WeightDataSource return the registered
        /// property objects, not the raw double values.
        /// </summary>
        public override IDataSourceProperty MoistureDataSource
        {
            get
            {
                return _moisture;
            }
        }

        public override string Name
        {
            get
            {
                return _deviceName;
            }
        }

        public override IDataSourceProperty TestWeightDataSource
        {
            get
            {
                return _testWeight;
            }
        }

        /// <summary>
        /// Test weight is reported as Raw for this device.
        /// </summary>
        public override TestWeightType TestWeightType => TestWeightType.Raw;

        /// <summary>
        /// With this value fixed at 1, the two-observer branch in Cycle is skipped.
        /// </summary>
        public override int TotalObservers => 1;

        public override string Version
        {
            get
            {
                return (new Version(0, 0, 1, 1)).ToString();
            }
        }

        public override IDataSourceProperty WeightDataSource
        {
            get
            {
                return _weight;
            }
        }

        #region Testing Support

        public int CycleSleepTime { get; set; }

        /// <summary>
        /// Set to true when the background task in Cycle starts and back to false after its last
        /// event. A caller can poll it to tell when the fake cycle has finished.
        /// </summary>
        public bool IsCycling { get; private set; }

        /// <summary>
        /// Moisture, TestWeight, TestWeightDependency and Weight are plain auto-properties. The
        /// registered device properties read them, and the Notify methods write them by name.
        /// </summary>
        public double Moisture { get; set; }

        public double TestWeight { get; set; }

        public int TestWeightDependency { get; set; }

        public double Weight { get; set; }

        #endregion Testing Support

        /// <summary>
        /// Payload of TestCommunication.OnPipeRetreived. It carries the pipe client that was
        /// replaced and the one that replaced it, either of which may be null.
        /// </summary>
        public class PipeRetreievedEventArgs : EventArgs
        {
            public PipeRetreievedEventArgs(TestModuleBuilder.TestNamedPipeClient previousClient, TestModuleBuilder.TestNamedPipeClient newClient)
            {
                PreviousClient = previousClient;
                NewClient = newClient;
            }

            public TestModuleBuilder.TestNamedPipeClient NewClient
            {
                get;
                set;
            }

            public TestModuleBuilder.TestNamedPipeClient PreviousClient
            {
                get;
                set;
            }
        }

        #region HMGrainGage implementation to simulate hardware interaction

        /// <summary>
        /// Only CollectionMode.Standard is accepted, and every other mode returns false.
        /// </summary>
        public override bool CanCollectInMode(CollectionMode collectionMode)
        {
            return (collectionMode == CollectionMode.Standard);
        }

        /// <summary>
        /// Print, SaveSettings and SetupForCollect have empty bodies here. Calls to them return at
        /// once and change no state.
        /// </summary>
        public override void Print(string data)
        {
        }

        public override void SaveSettings()
        {
        }

        public override void SetupForCollect()
        {
        }

        #endregion HMGrainGage implementation to simulate hardware interaction

        #region Interaction Simulators

        /// <summary>
        /// The device is disabled first, then DeviceDisabled is raised with an empty message and
        /// both flags false. Handlers therefore see the device already disabled.
        /// </summary>
        public void Disable()
        {
            DisableDevice();
            RaiseDeviceDisabled(new DisabledEventArgs(this, string.Empty, false, false));
        }

        /// <summary>
        /// The device is enabled, DeviceEnabled is raised with the flag false, and the method
        /// returns true without checking anything.
        /// </summary>
        public bool Enable()
        {
            EnableDevice();
            RaiseDeviceEnabled(new EnabledEventArgs(this, false));
            RaiseDeviceEnabled(new EnabledEventArgs(this, false));
            return true;
        }

        /// <summary>
        /// CurrentObserver is set before the event is raised, so cycle-completed handlers already
        /// see the new observer.
        /// </summary>
        public void NotifyCycleCompleted(int observer, int cycle)
        {
            CurrentObserver = observer;
            OnCycleCompleted(observer, cycle, false);
        }

        /// <summary>
        /// Unlike the completed variants, this leaves CurrentObserver unchanged.
        /// </summary>
        public void NotifyCycleStarted(int observer, int cycle)
        {
            OnCycleStarted(observer, cycle, false);
        }

        /// <summary>
        /// Forwards caller-built disabled arguments as they are, without calling DisableDevice.
        /// </summary>
        public void NotifyDisconnect(DisabledEventArgs args)
        {
            RaiseDeviceDisabled(args);
        }

        /// <summary>
        /// The nameof string must match the property registered through () =&gt; Moisture in the
        /// constructor. Renaming one without the other would break the link.
        /// </summary>
        public void NotifyMoisture(double value)
        {
            SetPropertyValue(nameof(Moisture), value);
        }

        /// <summary>
        /// Here CurrentObserver is updated only after the plot-completed event, so handlers of that
        /// event still see the previous observer.
        /// </summary>
        public void NotifyPlotCompleted(int observer, int cycle)
        {
            OnPlotCompleted(observer, cycle);
            CurrentObserver = observer;
        }

        public void NotifyPlotStarted(int observer, int cycle)
        {
            OnPlotStarted(observer, cycle);
        }

        public void NotifyRemoteEnter()
        {
            // Because we don't know the concrete type of this, we have to call the internal helper method defined on the HMGrainGage.
            RaiseRemoteEnterPressed();
        }

        /// <summary>
        /// FakeUpdate uses this, NotifyWeight and NotifyMoisture to publish each fake reading.
        /// </summary>
        public void NotifyTestWeight(double value)
        {
            SetPropertyValue(nameof(TestWeight), value);
        }

        /// <summary>
        /// Writes the int dependency property. FakeUpdate does not call this, so a fake cycle
        /// leaves the dependency value unchanged.
        /// </summary>
        public void NotifyTestWeightDependecy(int value)
        {
            SetPropertyValue(nameof(TestWeightDependency), value);
        }

        /// <summary>
        /// Passes the caller's warning arguments straight to the base warning event.
        /// </summary>
        public void NotifyWarning(WarningEventArgs warning)
        {
            RaiseWarningOccurred(warning);
        }

        public void NotifyWeight(double value)
        {
            SetPropertyValue(nameof(Weight), value);
        }

        /// <summary>
        /// Returns at once. The simulated pass runs on a thread-pool task that is neither awaited
        /// nor cancellable (it is given CancellationToken.None). Callers watch IsCycling or the
        /// plot and cycle events to learn when it ends. The collectionMode argument is not read.
        /// </summary>
        protected override void Cycle(CollectionMode collectionMode)
        {
            Task.Factory.StartNew(() =>
             {
                 IsCycling = true;

                 // Start observer count at 1.
                 CurrentObserver = 1;
                 // Observer and cycle both start at 1, matching the literal arguments passed to
                 // the Notify calls that follow.
                 base.CurrentCycle = 1;
                 // Plot start comes before cycle start, and the completions run in the reverse
                 // order, so each cycle's events are nested inside its plot's events.
                 NotifyPlotStarted(1, 1);
                 NotifyCycleStarted(1, 1);

                 // We need to record data.
                 FakeUpdate();

                 NotifyCycleCompleted(1, 1);
                 NotifyPlotCompleted(1, 1);

                 // Repeats the same sequence for observer 2 in cycle 1, but only when
                 // TotalObservers is 2.
                 if (TotalObservers == 2)
                 {
                     CurrentObserver = 2;
                     NotifyPlotStarted(2, 1);
                     NotifyCycleStarted(2, 1);

                     FakeUpdate();

                     NotifyCycleCompleted(2, 1);
                     NotifyPlotCompleted(2, 1);
                 }
                 // Reached only if no handler or Notify call above throws.
                 IsCycling = false;
             }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default);
        }

        /// <summary>
        /// Fakes the preview/weigh data.
        /// </summary>
        private void FakeUpdate()
        {
            // Each value is NextDouble() in [0, 1) scaled into [low, high). For example, 0.5 gives
            // 0.5 × (9071 − 4535) + 4535 = 6803. The three draws are independent of one another.
            double weight = _random.NextDouble() * (highWeight - lowWeight) + lowWeight;
            double moisture = _random.NextDouble() * (highMoisture - lowMoisture) + lowMoisture;
            double testWeight = _random.NextDouble() * (highTestWeight - lowTestWeight) + lowTestWeight;

            // Published in the order weight, moisture, test weight. Handlers that fire on one
            // change may see the others still holding values from the previous pass.
            NotifyWeight(weight);
            NotifyMoisture(moisture);
            NotifyTestWeight(testWeight);
        }

        /// <summary>
        /// Calls the base class's parameterless Cycle only when the countdown's CancelEventArgs was
        /// not cancelled.
        /// </summary>
        private void TestHM800PreviewCountdownTimerExpired(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!e.Cancel)
            {
                base.Cycle();
            }
        }

        /// <summary>
        /// Empty, so constructing the device performs no initialization step here.
        /// </summary>
        protected override void Initialize()
        {
        }

        protected override void ValidateModules()
        {
            // Do not throw any exceptions as we want our devices to be creatable.
        }

        #endregion Interaction Simulators
    }

    /// <summary>
    /// Module builder whose base receives an HM800NamedPipeMessageProvider around a fresh
    /// TestCommunication. Each Get*Module override wires a real module and executor to stub command
    /// objects and a per-address TestKernelCommands.
    /// </summary>
    public class TestModuleBuilder : ELBELIA.Devices.HM800.Modules.HM800ModuleBuilder
    {
        private readonly IDeviceLogger _logger;

        public TestModuleBuilder(IDeviceLogger logger) : base(new HM800NamedPipeMessageProvider(new TestCommunication(), logger), logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// number is one-based: 1 gives Actuator1 and 3 gives Actuator1 + 2. The same executor
        /// instance goes to both the ActuatorModule and its GateActuatorBuilder, so the two share
        /// it.
        /// </summary>
        protected override ActuatorModule GetActuatorModule(int number)
        {
            var address = (byte)(HM800ModuleAddresses.Actuator1 + number - 1);
            var moduleCommands = new Commands.Executors.ActuatorModuleCommandExecutor(
                                    new TestActuatorControl(),
                                    new TestKernelCommands(address),
                                    address,
                                    "Actuator",
                                    _logger);

            return new ActuatorModule(
                        moduleCommands,
                        new Modules.Actuators.GateActuatorBuilder(moduleCommands, _logger), _logger);
        }

        /// <summary>
        /// The analog, BDS and console modules each get their own TestKernelCommands carrying that
        /// module's address. That address is what BuildNumberRequested reports.
        /// </summary>
        protected override AnalogModule GetAnalogModule()
        {
            return new AnalogModule(
                        new Commands.Executors.AnalogCommandExecutor(
                            new TestAnalogControl(),
                            new TestKernelCommands(HM800ModuleAddresses.Analog),
                            HM800ModuleAddresses.Analog,
                            "Analog",
                            _logger),
                         _logger);
        }

        protected override BDSModule GetBDSModule()
        {
            return new BDSModule(
                        new Commands.Executors.BDSCommandExecutor(
                            new TestBDSCommands(),
                            new TestKernelCommands(HM800ModuleAddresses.BDSHybrid),
                            HM800ModuleAddresses.BDSHybrid,
                            "BDS",
                            _logger),
                         _logger);
        }

        /// <summary>
        /// This executor is built without a TestKernelCommands, so the CAN converter has no kernel
        /// stub and never raises BuildNumberRequested.
        /// </summary>
        protected override CANConverterModule GetCANConverterModule()
        {
            return new CANConverterModule(new Commands.Executors.CANConverterCommandExecutor(
                        new TestCANConverterControl(),
                        HM800ModuleAddresses.CanConverter,
                        "CAN Converter",
                        _logger),
                         _logger);
        }

        protected override ConsoleModule GetConsoleModule()
        {
            return new ConsoleModule(
                        new Commands.Executors.ConsoleCommandExecutor(
                            new TestConsoleCommands(),
                            new TestKernelCommands(HM800ModuleAddresses.Console),
                            HM800ModuleAddresses.Console,
                            "Console",
                            _logger),
                         _logger);
        }

        /// <summary>
        /// Payload of TestKernelCommands.BuildNumberRequested. It identifies which module's kernel
        /// stub received GetBuildNumber.
        /// </summary>
        public class BuildEventArgs : EventArgs
        {
            public BuildEventArgs(byte moduleAddress)
            {
                this.ModuleAddress = moduleAddress;
            }

            public byte ModuleAddress
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Open, close and pulse always succeed. The mode and settings methods throw
        /// NotSupportedException, so any flow that reaches them fails with that exception.
        /// </summary>
        public class TestActuatorControl : Commands.IActuatorCommands
        {
            #region IActuatorControl Members

            public CommandExecutionState CloseActuator(int actuatorNumber, ActuatorType actuatorType, int transitionTime, bool useLimitSwitch)
            {
                return CommandExecutionState.Success;
            }

            public CommandExecutionState OpenActuator(int actuatorNumber, ActuatorType actuatorType, int transitionTime, bool useLimitSwitch)
            {
                return CommandExecutionState.Success;
            }

            public CommandExecutionState PulseActuator(int actuatorNumber, int drive, int end, int transitionTime)
            {
                return CommandExecutionState.Success;
            }

            #endregion IActuatorControl Members

            public CommandExecutionState SetMode(ActuatorModuleMode mode)
            {
                throw new NotSupportedException();
            }

            public CommandExecutionState GetMode()
            {
                throw new NotSupportedException();
            }

            public CommandExecutionState RetrieveSettings()
            {
                throw new NotSupportedException();
            }

            public CommandExecutionState StoreSettings(ActuatorTimerSettings settings)
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Every analog command returns Success with no side effect, except the three-threshold
        /// SetLevelDetectThreshold overload.
        /// </summary>
        public class TestAnalogControl : Commands.IAnalogCommands
        {
            #region IAnalogControl Members

            public CommandExecutionState AbortCalibration()
            {
                return CommandExecutionState.Success;
            }

            public CommandExecutionState BeginAccelerometerCalibration()
            {
                return CommandExecutionState.Success;
            }

            public CommandExecutionState BeginFirstWeightCalibration()
            {
                return CommandExecutionState.Success;
            }

            public CommandExecutionState BeginSecondWeightCalibration()
            {
                return CommandExecutionState.Success;
            }

            public CommandExecutionState BeginThirdWeightCalibration()
            {
                return CommandExecutionState.Success;
            }

            public CommandExecutionState BeginWeightCalibration()
            {
                return CommandExecutionState.Success;
            }

            public CommandExecutionState CancelLevelDetect()
            {
                return CommandExecutionState.Success;
            }

            public CommandExecutionState CheckMoistureTare()
            {
                return CommandExecutionState.Success;
            }

            public CommandExecutionState CheckWeightTare(int weighTime)
            {
                return CommandExecutionState.Success;
            }

            public CommandExecutionState FinishSlopeAndMotionCalibration()
            {
                return CommandExecutionState.Success;
            }

            public CommandExecutionState FinishWeightCalibration()
            {
                return CommandExecutionState.Success;
            }

            public CommandExecutionState ResetMoistureCurve(GrainGageSystem grainGageSystem)
            {
                return CommandExecutionState.Success;
            }

            public CommandExecutionState ResetSettings(GrainGageSystem grainGageSystem)
            {
                return CommandExecutionState.Success;
            }

            public CommandExecutionState RetrieveLevelReadings()
            {
                return CommandExecutionState.Success;
            }

            public CommandExecutionState RetrieveMoistureCurve(int part)
            {
                return CommandExecutionState.Success;
            }

            public CommandExecutionState RetrieveMoistureData()
            {
                return CommandExecutionState.Success;
            }

            public CommandExecutionState RetrieveSettings()
            {
                return CommandExecutionState.Success;
            }

            public CommandExecutionState RetrieveSmartWeight()
            {
                return CommandExecutionState.Success;
            }

            public CommandExecutionState RetrieveWeightData(int weighTime)
            {
                return CommandExecutionState.Success;
            }

            public CommandExecutionState SetLevelDetectThreshold(int thresholdA, int thresholdB, int thresholdC, TripTrigger tripTrigger)
            {
                return CommandExecutionState.Success;
            }

            /// <summary>
            /// The three-threshold overload throws NotSupportedException, while the four-threshold
            /// overload above succeeds.
            /// </summary>
            public CommandExecutionState SetLevelDetectThreshold(int thresholdA, int thresholdB, TripTrigger tripTrigger)
            {
                throw new NotSupportedException();
            }

            public CommandExecutionState StartSmartWeightWeigh(int weighTime)
            {
                return CommandExecutionState.Success;
            }

            public CommandExecutionState StoreMoistureCurve(MoistureCurve moistureCurve, double emTareFrequency, double emTareVoltage, double moistureTare, int part)
            {
                return CommandExecutionState.Success;
            }

            public CommandExecutionState StoreSettings(AnalogSettings analogSettings)
            {
                return CommandExecutionState.Success;
            }

            public CommandExecutionState Tare(int weighTime, TareOption tareOption)
            {
                return CommandExecutionState.Success;
            }

            #endregion IAnalogControl Members
        }

        /// <summary>
        /// Each BDS command returns Success and keeps no state, so cup, wiper and calibration calls
        /// can be issued in any order.
        /// </summary>
        public class TestBDSCommands : Commands.IBDSCommands
        {
            #region IBDSCommands Members

            public CommandExecutionState AbortCalibration()
            {
                return CommandExecutionState.Success;
            }

            public CommandExecutionState BeginAccelerometerCalibration()
            {
                return CommandExecutionState.Success;
            }

            public CommandExecutionState BeginEmptyCupCalibration(int calibrationWeight)
            {
                return CommandExecutionState.Success;
            }

            public CommandExecutionState BeginWeightedCupCalibration()
            {
                return CommandExecutionState.Success;
            }

            public CommandExecutionState CheckTare(int weighTime)
            {
                return CommandExecutionState.Success;
            }

            public CommandExecutionState CloseCup()
            {
                return CommandExecutionState.Success;
            }

            public CommandExecutionState Cycle(int weighTime)
            {
                return CommandExecutionState.Success;
            }

            public CommandExecutionState ExtendWiper()
            {
                return CommandExecutionState.Success;
            }

            public CommandExecutionState FinishAccelerometerCalibration()
            {
                return CommandExecutionState.Success;
            }

            public CommandExecutionState FinishWeightCalibration()
            {
                return CommandExecutionState.Success;
            }

            public CommandExecutionState OpenCup()
            {
                return CommandExecutionState.Success;
            }

            public CommandExecutionState QuarterDataRequest(int weighTime)
            {
                return CommandExecutionState.Success;
            }

            public CommandExecutionState RequestData(int weighTime)
            {
                return CommandExecutionState.Success;
            }

            public CommandExecutionState ResetSettings()
            {
                return CommandExecutionState.Success;
            }

            public CommandExecutionState RetractWiper()
            {
                return CommandExecutionState.Success;
            }

            public CommandExecutionState RetrieveSettings()
            {
                return CommandExecutionState.Success;
            }

            public CommandExecutionState StoreSettings(BDSSettings bdsSettings)
            {
                return CommandExecutionState.Success;
            }

            public CommandExecutionState TareLoadCell(int weighTime)
            {
                return CommandExecutionState.Success;
            }

            #endregion IBDSCommands Members
        }

        /// <summary>
        /// Both FIFO calls return Success without reading or changing anything.
        /// </summary>
        public class TestCANConverterControl : Commands.ICANConverterCommands
        {
            #region ICANConverterControl Members

            public CommandExecutionState GetFifoStatus()
            {
                return CommandExecutionState.Success;
            }

            public CommandExecutionState ResetFifo()
            {
                return CommandExecutionState.Success;
            }

            #endregion ICANConverterControl Members
        }

        /// <summary>
        /// Fake link layer whose results, delays, pipe name and CAN status are settable properties.
        /// Events report connect, disconnect and each new pipe client.
        /// </summary>
        public class TestCommunication : IHM800Communication
        {
            private TestNamedPipeClient _currentPipeClient;
            /// <summary>
            /// Backing field for CanConnectionStatus, which Connect and Disconnect overwrite.
            /// </summary>
            private int _canConnectionStatus;

            /// <summary>
            /// Initializes a new instance of the <see cref="TestCommunication"/> class.
            /// </summary>
            public TestCommunication()
            {
                // Defaults: pipe name "TestPipe", 100 ms delays for Connect and Disconnect, and
                // CAN status 1. ConnectResult and DisconnectResult keep the int default of 0.
                this.ReturnPipeName = "TestPipe";
                this.ConnectionDelay = 100;
                this.DisconnectionDelay = 100;
                this.CanConnectionStatus = 1;
            }

            /// <summary>
            /// Occurs when on connect .
            /// </summary>
            public event EventHandler OnConnect;

            /// <summary>
            /// Occurs when on disconnect .
            /// </summary>
            public event EventHandler OnDisconnect;

            /// <summary>
            /// Occurs when on pipe retreived .
            /// </summary>
            public event EventHandler<DemoSingleDevice.PipeRetreievedEventArgs> OnPipeRetreived;

            /// <summary>
            /// Gets or sets the CAN connection status returned by <see cref="TestCommunication.CheckCANConnectionStatus"/>.
            /// </summary>
            public int CanConnectionStatus
            {
                // A value set here lasts only until the next Connect or Disconnect, because both
                // recompute it from their result properties.
                get
                {
                    return _canConnectionStatus;
                }
                set
                {
                    _canConnectionStatus = value;
                }
            }

            /// <summary>
            /// Gets or sets the result of <see cref="TestCommunication.Connect"/>. Defaults to zero.
            /// </summary>
            public int ConnectResult
            {
                get;
                set;
            }

            /// <summary>
            /// Gets or sets how long <see cref="TestCommunication.Connect"/> will sleep. This is simulating actual hardware connection.
            /// </summary>
            public int ConnectionDelay
            {
                get;
                set;
            }

            /// <summary>
            /// Gets or sets the value returned as <see cref="IHM800Communication.CurrentPipeClient"/>. You may need this to connect to another pipe.
            /// </summary>
            public TestNamedPipeClient CurrentPipeClient
            {
                get
                {
                    return _currentPipeClient;
                }
                // The previous client is captured before the field is replaced, so handlers
                // receive both. The event is raised on every set, even when the same client or
                // null is assigned.
                set
                {
                    var previousClient = _currentPipeClient;
                    _currentPipeClient = value;
                    if (OnPipeRetreived != null)
                    {
                        OnPipeRetreived(this, new DemoSingleDevice.PipeRetreievedEventArgs(previousClient, value));
                    }
                }
            }

            /// <summary>
            /// Gets or sets the result of <see cref="TestCommunication.Disconnect"/>. Defaults to zero.
            /// </summary>
            public int DisconnectResult
            {
                get;
                set;
            }

            /// <summary>
            /// Gets or sets how long <see cref="TestCommunication.Disconnect"/> will sleep. This simulates actual hardware disconnection.
            /// </summary>
            public int DisconnectionDelay
            {
                get;
                set;
            }

            /// <summary>
            /// Gets or sets the transport pipe result. Defaults to zero.
            /// </summary>
            public int GetTransportPipeResult
            {
                get;
                set;
            }

            /// <summary>
            /// Gets or sets the pipe name returned from <see cref="TestCommunication.GetTransportPipeName"/>. Defaults to "TestPipe".
            /// </summary>
            /// <value>
            /// The name of the return pipe.
            /// </value>
            public string ReturnPipeName
            {
                get;
                set;
            }

            /// <summary>
            /// Returns the simulated CAN connection status held in <see cref="CanConnectionStatus"/>.
            /// </summary>
            /// <returns></returns>
            public int CheckCANConnectionStatus()
            {
                // Returns whatever CanConnectionStatus currently holds. It is not recomputed here.
                return CanConnectionStatus;
            }

            /// <summary>
            /// Simulates a connection to the HM800.
            /// </summary>
            /// <param name="modules">The modules.</param>
            /// <param name="modulesLength">The modules length.</param>
            /// <param name="portName">Name of the port. This you will find in Device Manager.</param>
            /// <param name="commandFileFolderPath">The command file folder path.</param>
            /// <returns>
            /// The result of the connection attempt, taken from <see cref="ConnectResult"/>.
            /// </returns>
            public int Connect(byte[] modules, int modulesLength, string portName, string commandFileFolderPath)
            {
                // Blocks the calling thread for ConnectionDelay milliseconds. A negative value
                // other than -1 makes Thread.Sleep throw ArgumentOutOfRangeException, and -1
                // blocks forever. The modules, length, port and folder arguments are not read.
                Thread.Sleep(ConnectionDelay);
                // A ConnectResult of 0 sets the status to 0 and any other value sets it to 1. With
                // the defaults, status goes from 1 to 0 after Connect.
                CanConnectionStatus = (ConnectResult == 0) ? 0 : 1;
                // OnConnect is raised after the status update and regardless of ConnectResult, so
                // handlers see the new status.
                if (OnConnect != null)
                {
                    OnConnect(this, EventArgs.Empty);
                }
                return ConnectResult;
            }

            /// <summary>
            /// Simulates a disconnection from the HM800.
            /// </summary>
            /// <returns></returns>
            public int Disconnect()
            {
                // Sleeps for DisconnectionDelay milliseconds under the same Thread.Sleep limits as
                // Connect.
                Thread.Sleep(DisconnectionDelay);
                // The mapping is the reverse of Connect's: a DisconnectResult of 0 gives status 1
                // and any other value gives 0. With the defaults, status is 1 again after
                // Disconnect.
                CanConnectionStatus = (DisconnectResult != 0) ? 0 : 1;
                if (OnDisconnect != null)
                {
                    OnDisconnect(this, EventArgs.Empty);
                }

                return DisconnectResult;
            }

            /// <summary>
            /// Each call creates a new client and assigns it through CurrentPipeClient, which
            /// raises OnPipeRetreived. It returns the property rather than the local, so a handler
            /// that sets CurrentPipeClient changes what the caller receives.
            /// </summary>
            public INamedPipeClient GetNewPipeClient(string serverName, string pipeName, System.IO.Pipes.PipeDirection direction, System.IO.Pipes.PipeOptions options)
            {
                CurrentPipeClient = new TestNamedPipeClient(serverName, pipeName, direction, options);

                return CurrentPipeClient;
            }

            /// <summary>
            /// Returns ReturnPipeName as it stands, "TestPipe" unless changed.
            /// </summary>
            public string GetTransportPipeName()
            {
                return ReturnPipeName;
            }
        }

        /// <summary>
        /// Every console command returns Success and ignores its arguments.
        /// </summary>
        public class TestConsoleCommands : Commands.IConsoleCommands
        {
            #region IConsoleCommands Members

            public CommandExecutionState FlushClassic(bool shutdownAfterFlush)
            {
                return CommandExecutionState.Success;
            }

            public CommandExecutionState GetConsoleSwitches()
            {
                return CommandExecutionState.Success;
            }

            public CommandExecutionState GetManualSetup()
            {
                return CommandExecutionState.Success;
            }

            public CommandExecutionState Print(string data)
            {
                return CommandExecutionState.Success;
            }

            public CommandExecutionState SetManualSetup(ActuationSetup actuator1OpenSetup, ActuationSetup actuator1CloseSetup, ActuationSetup actuator2OpenSetup, ActuationSetup actuator2CloseSetup, ActuationSetup actuator3OpenSetup, ActuationSetup actuator3CloseSetup, ActuationSetup actuator4OpenSetup, ActuationSetup actuator4CloseSetup)
            {
                return CommandExecutionState.Success;
            }

            public CommandExecutionState SetStopGoLight(StopGoLightColor color, StopGoLightState state, int brightness)
            {
                return CommandExecutionState.Success;
            }

            public CommandExecutionState ShutdownClassicStateMachine()
            {
                return CommandExecutionState.Success;
            }

            public CommandExecutionState StartClassicStateMachine(ClassicStateMachineSetup setup)
            {
                return CommandExecutionState.Success;
            }

            #endregion IConsoleCommands Members
        }

        /// <summary>
        /// Kernel stub tagged with one module address. GetBuildNumber is its only member that does
        /// more than return Success.
        /// </summary>
        public class TestKernelCommands : Commands.IKernelCommands
        {
            private readonly byte _moduleAddress;

            public TestKernelCommands(byte moduleAddress)
            {
                _moduleAddress = moduleAddress;
            }

            #region IKernelCommands Members

            public event EventHandler<BuildEventArgs> BuildNumberRequested;

            public CommandExecutionState EnableFirmwareUpdateMode()
            {
                return CommandExecutionState.Success;
            }

            /// <summary>
            /// BuildNumberRequested is raised synchronously with this stub's address before Success
            /// is returned. With no subscriber it just returns Success.
            /// </summary>
            public CommandExecutionState GetBuildNumber()
            {
                if (BuildNumberRequested != null)
                {
                    BuildNumberRequested(this, new BuildEventArgs(_moduleAddress));
                }

                return CommandExecutionState.Success;
            }

            public CommandExecutionState GetBuildTime()
            {
                return CommandExecutionState.Success;
            }

            public CommandExecutionState GetCanStatus()
            {
                return CommandExecutionState.Success;
            }

            public CommandExecutionState GetHardwareId()
            {
                return CommandExecutionState.Success;
            }

            public CommandExecutionState GetSerialNumber()
            {
                return CommandExecutionState.Success;
            }

            public CommandExecutionState ResetHard()
            {
                return CommandExecutionState.Success;
            }

            public CommandExecutionState ResetSoft()
            {
                return CommandExecutionState.Success;
            }

            public CommandExecutionState SendFirmwareFrame(byte[] frame)
            {
                return CommandExecutionState.Success;
            }

            public CommandExecutionState SetNodeId(string serialNumber, byte nodeId)
            {
                return CommandExecutionState.Success;
            }

            public CommandExecutionState SignalFirmwareReadiness()
            {
                return CommandExecutionState.Success;
            }

            #endregion IKernelCommands Members
        }

        /// <summary>
        /// Fake pipe client that stores its constructor arguments, tracks IsConnected and raises an
        /// event for close, connect, dispose and read. Read never fills the buffer itself; an
        /// OnRead handler can.
        /// </summary>
        public class TestNamedPipeClient : INamedPipeClient, IDisposable
        {
            public TestNamedPipeClient(string serverName, string pipeName, System.IO.Pipes.PipeDirection direction, System.IO.Pipes.PipeOptions options)
            {
                this.ServerName = serverName;
                this.PipeName = pipeName;
                this.Direction = direction;
                this.Options = options;
                // Defaults to true, so Connect marks the client connected unless a test clears
                // this flag first.
                this.ShouldConnect = true;
            }

            public event EventHandler OnClose;

            /// <summary>
            /// Occurs when on connect .
            /// </summary>
            public event EventHandler OnConnect;

            public event EventHandler OnDispose;

            public event EventHandler<PipeReadEventArgs> OnRead;

            #region INamedPipeClient Members

            /// <summary>
            /// Gets a value indicating whether this instance can read.
            /// </summary>
            /// <value>
            /// <c>true</c> if this instance can read; otherwise, <c>false</c>.
            /// </value>
            public bool CanRead
            {
                // Mirrors IsConnected, which Connect, Close and Dispose set.
                get
                {
                    return this.IsConnected;
                }
            }

            /// <summary>
            /// Gets or sets the direction used in BeginConnect.
            /// </summary>
            public System.IO.Pipes.PipeDirection Direction
            {
                get;
                set;
            }

            /// <summary>
            /// Gets a value indicating whether this instance is connected.
            /// </summary>
            /// <value>
            ///   <c>true</c> if this instance is connected; otherwise, <c>false</c>.
            /// </value>
            public bool IsConnected
            {
                get;
                private set;
            }

            /// <summary>
            /// Gets or sets the options used in BeginConnect.
            /// </summary>
            public System.IO.Pipes.PipeOptions Options
            {
                get;
                set;
            }

            /// <summary>
            /// Gets or sets the name of the pipe.
            /// </summary>
            /// <value>
            /// The name of the pipe.
            /// </value>
            public string PipeName
            {
                get;
                set;
            }

            /// <summary>
            /// Gets or sets the read mode.
            /// </summary>
            /// <value>
            /// The read mode.
            /// </value>
            public System.IO.Pipes.PipeTransmissionMode ReadMode
            {
                get;
                set;
            }

            /// <summary>
            /// Gets or sets the number of bytes to return from a call to <see cref="TestNamedPipeClient.Read(byte[], int, int)"/>.
            /// </summary>
            public int ReturnBytesRead
            {
                // Defaults to 0, so Read reports zero bytes unless a test sets this.
                get;
                set;
            }

            /// <summary>
            /// Gets or sets the name of the server.
            /// </summary>
            /// <value>
            /// The name of the server.
            /// </value>
            public string ServerName
            {
                get;
                set;
            }

            /// <summary>
            /// Gets or sets a value indicating whether this instance should connect.
            /// </summary>
            /// <value>
            ///   <c>true</c> if this instance should connect; otherwise, <c>false</c>.
            /// </value>
            public bool ShouldConnect
            {
                get;
                set;
            }

            /// <summary>
            /// Called when [close].
            /// </summary>
            public void Close()
            {
                // The client is marked disconnected before OnClose fires, so handlers already see
                // IsConnected as false.
                this.IsConnected = false;
                if (this.OnClose != null)
                {
                    this.OnClose(this, EventArgs.Empty);
                }
            }

            /// <summary>
            /// Called when [connect].
            /// </summary>
            public void Connect()
            {
                // When ShouldConnect is false, IsConnected is left as it was rather than set to
                // false, so an already-connected client stays connected. OnConnect is raised in
                // both cases.
                if (ShouldConnect)
                {
                    this.IsConnected = true;
                }
                if (this.OnConnect != null)
                {
                    this.OnConnect(this, EventArgs.Empty);
                }
            }

            /// <summary>
            /// Called when [dispose].
            /// </summary>
            public void Dispose()
            {
                // Same as Close except that it raises OnDispose. Calling it again simply repeats
                // that.
                this.IsConnected = false;
                if (this.OnDispose != null)
                {
                    this.OnDispose(this, EventArgs.Empty);
                }
            }

            /// <summary>
            /// Called when <see cref="TestNamedPipeClient.Read"/> is called. Will fire <see cref="TestNamedPipeClient.OnRead"/>. You can set the number of bytes to be "read" using the <see cref="ReturnBytesRead"/> property.
            /// </summary>
            /// <param name="serverResponseBuffer">The server response buffer.</param>
            /// <param name="offset">The offset.</param>
            /// <param name="length">The length.</param>
            /// <returns></returns>
            public int Read(byte[] serverResponseBuffer, int offset, int length)
            {
                // offset and length are ignored. With an OnRead handler, the handler runs
                // synchronously on the caller's buffer; without one, the call sleeps 50 ms. Either
                // way it returns ReturnBytesRead, whatever the buffer size.
                if (this.OnRead != null)
                {
                    this.OnRead(this, new PipeReadEventArgs(serverResponseBuffer));
                }
                else
                {
                    Thread.Sleep(50);
                }

                return ReturnBytesRead;
            }
            /// <summary>
            /// Provides the necessary parts of the <see cref="EventArgs"/> for <see cref="TestNamedPipeClient.OnRead"/>.
            /// </summary>
            public class PipeReadEventArgs : EventArgs
            {
                /// <summary>
                /// Holds a reference to the caller's array, not a copy, so bytes a handler writes
                /// into ResponseBuffer are seen by the Read caller.
                /// </summary>
                public PipeReadEventArgs(byte[] serverResponseBuffer)
                {
                    this.ResponseBuffer = serverResponseBuffer;
                }

                public byte[] ResponseBuffer
                {
                    get;
                    set;
                }
            }

            #endregion INamedPipeClient Members
        }
    }
}
