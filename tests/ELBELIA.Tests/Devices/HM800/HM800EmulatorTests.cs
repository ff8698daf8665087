/*
 * Tests run a CanCommunication on its emulator, loaded from the Emulator.xml found by walking up
 * from this source file to the directory holding ELBELIA.sln, and check the replies, errors,
 * timeouts and module command results that come back. xUnit builds a new instance for each test,
 * so every test gets its own CAN layer: the constructor enables it with three module addresses and
 * routes the reply and error events into blocking queues, Send issues one command to the analog
 * address and takes the next queued reply, and Dispose disables the layer. Many tests skip the
 * emulator and feed replies or errors straight into a module's executor through Parse or
 * HandleError, after opening a pending command with ExecuteCommand whose delegate only returns
 * Success. Three private classes support them: an actuator module that exposes SetMode, a
 * dependent reply handler that records watchdog timeouts, and a device change notifier that drops
 * subscriptions.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using ELBELIA.Devices;
using ELBELIA.Devices.HM800;
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.HM800.CAN.IO;
using ELBELIA.Devices.HM800.CAN.IO.Emulator.ISO11783Legacy;
using ELBELIA.Devices.HM800.Commands;
using ELBELIA.Devices.HM800.Commands.Executors;
using ELBELIA.Devices.HM800.Commands.Handlers;
using ELBELIA.Devices.HM800.Commands.CAN;
using ELBELIA.Devices.HM800.Modules;
using ELBELIA.Devices.HM800.Modules.Actuators;
using ELBELIA.Tests.Plugins;
using Xunit;

namespace ELBELIA.Tests.Devices.HM800
{
    /// <summary>
    /// Runs part 020's CAN layer on its legacy emulator, loaded from the Emulator.xml the HM800
    /// plugin ships (010_ELBELIADevicesHM800/Settings), as a Single HiCap.
    /// </summary>
    public class HM800EmulatorTests : IDisposable
    {
        /// <summary>
        /// Address that Send targets and that reply addresses are checked against.
        /// </summary>
        private const byte Analog = HM800ModuleAddresses.Analog;
        private readonly CanCommunication _can;
        /// <summary>
        /// The reply event may be raised on another thread, so replies go into a blocking queue;
        /// tests take from it with a timeout so a missing reply fails the test instead of hanging
        /// it.
        /// </summary>
        private readonly BlockingCollection<HM800CommandReplyEventArgs> _replies = new BlockingCollection<HM800CommandReplyEventArgs>();
        /// <summary>
        /// Command errors are queued the same way and read by the timeout test.
        /// </summary>
        private readonly BlockingCollection<HM800CommandErrorEventArgs> _errors = new BlockingCollection<HM800CommandErrorEventArgs>();

        public HM800EmulatorTests()
        {
            // The emulator settings are set in the initializer, before Enable; EmulatorDirectory
            // receives the full path of the Emulator.xml file.
            _can = new CanCommunication(new NoDeviceChanges(), new CanCommunication.DefaultCanPortProvider(), new TraceDeviceLogger("HM800"))
            {
                EnableEmulator = true,
                EmulatorDirectory = EmulatorFile(),
            };
            // Both handlers are attached before Enable, so any reply or error raised while
            // enabling is queued too; this reply handler also comes first in the event's
            // invocation list, ahead of any listener a test adds later.
            _can.CommandReplyReceived += (s, e) => _replies.Add(e);
            _can.CommandErrorReceived += (s, e) => _errors.Add(e);
            // Only three addresses are passed here, yet the test below expects six connected
            // modules, so ConnectedModules is filled by the enabled layer and not copied from this
            // argument.
            _can.Enable(new byte[] { 0x20, Analog, 0x40 });
        }

        /// <summary>
        /// Disabling after each test closes the emulated port before the next instance opens one.
        /// </summary>
        public void Dispose() => _can.Disable();

        /// <summary>
        /// CallerFilePath makes the compiler supply this source file's path, so the search starts
        /// in the source tree and not in the build output directory.
        /// </summary>
        private static string EmulatorFile([CallerFilePath] string sourceFile = "")
        {
            var dir = new DirectoryInfo(Path.GetDirectoryName(sourceFile));
            // Walks up one parent at a time until a directory holds ELBELIA.sln; if the filesystem
            // root is passed first, dir becomes null and the assert below fails the test.
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "ELBELIA.sln")))
                dir = dir.Parent;
            Assert.NotNull(dir);
            return Path.Combine(dir.FullName, "010_ELBELIADevicesHM800", "Settings", "Emulator.xml");
        }

        /// <summary>
        /// SendCommand must return CommandAccepted within its 1000 ms argument; the reply then
        /// comes back through the event, so Send waits up to 2000 ms for the next queued reply.
        /// That is whichever reply arrives first, not one matched by command id, so each test sends
        /// one command at a time.
        /// </summary>
        private HM800CommandReplyEventArgs Send(byte commandId, params byte[] data)
        {
            Assert.Equal((int)HM800CommandCode.CommandAccepted, _can.SendCommand(Analog, commandId, data, 1000));
            Assert.True(_replies.TryTake(out var reply, 2000), $"no reply to command {commandId:X2}");
            return reply;
        }

        [Fact]
        public void EnableOpensTheEmulatorWithTheGaugesModules()
        {
            Assert.True(_can.IsEnabled);
            // Order matters in this comparison: the six addresses must come back in this sequence.
            Assert.Equal(new byte[] { 0x20, 0x30, 0x31, 0x40, 0x50, 0x51 }, _can.ConnectedModules.ToArray());
        }

        [Fact]
        public void AnEmulatorDirectoryHoldsNoEmulatorSoThePortDoesNotOpen()
        {
            // A port pointed at the temp directory has no emulator definition to load, so Open
            // must throw DeviceEnableException and leave IsOpen false.
            var port = new ELBELIA.Devices.HM800.CAN.IO.Emulator.EmulatedCanPort(new TraceDeviceLogger("HM800")) { EmulatorDirectory = Path.GetTempPath() };

            Assert.Throws<DeviceEnableException>(port.Open);
            Assert.False(port.IsOpen);
        }

        [Fact]
        public void BuildInfoReplyCarriesAVersionThatMeetsTheFirmwareRequirement()
        {
            var reply = Send(CanKernelCommandIds.GetFirmwareBuildNumber);
            var data = reply.GetData();

            Assert.Equal(CanKernelCommandIds.GetFirmwareBuildNumber, reply.CommandId);
            Assert.Equal(Analog, reply.Address);
            Assert.Equal(6, data.Length);
            // Bytes 1 and 2 are taken as major and minor. Version compares component by component,
            // so 5.0 or 4.80 passes and 4.75 fails.
            Assert.True(new Version(data[1], data[2]) >= new Version(4, 76));
        }

        [Fact]
        public void WeightAndMoistureRepliesDecodeToTheEmulatedReadings()
        {
            // The weight request carries two data bytes. The first four bytes of its reply are
            // read as a little-endian float, and the moisture reply as a little-endian Int16 at
            // offset 12.
            var weight = Send(AnalogCommandIds.GetWeightData, 0x03, 0xE8).GetData();
            var moisture = Send(AnalogCommandIds.GetMoistureData).GetData();

            Assert.Equal(5.5f, EndianAwareBitConverter.ToSingle(weight, 0, Endianness.Little));
            Assert.Equal(1550, EndianAwareBitConverter.ToInt16(moisture, 12, Endianness.Little));
        }

        [Fact]
        public void MoistureCurvePartIsChosenByTheRequestedPart()
        {
            // The requested part travels as the only data byte; the reply echoes it in byte 0 and
            // carries a little-endian Int16 in bytes 1 and 2.
            var part2 = Send(AnalogCommandIds.RetrieveMoistureCurve, 2).GetData();

            Assert.Equal(2, part2[0]);
            Assert.Equal(1000, EndianAwareBitConverter.ToInt16(part2, 1, Endianness.Little));
        }

        [Fact]
        public void CommandTheEmulatorDoesNotAnswerFailsWithATimeout()
        {
            // SendCommand still reports CommandAccepted for a command the emulator never answers.
            // The failure arrives later as an error event carrying AcknowledgeTimedOut, and the
            // 3000 ms wait leaves room above the 200 ms timeout.
            Assert.Equal((int)HM800CommandCode.CommandAccepted, _can.SendCommand(Analog, AnalogCommandIds.SetLevelThreshold, new byte[6], 200));

            Assert.True(_errors.TryTake(out var error, 3000));
            Assert.Equal(AnalogCommandIds.SetLevelThreshold, error.CommandId);
            Assert.Equal((int)HM800CommandCode.AcknowledgeTimedOut, error.HMErrorCode);
        }

        [Fact]
        public void DspM2FirmwareReadCompletesWithTheVersionTheSensorInfoReplyCarries()
        {
            // The DSP module of an H2, as CanH2ModuleBuilder builds it.
            var dsp = (DspModule)new CanH2ModuleBuilder(_can, new TraceDeviceLogger("HM800")).BuildAnalogModule();

            var read = dsp.RetrieveM2FirmwareVersion();

            // The wait handle is signalled when the command completes; the exception's message, if
            // any, becomes the assert message.
            Assert.True(read.CommandWaitHandle.WaitOne(5000));
            Assert.True(read.CompletedSuccessfully, read.Exception?.Message);
            Assert.Equal(new Version(2, 3, 1), dsp.M2FirmwareVersion);
        }

        [Fact]
        public void AReplyOfTheWrongLengthFailsItsCommandNamingTheMethodAndBothLengths()
        {
            var dsp = (DspModule)new CanH2ModuleBuilder(_can, new TraceDeviceLogger("HM800")).BuildAnalogModule();
            var executor = (ModuleCommandExecutor)((ICanModule)dsp).CommandExecutor;
            // The delegate sends nothing and only reports Success, so the request stays open under
            // AnalogRawDataRequest until the Parse call below completes it.
            var request = executor.ExecuteCommand(CommandKeys.AnalogRawDataRequest, null, () => CommandExecutionState.Success);

            // The raw readings reply is 26 bytes; this one carries 5.
            executor.Parse(AnalogCommandIds.GetAnalogReading, false, new byte[5]);

            // The short reply must complete the pending request with an InvalidPacketException and
            // not leave it waiting.
            Assert.True(request.CommandWaitHandle.WaitOne(2000));
            var error = Assert.IsType<InvalidPacketException>(request.Exception);
            Assert.Contains(nameof(AnalogReadingsCommandHandler), error.Message);
            Assert.Contains("expected 25 bytes but received 5 bytes", error.Message);
        }

        [Fact]
        public void EveryStringTheResourceClassAsksForIsInItsResx()
        {
            // GetValue(null) reads each static string property through the resource manager; a
            // property whose name has no entry returns null and is listed here by name.
            var missing = typeof(ELBELIA.Devices.HM800.Properties.Resources).GetProperties()
                .Where(property => property.PropertyType == typeof(string) && property.GetValue(null) == null)
                .Select(property => property.Name);

            Assert.Empty(missing);
        }

        [Fact]
        public void DspFirmwareVersionAndTestWeightReadsCompleteWithTheEmulatedValues()
        {
            var dsp = (DspModule)new CanH2ModuleBuilder(_can, new TraceDeviceLogger("HM800")).BuildAnalogModule();

            // The two reads run in turn, each awaited before the next starts, so neither has to
            // wait for the other's command to finish.
            var version = dsp.RetrieveDspFirmwareVersion();
            Assert.True(version.CommandWaitHandle.WaitOne(5000));
            var testWeight = dsp.RetrieveTestWeightData();
            Assert.True(testWeight.CommandWaitHandle.WaitOne(5000));

            Assert.True(version.CompletedSuccessfully, version.Exception?.Message);
            Assert.Equal(new Version(1, 2, 0), dsp.DspFirmwareVersion);
            Assert.True(testWeight.CompletedSuccessfully, testWeight.Exception?.Message);
            // Exact equality on a double: the decoded value must be exactly 0.75.
            Assert.Equal(0.75, dsp.TestWeightWeight);
        }

        [Fact]
        public void TheRightGaugeOfADoubleH2ReadsTheAlignmentOfItsOwnDspModule()
        {
            // The right gauge of a Double H2, as its builder builds it: its DSP module answers at 31.
            var right = (H2LegacyDevice)new SingleH2RightBuilder().Build(new TraceDeviceLogger("HM800"), _can);
            // SetupH2Device runs before DspTiltSettingsModule is read, so the alignment read goes
            // to the module the setup prepared.
            right.SetupH2Device();

            var alignment = right.DspTiltSettingsModule.RetrieveModuleCalibration();

            Assert.True(alignment.CommandWaitHandle.WaitOne(5000));
            Assert.True(alignment.CompletedSuccessfully, alignment.Exception?.Message);
        }

        [Fact]
        public void ASettingsReplyWithAnErrorStatusFailsTheReadAndLeavesTheSettings()
        {
            var analog = new CanModuleBuilder(_can, new TraceDeviceLogger("HM800")).BuildAnalogModule();
            var executor = (ModuleCommandExecutor)((ICanModule)analog).CommandExecutor;
            // The load cell count is read before the request so the assert can show the failed
            // reply left it as it was.
            var loadCells = analog.LoadCellCount;
            // The pending settings request stays open until Parse delivers the reply built below.
            var request = executor.ExecuteCommand(Command.AnalogRetrieveSettings, null, () => CommandExecutionState.Success);

            // Status 3 (invalid control code); the rest of the reply is not settings.
            var reply = new byte[43];
            reply[0] = 0x03;
            reply[2] = 4;
            executor.Parse(AnalogCommandIds.RetrieveSettings, false, reply);

            Assert.True(request.CommandWaitHandle.WaitOne(2000));
            Assert.False(request.CompletedSuccessfully);
            // Compared with the count taken before the request, not with a fixed number.
            Assert.Equal(loadCells, analog.LoadCellCount);
        }

        [Fact]
        public void AnActuatorModeChangeThatTimesOutFailsItsCommand()
        {
            var actuators = new CanModuleBuilder(_can, new TraceDeviceLogger("HM800")).BuildActuatorModule(1);
            var executor = (ModuleCommandExecutor)((ICanModule)actuators).CommandExecutor;
            var setMode = executor.ExecuteCommand(Diagnostic.SetMode, null, () => CommandExecutionState.Success);

            // The timeout is reported under the control command id, not under SetMode; the pending
            // SetMode still has to fail, so the executor routes the control id's error to it.
            executor.HandleError(ActuatorCommandIds.ControlCmdId, new DeviceCommandTimedOutException("no reply"));

            Assert.True(setMode.CommandWaitHandle.WaitOne(2000));
            Assert.False(setMode.CompletedSuccessfully);
        }

        [Fact]
        public void AModeChangeThatFailsAsItIsSentCallsItsCallbackWithTheFailedResult()
        {
            var logger = new TraceDeviceLogger("HM800");
            // Fake<T>.Create takes a function from the called method and its arguments to a return
            // value: SetMode gets a state carrying an exception, and every other member gets null
            // from the lambda.
            var commands = Fake<IActuatorCommands>.Create((method, _) => method.Name == nameof(IActuatorCommands.SetMode) ? new CommandExecutionState(new DeviceCommandException("not sent")) : null);
            var actuators = new ModeChangingActuatorModule(new ActuatorModuleCommandExecutor(commands, Fake<IKernelCommands>.Create(), 0x40, "Actuator 1", logger), logger);
            IDeviceCommandResult called = null;

            // ChangeMode calls the protected SetMode; the callback must receive the very object
            // that is returned, even when sending fails at once.
            var result = actuators.ChangeMode(r => called = r);

            Assert.NotNull(result);
            Assert.Same(result, called);
            Assert.False(result.CompletedSuccessfully);
        }

        [Fact]
        public void AModeChangeTheModuleConfirmsCompletesAndCallsItsCallback()
        {
            var logger = new TraceDeviceLogger("HM800");
            var executor = new ActuatorModuleCommandExecutor(Fake<IActuatorCommands>.Create(), Fake<IKernelCommands>.Create(), 0x40, "Actuator 1", logger);
            var actuators = new ModeChangingActuatorModule(executor, logger);
            IDeviceCommandResult called = null;

            var result = actuators.ChangeMode(r => called = r);
            // Parse feeds the executor a control command reply as if the module had sent it, which
            // completes the pending mode change.
            executor.Parse(ActuatorCommandIds.ControlCmdId, false, new byte[] { 7, 0 });

            Assert.True(result.CommandWaitHandle.WaitOne(2000));
            Assert.True(result.CompletedSuccessfully);
            Assert.Same(result, called);
        }

        [Fact]
        public void AWatchdogCommandThatWaitedForItsKeyAndGetsNoReplyTimesOut()
        {
            var logger = new TraceDeviceLogger("HM800");
            var executor = new ActuatorModuleCommandExecutor(Fake<IActuatorCommands>.Create(), Fake<IKernelCommands>.Create(), 0x40, "Actuator 1", logger);
            // The first SetMode takes the key and keeps it, because nothing answers it.
            executor.ExecuteCommand(Diagnostic.SetMode, null, () => CommandExecutionState.Success);
            // This second SetMode waits for the same key. Its 200 ms watchdog has to apply after
            // it gets the key, so it must still time out once the key is released.
            var watched = executor.ExecuteCommandWithWatchdog(Diagnostic.SetMode, null, () => CommandExecutionState.Success, 200);

            // Finalize releases the key the first command holds, which lets the watched command
            // proceed; no reply follows, so its watchdog fails it within the 3000 ms wait.
            executor.Finalize(Diagnostic.SetMode);

            Assert.True(watched.CommandWaitHandle.WaitOne(3000));
            Assert.False(watched.CompletedSuccessfully);
        }

        [Fact]
        public void ACurveTheDeviceFailsToLoadIsNotTakenAsActivated()
        {
            var provider = Fake<IMoistureCurveProvider>.Create((method, _) => method.Name == nameof(IMoistureCurveProvider.LoadMoistureCurve) ? DeviceCommandResult.Failed(new DeviceCommandException("not stored")) : null);
            // Property getters are reached through their compiled get_ method name, so the device
            // hands out the failing provider only for MoistureCurveProvider.
            var device = Fake<IHM800Device>.Create((method, _) => method.Name == "get_" + nameof(IHM800Device.MoistureCurveProvider) ? provider : null);
            using var configurable = new HM800MoistureCurveConfigurable(device, Path.GetTempPath());

            // The provider's failed load result must surface as a thrown DeviceCommandException
            // and not as a curve taken to be active.
            Assert.Throws<DeviceCommandException>(() => configurable.ActivateCurve(new MoistureCurve { Name = "Corn" }));
        }

        [Fact]
        public void AnEmulatorHandlerWhoseConditionsAreJoinedByOrMatchesWhenOneOfThemHolds()
        {
            // Builds a condition comparing the byte selected by ByteIndex "2" with the given
            // number, joined to earlier conditions by the given logic.
            EmulatorCondition FirstDataByteIs(string value, ConditionLogic logic) => new EmulatorCondition
            {
                Logic = logic,
                LeftParameter = new EmulatorParameter { Type = ParameterType.ByteIndex, ValueType = ParameterValueType.Byte, Value = "2" },
                Operator = ConditionOperator.Equals,
                RightParameter = new EmulatorParameter { Type = ParameterType.Number, ValueType = ParameterValueType.Byte, Value = value },
            };
            // The first condition compares with 1 and the second, joined by Or, with 2. The
            // request below carries 2, so only the second holds and the handler must still match.
            var handler = new EmulatorCommandHandler { CommandId = "76", Conditions = new List<EmulatorCondition> { FirstDataByteIs("1", ConditionLogic.None), FirstDataByteIs("2", ConditionLogic.Or) } };

            Assert.True(handler.ProcessRequest(new CanData(0x76, Analog, new byte[] { 2 }), null));
        }

        [Fact]
        public void AReplyListenerThatFailsLeavesLaterRepliesDelivered()
        {
            var failOnce = 1;
            _can.CommandReplyReceived += (s, e) =>
            {
                // Interlocked.Exchange returns the old value: the first reply swaps 1 for 0 and
                // throws, later replies see 0 and pass.
                if (Interlocked.Exchange(ref failOnce, 0) == 1)
                    throw new InvalidOperationException("listener failed");
            };

            // The constructor's queueing handler runs before this listener, so the first reply is
            // queued even though this listener throws on it.
            Send(CanKernelCommandIds.GetFirmwareBuildNumber);
            // The second reply checks that delivery still works after a listener threw.
            var reply = Send(CanKernelCommandIds.GetFirmwareBuildNumber);

            Assert.Equal(CanKernelCommandIds.GetFirmwareBuildNumber, reply.CommandId);
        }

        [Fact]
        public void AStoreOfPart3TheModuleRefusesFailsAndKeepsTheModulesCurve()
        {
            var dsp = (DspModule)new CanH2ModuleBuilder(_can, new TraceDeviceLogger("HM800")).BuildAnalogModule();
            var retrieve = dsp.RetrieveMoistureCurve();
            Assert.True(retrieve.CommandWaitHandle.WaitOne(5000));
            // The emulator's curve is read first so there is a known name to compare against after
            // the refused store.
            Assert.Equal("Corn", dsp.MoistureCurve?.Name);
            var executor = (ModuleCommandExecutor)((ICanModule)dsp).CommandExecutor;
            // The store request for part 3 stays pending until the Parse below answers it.
            var store = executor.ExecuteCommand((int)DeviceCommands.STORE_CURVE_PART3, null, () => CommandExecutionState.Success);

            // Status 2 (error) for part 3.
            executor.Parse(AnalogCommandIds.StoreMoistureCurve, false, new byte[] { 2, 3 });

            Assert.True(store.CommandWaitHandle.WaitOne(2000));
            Assert.False(store.CompletedSuccessfully);
            // The refused store must leave the curve that was read before it.
            Assert.Equal("Corn", dsp.MoistureCurve?.Name);
        }

        [Fact]
        public void ALimitSwitchReplySetsGates1And2OfADspWithTwoGates()
        {
            // Built with AdditionalDspActuators false, so this DSP has two gates.
            var dsp = (DspModule)new CanH2ModuleBuilder(_can, new TraceDeviceLogger("HM800")) { AdditionalDspActuators = false }.BuildAnalogModule();
            var executor = (ModuleCommandExecutor)((ICanModule)dsp).CommandExecutor;

            // 0x06: gate 1 closed switch, gate 2 open switch.
            executor.Parse(DspCommands.LimitSwitch, true, new byte[] { 0x06 });

            Assert.True(dsp.DspActuator1.CloseLimitSwitchActive);
            Assert.True(dsp.DspActuator2.OpenLimitSwitchActive);
        }

        [Fact]
        public void AGroupStillIncompleteWhenTheNextGroupBeginsTimesOutWithTheNextGroupsSyncValue()
        {
            var analog = new CanModuleBuilder(_can, new TraceDeviceLogger("HM800")).BuildAnalogModule();
            // The fake dependency never supplies the other reply of a group, so only the watchdog
            // can end a group.
            var handler = new PairedReplyHandler(analog, Fake<ISynchronizableHandler>.Create());

            handler.Receive(1);
            // The second reply arrives while the first group is still incomplete; the test expects
            // the timeout reported with 2, the next group's sync value.
            handler.Receive(2);

            // Waits up to 3000 ms, well above the 200 ms watchdog set in the handler.
            Assert.True(handler.TimedOut.TryTake(out var syncValue, 3000));
            Assert.Equal(2, syncValue);
        }

        [Fact]
        public void TheSettingsOfADspWithoutActuators3And4KeepItsActuator5()
        {
            var dsp = (DspModule)new CanH2ModuleBuilder(_can, new TraceDeviceLogger("HM800")) { AdditionalDspActuators = false }.BuildAnalogModule();
            // Actuator 5 is given a known open time before the settings are taken from the module.
            dsp.DspActuator5.OpenStateTime = 1500;

            Assert.Equal(1500, DspSettings.GetSettingsFromModule(dsp).Actuator5OpenStateTime);
        }

        /// <summary>
        /// Exposes the protected SetMode so tests can call it directly; the gate actuator builder
        /// uses the same executor as the module.
        /// </summary>
        private sealed class ModeChangingActuatorModule : ActuatorModule
        {
            public ModeChangingActuatorModule(ActuatorModuleCommandExecutor executor, IDeviceLogger logger)
                : base(executor, new GateActuatorBuilder(executor, logger), logger)
            {
            }

            public IDeviceCommandResult ChangeMode(DeviceCommandCallback callback) => SetMode(callback);
        }

        /// <summary>A reply whose first byte is its sync value, waiting on one other reply.</summary>
        private sealed class PairedReplyHandler : DependentCommandReplyHandler<AnalogModule>
        {
            public PairedReplyHandler(AnalogModule module, ISynchronizableHandler dependency)
                : base(1000, AnalogCommandIds.GetWeightData, module, dependency)
            {
                // Set after the base constructor, so timeouts fire after 200 ms.
                WatchdogTimeout = 200;
            }

            /// <summary>
            /// Sync values passed to OnWatchdogTimeout, taken by the test with a timeout.
            /// </summary>
            public BlockingCollection<int> TimedOut { get; } = new BlockingCollection<int>();

            /// <summary>
            /// Sends a one-byte reply through the base ParseCanData path as a solicited reply with
            /// no finalizer.
            /// </summary>
            public void Receive(byte syncValue) => ParseCanData(false, new CanData(AnalogCommandIds.GetWeightData, Analog, new[] { syncValue }), null);

            protected override bool Parse(bool unsolicited, CanData data, IModuleCommandFinalizer commandFinalizer, out ISynchronizationHandlerData parsedData)
            {
                // Byte 0 of the reply becomes the sync value that groups replies.
                parsedData = new SyncData(data.Data[0]);
                return true;
            }

            protected override bool OnWatchdogTimeout(int syncValue, IModuleCommandFinalizer commandFinalizer, List<SynchronizableHandlerEventArgs> partialData)
            {
                // Only records the sync value; the test reads it from TimedOut.
                TimedOut.Add(syncValue);
                return true;
            }

            /// <summary>
            /// Left empty: the test checks only the timeout path, never completed groups.
            /// </summary>
            protected override void FinalizeParse(List<SynchronizableHandlerEventArgs> existingData)
            {
            }

            /// <summary>
            /// The positional property SynchronizationValue implements the interface member.
            /// </summary>
            private sealed record SyncData(int SynchronizationValue) : ISynchronizationHandlerData;
        }

        private sealed class NoDeviceChanges : IDeviceChangeNotifier
        {
            /// <summary>
            /// Empty accessors drop every subscription, so no device change can reach the CAN
            /// layer.
            /// </summary>
            public event EventHandler<DeviceChangedEventArgs> DeviceChanged { add { } remove { } }
        }
    }
}
