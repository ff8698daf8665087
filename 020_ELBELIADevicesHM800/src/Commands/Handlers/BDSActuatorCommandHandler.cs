using System;
using ELBELIA.Devices.HM800.Modules;
using ELBELIA.Devices.HM800.Modules.Actuators;
using ELBELIA.Devices.Actuators;

namespace ELBELIA.Devices.HM800.Commands.Handlers
{
    /// <summary>
    /// Represents a command handler for a given BDS actuator
    /// </summary>
    public class BDSActuatorCommandHandler : ModuleCommandReplyHandler<BDSModule>
    {
        private readonly ActuationType _actuationType;
        private readonly Actuator _actuator;

        /// <summary>
        /// Initializes a new instance of the <see cref="BDSActuatorCommandHandler"/> class.
        /// </summary>
        /// <param name="actuator">
        /// BDS Actuator to initialize the command handler for
        /// </param>
        /// <param name="actuationType">
        /// Type of the actuation
        /// </param>
        /// <param name="module">
        /// The actuator module associated with the actuator.
        /// </param>
        public BDSActuatorCommandHandler(Actuator actuator, ActuationType actuationType,
            BDSModule module)
            : base(module)
        {
            // The actuation type fixed at construction is reported for every reply this handler
            // parses.
            _actuationType = actuationType;
            _actuator = actuator;
        }

        /// <summary>
        /// This reply handler handles the gate actuation command occurring error
        /// </summary>
        /// <param name="error">
        /// The exception thrown by the command
        /// </param>
        /// <param name="commandFinalizer">The command finalizer associated with the actuator.</param>
        /// <returns>
        ///	<c>true</c> if the error was handled; otherwise <c>false</c>.
        /// </returns>
        public override bool HandleError(Exception error, IModuleCommandFinalizer commandFinalizer)
        {
            // The error goes to the actuator's own executor, not to commandFinalizer.
            var result = _actuator.HandleCommandError(error);
            _actuator.CommandExecutor.Finalize(result);
            return true;
        }

        /// <summary>
        /// Parses the parameters
        /// </summary>
        /// <param name="unsolicited">
        /// A value indicating whether this is reply data from an unsolicited command.
        /// </param>
        /// <param name="data">
        /// The data that needs to be parsed. The first byte of <paramref name="data"/> will contain
        /// the command status byte.
        /// </param>
        /// <param name="commandFinalizer">
        /// The command finalizer associated with the actuator repsonding
        /// </param>
        /// <returns>
        /// Returns <c>true</c> if parsed correctly, otherwise <c>false</c>
        /// </returns>
        public override bool Parse(bool unsolicited, byte[] data, IModuleCommandFinalizer commandFinalizer)
        {
            // specific actuators can ignore the data they get back from the actuator
            // or can evaluate it for success
            var result = _actuator.SetLastActuationResult(ActuationResult.Success, _actuationType, null);
            // The reply bytes are never inspected. Every reply counts as a success with no
            // duration.
            _actuator.CommandExecutor.Finalize(result);
            return true;
        }
    }
}
