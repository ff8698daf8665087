/*
 * Adapts the generic Actuator to a wiper driven by a BDS command executor. Both open and
 * cycle-open extend the wiper, and both close and cycle-close retract it. The constructor adds the
 * actuator to the test weight category and relabels the open and close verbs as extend and
 * retract.
 */
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.HM800.Commands.Executors;
using ELBELIA.Devices.Properties;

namespace ELBELIA.Devices.HM800.Modules.Actuators
{
    public class BDSWiperActuator : Actuator
    {
        private readonly BDSActuatorCommandExecutor _bdsCommandExecutor;

        public BDSWiperActuator(BDSActuatorCommandExecutor bdsCommandExecutor, IDeviceLogger deviceLogger)
            : base(bdsCommandExecutor, deviceLogger)
        {
            // The base constructor has already received the executor before this check runs.
            if (bdsCommandExecutor == null)
            {
                throw new System.ArgumentNullException(nameof(bdsCommandExecutor));
            }
            _bdsCommandExecutor = bdsCommandExecutor;
            // Adds this actuator to the test weight category shown by the property groupings.
            Categories.Add(ReservedPropertyGroupings.TestWeightCategory.CategoryName);
            OpenVerb = Resource.Extend;
            CloseVerb = Resource.Retract;
        }

        public override void RefreshSettings()
        {
        }

        protected override CommandExecutionState CloseActuator()
        {
            return _bdsCommandExecutor.RetractWiper();
        }

        /// <summary>
        /// Cycle-close uses the same retract command as a plain close.
        /// </summary>
        protected override CommandExecutionState CycleCloseActuator()
        {
            return _bdsCommandExecutor.RetractWiper();
        }

        protected override CommandExecutionState CycleOpenActuator()
        {
            return _bdsCommandExecutor.ExtendWiper();
        }

        protected override CommandExecutionState OpenActuator()
        {
            return _bdsCommandExecutor.ExtendWiper();
        }
    }
}
