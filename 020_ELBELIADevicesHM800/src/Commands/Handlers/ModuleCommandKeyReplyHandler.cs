/*
 * Base class for reply handlers bound to one command key and a set of command ids that read
 * CanData instead of raw bytes. Parse(CanData) sends CANopen SDO write download-segment responses
 * to HandleWriteSuccessReply and every other packet to the subclass's ParseCanData. The byte-array
 * Parse is sealed and always throws. HandleError finalizes the command pending under the key with
 * the transformed exception and logs a warning when it did so.
 */
namespace ELBELIA.Devices.HM800.Commands.Handlers
{
    using System;
    using System.Collections.Generic;
    using ELBELIA.Devices.HM800.Properties;
    using ELBELIA.Devices.HM800.Modules;
    using JetBrains.Annotations;
    public abstract class ModuleCommandKeyReplyHandler<T> : ModuleCommandReplyHandler<T>, IModuleCommandKeyReplyHandler
        where T : DeviceModule
    {
        /// <summary>
        /// The key under which pending commands are looked up and finalized. It is fixed at
        /// construction.
        /// </summary>
        private readonly int _commandKey;

        protected ModuleCommandKeyReplyHandler(
            int commandKey, IEnumerable<Int16> commandIds, T module)
            : base(module)
        {
            _commandKey = commandKey;
            CommandIds = commandIds;
        }

        /// <summary>
        /// Overload for a single id that wraps it in a one-element array.
        /// </summary>
        protected ModuleCommandKeyReplyHandler(
            int commandKey, short commandId, T module)
            : this(commandKey, new[] { commandId }, module)
        {
        }

        public int CommandKey
        {
            get { return _commandKey; }
        }

        public IEnumerable<Int16> CommandIds { get; }

        public bool Parse(bool unsolicited, CanData data, IModuleCommandFinalizer commandFinalizer)
        {
            // Only a CANopen SDO write acknowledgement counts as a write success. Every other
            // packet, including other SDO types, goes to the subclass parser.
            if (data.IsCanOpen && data.PacketType == PacketType.SdoWrite &&
                data.CommandSpecifier == CanOpenSdoCommandSpecifiers.ClientCommandDownloadSegmentResponse)
            {
                return HandleWriteSuccessReply(data, commandFinalizer);
            }

            return ParseCanData(unsolicited, data, commandFinalizer);
        }

        protected internal abstract bool ParseCanData(bool unsolicited, CanData data, IModuleCommandFinalizer commandFinalizer);

        public override bool HandleError(Exception error, IModuleCommandFinalizer commandFinalizer)
        {
            int key = _commandKey;

            bool finalized = FinalizeCommandOnError(error, commandFinalizer, key);

            // The warning is logged only when a command was actually finalized and there is an
            // error object to attach.
            if (finalized && error != null)
            {
                Module.Logger.Warn(string.Format("Command handler error: {0}", GetType().Name), error);
            }
            return finalized;
        }

        [Obsolete]
        public sealed override bool Parse(bool unsolicited, byte[] data, IModuleCommandFinalizer commandFinalizer)
        {
            throw new NotSupportedException(Resources.ModuleCommandKeyReplyHandler_Parse_Use_the_parse_with_CanData_method);
        }

        protected virtual bool HandleWriteSuccessReply(CanData data, IModuleCommandFinalizer commandFinalizer, int? commandKey = null)
        {
            // With no explicit key, the handler's own key is used if a command is pending under
            // it; otherwise the packet's CAN index is used. Example: nothing pending under
            // CommandKey and data.Index 0x2001 tries Finalize(0x2001).
            if(commandKey == null)
            {
                if (commandFinalizer.HasCommand(CommandKey))
                {
                    commandKey = CommandKey;
                }
                else
                {
                    commandKey = data.Index;
                }
            }

            // Finalize returning false means nothing was pending under that key. The reply is
            // logged and reported as not handled.
            if(!commandFinalizer.Finalize((int)commandKey))
            {
                Module.Logger.WarnFormatted("Incoming write success response had no pending command when processed by {0}:{1}", GetType().Name, commandKey);
                return false;
            }
            return true;
        }

        protected virtual bool FinalizeCommandOnError(
            [CanBeNull] Exception error, IModuleCommandFinalizer commandFinalizer, int commandKey)
        {
            // With nothing pending, the error is logged and false is returned so the caller knows
            // it was not consumed.
            if (!commandFinalizer.HasCommand(commandKey))
            {
                Module.Logger.WarnFormatted("Command handler {0} was intended to handle error '{2}' for command key {1} but the command was not pending",
                    GetType().Name,
                    commandKey,
                    error?.Message ?? string.Empty);
                return false;
            }

            commandFinalizer.Finalize(
                commandKey, commandFinalizer.TransformException(commandKey, error));
            return true;
        }
    }
}
