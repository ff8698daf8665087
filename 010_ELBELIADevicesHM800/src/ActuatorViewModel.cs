/*
 * Wraps one actuator for binding and reads every property straight from it. While subscribed, from
 * construction until Cleanup, it announces changes to IsClosed, IsOpen and State whenever the
 * actuator reports a state change.
 */
using System;
using GalaSoft.MvvmLight;
using ELBELIA.Devices.Actuators;

namespace ELBELIA.Devices.HM800
{
    public class ActuatorViewModel : ViewModelBase
    {
        #region Fields

        private readonly IActuator _actuator;
        #endregion

        public ActuatorViewModel(IActuator actuator)
        {
            // A null actuator is rejected at once, since every property dereferences it.
            if (actuator == null) throw new ArgumentNullException("actuator");
            _actuator = actuator;
            _actuator.StateChanged += WhenActuatorStateChanges;
        }

        public override void Cleanup()
        {
            base.Cleanup();
            _actuator.StateChanged -= WhenActuatorStateChanges;
        }

        /// <summary>
        /// Name and the two verbs are not re-announced, so bindings to them keep the value they
        /// first read.
        /// </summary>
        private void WhenActuatorStateChanges(object sender, EventArgs e)
        {
            RaisePropertyChanged(() => IsClosed);
            RaisePropertyChanged(() => IsOpen);
            RaisePropertyChanged(() => State);
        }

        public string CloseVerb { get { return _actuator.CloseVerb; } }

        public bool IsClosed { get { return _actuator.IsClosed; } }

        public bool IsOpen { get { return _actuator.IsOpen; } }

        public string OpenVerb { get { return _actuator.OpenVerb; } }

        public ActuatorState State { get { return _actuator.State; } }

        public IActuator Actuator { get { return _actuator; } }

        public string Name { get { return _actuator.Name; } }
    }
}
