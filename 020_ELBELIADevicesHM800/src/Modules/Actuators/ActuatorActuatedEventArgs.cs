using System;

namespace ELBELIA.Devices.HM800.Modules.Actuators
{
    /// <summary>Raised when an actuator module reports that one of its actuators moved.</summary>
    public class ActuatorActuatedEventArgs : EventArgs
    {
        public ActuatorActuatedEventArgs(Actuator actuator, int duration)
        {
            Actuator = actuator;
            Duration = duration;
        }

        public Actuator Actuator { get; }

        /// <summary>How long the move took, in milliseconds.</summary>
        public int Duration { get; }
    }
}
