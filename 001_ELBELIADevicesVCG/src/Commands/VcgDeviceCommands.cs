/*
 * Builds and holds the full set of CAN commands for a VCGDevice, registering each with this
 * registry and exposing it through a typed property. Most commands are addressed to a gateway node
 * two above the DSP node id. Each command is produced by a virtual factory method, so derived
 * registries can substitute their own. Dispose walks every registered command and disposes those
 * that are IDisposable.
 */
using System;
using System.Collections.Generic;

namespace ELBELIA.Devices.VCG.Commands
{
    public class VcgDeviceCommands : VCGCommandRegistry, IVcgCommands
    {
        private readonly VCGDevice _vcgDevice;

        protected VcgDeviceCommands(VCGDevice h2, byte dspReceiverNodeId)
        {
            Parent = _vcgDevice = h2;
            // For example, DSP node 0x10 gives gateway node 0x12. The byte cast wraps, so 0xFE
            // gives 0x00.
            GatewayReceiverNodeId = (byte) (dspReceiverNodeId + 2);
            Logger = h2.LoggerProvider.GetDeviceLogger(nameof(VcgDeviceCommands));
        }

        /// <summary>
        /// Construction goes through this method so that Initialize, and the virtual factories it
        /// calls, run only after the constructor has set Parent, the gateway id and Logger.
        /// </summary>
        public static VcgDeviceCommands CreateInstance(VCGDevice h2, byte dspReceiverNodeId)
        {
            var h2Commands = new VcgDeviceCommands(h2, dspReceiverNodeId);
            h2Commands.Initialize();
            return h2Commands;
        }

        protected virtual void Initialize()
        {
            SystemSettings = RegisterCommand(new SystemSettingsCommands(Parent) { ReceiverNodeId = GatewayReceiverNodeId });
            // The actuator host's child commands are registered inside GetActuatorCommandHost
            // before the host itself is registered.
            ActuatorCommands = RegisterCommand(GetActuatorCommandHost());
            // Heartbeat and RemoteEnter are created without the gateway node id.
            Heartbeat = RegisterCommand(GetHeartBeatCommand());
            H2ControlCommands = RegisterCommand(GetRpdo1Command());
            H2StateInfo = RegisterCommand(GetTpdo1Command());
            H2PlotData = RegisterCommand(GetTpdo2Command());
            H2Diagnostics = RegisterCommand(GetTpdo4Command());
            WeightSensor = RegisterCommand(GetWeightSensorSdoCommand());
            RemoteEnter = RegisterCommand(GetRemoteEnterCommand());
            FactoryReset = RegisterCommand(GetFactoryResetCommand());
            ActuatorMapping = RegisterCommand(GetActuatorMappingCommands());
            Errors = RegisterCommand(GetErrorPdoCommand());
            Calibration = RegisterCommand(GetCalibrationCommands());
            // This line needs Calibration to be assigned first, because it registers the
            // calibration self-test as its own command and points it at the gateway.
            RegisterCommand(Calibration.SelfTest).ReceiverNodeId = GatewayReceiverNodeId;
            TestWeightSensor = RegisterCommand(GetTestWeightSensorCommands());
        }

        protected virtual TestWeightSensorCommands GetTestWeightSensorCommands()
        {
            return new TestWeightSensorCommands(_vcgDevice) { ReceiverNodeId = GatewayReceiverNodeId };
        }

        protected virtual CalibrationCommands GetCalibrationCommands()
        {
            return new CalibrationCommands(_vcgDevice) { ReceiverNodeId = GatewayReceiverNodeId };
        }

        protected virtual GatewayErrorPdoCommand GetErrorPdoCommand()
        {
            return new GatewayErrorPdoCommand(Parent, GatewayReceiverNodeId);
        }

        protected virtual ActuatorMappingCommands GetActuatorMappingCommands()
        {
            return new ActuatorMappingCommands(Parent) { ReceiverNodeId = GatewayReceiverNodeId };
        }

        protected virtual FactoryResetCommand GetFactoryResetCommand()
        {
            return new FactoryResetCommand(Parent) { ReceiverNodeId = GatewayReceiverNodeId };
        }

        protected virtual RemoteEnterCommand GetRemoteEnterCommand()
        {
            return new RemoteEnterCommand(_vcgDevice);
        }

        protected virtual WeightSensorSdoCommands GetWeightSensorSdoCommand()
        {
            return new WeightSensorSdoCommands(Parent) { ReceiverNodeId = GatewayReceiverNodeId };
        }

        protected virtual Tpdo4Command GetTpdo4Command()
        {
            return new Tpdo4Command(_vcgDevice) { ReceiverNodeId = GatewayReceiverNodeId };
        }

        protected virtual Tpdo2Command GetTpdo2Command()
        {
            return new Tpdo2Command(_vcgDevice) { ReceiverNodeId = GatewayReceiverNodeId };
        }

        protected virtual Tpdo1Command GetTpdo1Command()
        {
            return new Tpdo1Command(Parent) { ReceiverNodeId = GatewayReceiverNodeId };
        }

        protected virtual Rpdo1Command GetRpdo1Command()
        {
            return new Rpdo1Command(_vcgDevice) { ReceiverNodeId = GatewayReceiverNodeId };
        }

        protected virtual HeartbeatCommands GetHeartBeatCommand()
        {
            return new HeartbeatCommands(Parent);
        }

        protected virtual ActuatorCommandHost GetActuatorCommandHost()
        {
            List<ActuatorCommands> commands = new List<ActuatorCommands>();

            // The inclusive range 0x5110–0x5125 produces 22 actuator commands. Each gets its index
            // and the gateway node.
            for (short actuatorIndex = 0x5110; actuatorIndex <= 0x5125; actuatorIndex++)
            {
                var actuatorCommand = new ActuatorCommands(actuatorIndex, _vcgDevice, GatewayReceiverNodeId);
                commands.Add(RegisterCommand(actuatorCommand));
            }

            return new ActuatorCommandHost(this, GatewayReceiverNodeId, commands);
        }

        protected virtual RawDataCommand GetRawDataCommand()
        {
            return new RawDataCommand(_vcgDevice);
        }

        public IDeviceLogger Logger { get; }
        public IVCGDevice Parent { get; }

        public HeartbeatCommands Heartbeat { get; private set; }

        public Rpdo1Command H2ControlCommands { get; private set; }

        public Tpdo1Command H2StateInfo { get; private set; }

        public Tpdo2Command H2PlotData { get; private set; }

        public Tpdo4Command H2Diagnostics { get; private set; }

        public WeightSensorSdoCommands WeightSensor { get; private set; }

        public SystemSettingsCommands SystemSettings { get; private set; }

        public ActuatorCommandHost ActuatorCommands { get; private set; }

        public RemoteEnterCommand RemoteEnter { get; private set; }

        public FactoryResetCommand FactoryReset { get; private set; }

        public ActuatorMappingCommands ActuatorMapping { get; private set; }

        public GatewayErrorPdoCommand Errors { get; private set; }

        public CalibrationCommands Calibration { get; protected set; }

        public TestWeightSensorCommands TestWeightSensor { get; protected set; }

        protected byte GatewayReceiverNodeId { get; }

        public void Dispose()
        {
            // Enumerating the registry yields every registered command, including the individual
            // actuator commands.
            foreach (var command in this)
            {
                (command as IDisposable)?.Dispose();
            }
        }
    }
}
