namespace ELBELIA.Devices.HM800.Commands.Handlers
{
    using System;

    using ELBELIA.Devices.HM800.Modules;

    /// <summary>
    ///     Handler for writing Actuator Settings.
    /// </summary>
    public class ActuatorStoreSettingsCommandHandler : ModuleCommandReplyHandler<ActuatorModule>
    {
        #region Constructor

        public ActuatorStoreSettingsCommandHandler(ActuatorModule module)
            : base(module)
        {
        }

        #endregion

        #region Overrides of ModuleCommandReplyHandler<ActuatorModule>

        /// <summary>
        ///     On error, finalize the command as if it were successful.
        /// </summary>
        public override bool HandleError(
            Exception error,
            IModuleCommandFinalizer commandFinalizer)
        {
            commandFinalizer.Finalize(ModuleCommands.Actuator_StoreSettings);
            return false;
        }

        /// <summary>
        /// Parses the reply confirming that the actuator settings were stored.
        /// </summary>
        /// <param name="unsolicited">settings update sent by the module on its own</param>
        public override bool Parse(
            bool unsolicited,
            byte[] data,
            IModuleCommandFinalizer commandFinalizer)
        {
            // Only a reply with setting id 0 confirms the store. Anything else, including empty
            // data, is left unhandled.
            if (data == null || data.Length < 1)
            {
                return false;
            }
            var actuatorSettingId = data[0];
            if (actuatorSettingId == 0)
            {
                // RESPONSE
                commandFinalizer.Finalize(ModuleCommands.Actuator_StoreSettings);
                return true;
            }

            return false;
        }

        #endregion
    }
}
