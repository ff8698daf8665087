/*
 * Exposes named actuator slots on top of the actuator command host. Each slot returns the first
 * actuator in the inherited command list whose role matches, or null when none does.
 */
using System.Collections.Generic;
using System.Linq;

namespace ELBELIA.Devices.VCG.Commands
{
    public class H2ActuatorCommandHost : ActuatorCommandHost
    {
        public H2ActuatorCommandHost(H2VCGCommands registry, byte gatewayNodeId,
            IEnumerable<ActuatorCommands> actuatorCommands = null) : base(registry, gatewayNodeId, actuatorCommands)
        {
        }

        public IVCGActuator TopGate => _commands.FirstOrDefault(a => a.Role == ActuatorRole.TopGate);

        public IVCGActuator BottomGate => _commands.FirstOrDefault(a => a.Role == ActuatorRole.BottomGate);

        public IVCGActuator Separator => _commands.FirstOrDefault(a => a.Role == ActuatorRole.Separator);

        public IVCGActuator Evacuation => _commands.FirstOrDefault(a => a.Role == ActuatorRole.Evacuation);

        public IVCGActuator Isolation => _commands.FirstOrDefault(a => a.Role == ActuatorRole.Isolation);

        /// <summary>
        /// Falls back to the RightHopper1 role when no actuator has the RightHopper role.
        /// </summary>
        public IVCGActuator RightHopper => _commands.FirstOrDefault(a => a.Role == ActuatorRole.RightHopper) ??
                                           _commands.FirstOrDefault(a => a.Role == ActuatorRole.RightHopper1);

        public IVCGActuator LeftHopper => _commands.FirstOrDefault(a => a.Role == ActuatorRole.LeftHopper);

        public IVCGActuator Right2Hopper => _commands.FirstOrDefault(a => a.Role == ActuatorRole.Right2Hopper);

        public IVCGActuator Diverter => _commands.FirstOrDefault(a => a.Role == ActuatorRole.Diverter);

    }
}
