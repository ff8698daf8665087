/*
 * Builds the command set for an H2 grain gage. The protected constructor passes the gage and 0x30
 * to the base, and CreateInstance runs Initialize only after construction, so the extra command
 * groups are registered on a complete object. Initialize adds the moisture curve, moisture sensor,
 * level sensor, version, system info and SCiO groups, all bound to the same device. The overrides
 * supply H2-specific actuator, RPDO1, TPDO2 and TPDO4 commands, and Dispose disposes every
 * enumerated command that implements IDisposable.
 */
using System;
using System.Collections.Generic;

namespace ELBELIA.Devices.VCG.Commands
{
    public class H2VCGCommands : VcgDeviceCommands, IH2VCGCommands
    {
        private readonly H2GrainGage _h2GrainGage;
        protected H2VCGCommands(H2GrainGage h2) : base(h2, 0x30)
        {
            // H2Device keeps the interface view, while _h2GrainGage keeps the concrete type that
            // the PDO command constructors below require.
            H2Device = _h2GrainGage = h2;
        }

        /// <summary>
        /// Call this instead of the constructor, because Initialize is virtual and must run after
        /// the base and this constructor have finished.
        /// </summary>
        public static H2VCGCommands CreateInstance(H2GrainGage h2)
        {
            var command = new H2VCGCommands(h2);
            command.Initialize();
            return command;
        }

        protected override void Initialize()
        {
            // The base groups are registered first, then the H2 groups are added after them.
            base.Initialize();


            MoistureCurve = RegisterCommand(new MoistureCurveCommands(H2Device));
            MoistureSensor = RegisterCommand(new MoistureSensorSdoCommands(H2Device));
            LevelSensor = RegisterCommand(new LevelSensorSdoCommands(H2Device));
            EM2Version = RegisterCommand(new EM2VersionCommands(H2Device));
            SystemInfo = RegisterCommand(new SystemInfoSdoCommands(H2Device));
            Scio = RegisterCommand(new ScioSdoCommands(H2Device));
        }

        
        protected override ActuatorCommandHost GetActuatorCommandHost()
        {
            var actuatorCommands = new List<ActuatorCommands>();
            // Builds one actuator command per key from 20752 to 20773 inclusive, which is 22
            // commands, each registered before the host is given the list.
            for (short i = 20752; i <= 20773; i++)
            {   
                var command = new H2ActuatorCommands(i, H2Device, 0x32);
                actuatorCommands.Add(RegisterCommand(command));
            }

            return new H2ActuatorCommandHost(this, 0x32, actuatorCommands);
        }

        protected override Rpdo1Command GetRpdo1Command()
        {
            return new H2Rpdo1Command(_h2GrainGage);
        }

        protected override Tpdo2Command GetTpdo2Command()
        {
            return new H2Tpdo2Command(_h2GrainGage);
        }

        protected override Tpdo4Command GetTpdo4Command()
        {
            return new H2Tpdo4Command(_h2GrainGage);
        }

        public IH2GrainGage H2Device { get; }

        public MoistureSensorSdoCommands MoistureSensor { get; protected set; }
        public MoistureCurveCommands MoistureCurve { get; protected set; }
        public LevelSensorSdoCommands LevelSensor { get; protected set; }
        public EM2VersionCommands EM2Version { get; set; }
        public SystemInfoSdoCommands SystemInfo { get; protected set; }
        /// <summary>The SCiO an H3 has behind its gateway.</summary>
        public ScioSdoCommands Scio { get; protected set; }

        public void Dispose()
        {
            // Only commands that implement IDisposable are disposed; all others are skipped.
            foreach (var command in this)
            {
                (command as IDisposable)?.Dispose();
            }
        }
    }

}
