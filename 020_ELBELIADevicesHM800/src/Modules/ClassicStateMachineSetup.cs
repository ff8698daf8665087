
/*
 * Gathers the timing and level-detect settings of an HM800Device into one flat object.
 * GetSetupForDevice copies the values from the device's first actuator module and its analog
 * module at call time, so later changes on the device are not reflected in an existing setup.
 */
namespace ELBELIA.Devices.HM800.Modules
{
    public class ClassicStateMachineSetup
    {
        #region Public Properties
        
        public int BottomActuatorOpenStateTime { get; set; }

        public int ClearDelay { get; set; }

        public int LevelDetectCloseThreshold { get; set; }

        public int LevelDetectDelay { get; set; }

        public int LevelDetectOpenThreshold { get; set; }

        public int MiddleActuatorOpenStateTime { get; set; }

        public int TopActuatorOpenStateTime { get; set; }

        public int WeighHoldOffTime { get; set; }

        public int WeighTime { get; set; }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Actuator3 maps to the top actuator and Actuator1 to the bottom. Both level-detect
        /// thresholds are shifted by LeftLevelTare: a LeftLevelThreshold of 100 with a tare of 20
        /// gives an open threshold of 120. A null device throws NullReferenceException.
        /// </summary>
        public static ClassicStateMachineSetup GetSetupForDevice(HM800Device device)
        {
            return new ClassicStateMachineSetup
            {
                TopActuatorOpenStateTime = device.ActuatorModule1.Actuator3.OpenStateTime,
                MiddleActuatorOpenStateTime = device.ActuatorModule1.Actuator2.OpenStateTime,
                BottomActuatorOpenStateTime = device.ActuatorModule1.Actuator1.OpenStateTime,
                ClearDelay = device.AnalogModule.LevelClearDelay,
                WeighTime = device.AnalogModule.WeighTime,
                LevelDetectOpenThreshold = device.AnalogModule.LeftLevelThreshold + device.AnalogModule.LeftLevelTare,
                LevelDetectCloseThreshold = device.AnalogModule.LevelCloseThreshold + device.AnalogModule.LeftLevelTare,
                LevelDetectDelay = device.AnalogModule.HopperDelay,
                WeighHoldOffTime = device.AnalogModule.WeightHoldOffTime,
            };
        }
                
        #endregion Public Methods
    }
}
