/*
 * Handles replies to the classic grain gage commands on the console module. Unsolicited one-byte
 * packets become flush and cycle events. Solicited one-byte packets complete whichever of
 * ClassicFlushStop, ClassicFlushStart or ClassicGrainGageStop is pending. Pending commands are
 * checked in that order, and HandleError uses the same order to pick the command to fail, with a
 * zero status byte meaning success. Null or wrongly sized packets are logged and fail the selected
 * command.
 */
using System;
using ELBELIA.Devices.HM800.Modules;
using ELBELIA.Devices.HM800.Properties;

namespace ELBELIA.Devices.HM800.Commands.Handlers
{
    /// <summary>
    /// Handles the classic grain gage control commands.
    /// </summary>
    public class ClassicControlCommandHandler : ModuleCommandReplyHandler<ConsoleModule>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ClassicControlCommandHandler" /> class.
        /// </summary>
        /// <param name="consoleModule">The associated <see cref="ConsoleModule"/>.</param>
        public ClassicControlCommandHandler(ConsoleModule consoleModule)
            : base(consoleModule)
        {
        }

        /// <inheritdoc />
        public override bool HandleError(Exception error, IModuleCommandFinalizer commandFinalizer)
        {
            // FlushStop takes priority over FlushStart. When neither is pending, GrainGageStop is
            // failed without checking whether it is pending.
            if (commandFinalizer.HasCommand(ConsoleModule.Command.ClassicFlushStop))
            {
                commandFinalizer.Finalize(ConsoleModule.Command.ClassicFlushStop, commandFinalizer.TransformException(ConsoleModule.Command.ClassicFlushStop, error));
            }
            else if (commandFinalizer.HasCommand(ConsoleModule.Command.ClassicFlushStart))
            {
                commandFinalizer.Finalize(ConsoleModule.Command.ClassicFlushStart, commandFinalizer.TransformException(ConsoleModule.Command.ClassicFlushStart, error));
            }
            else
            {
                commandFinalizer.Finalize(ConsoleModule.Command.ClassicGrainGageStop, commandFinalizer.TransformException(ConsoleModule.Command.ClassicGrainGageStop, error));
            }

            return true;
        }

        /// <inheritdoc />
        public override bool Parse(bool unsolicited, byte[] data, IModuleCommandFinalizer commandFinalizer)
        {
            if (data == null)
            {
                // A null packet is logged and fails whichever pending command HandleError selects.
                var emptyPacketError = GetEmptyPacketError("ParseClassicGrainGageControl");
                Module.Logger.Error(emptyPacketError.Message);
                HandleError(emptyPacketError, commandFinalizer);

                return true;
            }

            // Unsolicited one-byte packets are state notifications: 1 means flush started, 2 flush
            // completed, 3 cycle started and 4 cycle completed. Other values are ignored, and in
            // either case no command is finalized.
            if (data.Length == 1 & unsolicited)
            {
                switch (data[0])
                {
                    case 1:
                        Module.RaiseClassicFlushStarted();
                        break;
                    case 2:
                        Module.RaiseClassicFlushCompleted();
                        break;
                    case 3:
                        Module.RaiseClassicCycleStarted();
                        break;
                    case 4:
                        Module.RaiseClassicCycleCompleted();
                        break;
                }

                return true;
            }

            // A solicited one-byte packet is a status reply: 0 means success, and any other value
            // fails the pending command.
            if (data.Length == 1 && !unsolicited)
            {
                if (commandFinalizer.HasCommand(ConsoleModule.Command.ClassicFlushStop))
                {
                    if (data[0] == 0)
                    {
                        commandFinalizer.Finalize(ConsoleModule.Command.ClassicFlushStop);
                    }
                    else
                    {
                        commandFinalizer.Finalize(ConsoleModule.Command.ClassicFlushStop, new DeviceCommandException(Resources.ClassicControlCommandHandler_Parse_The_state_machine_is_already_running_));
                    }
                }
                else if (commandFinalizer.HasCommand(ConsoleModule.Command.ClassicFlushStart))
                {
                    if (data[0] == 0)
                    {
                        // A successful FlushStart also ends GrainGageStop, which is failed with
                        // the shut-down exception.
                        commandFinalizer.Finalize(ConsoleModule.Command.ClassicFlushStart);
                        commandFinalizer.Finalize(ConsoleModule.Command.ClassicGrainGageStop, new DeviceCommandException(Resources.ClassicControlCommandHandler_Parse_The_state_machine_shut_down_));
                    }
                    else
                    {
                        // A failed FlushStart also fails GrainGageStop, with the same not-running
                        // message.
                        commandFinalizer.Finalize(ConsoleModule.Command.ClassicFlushStart, new DeviceCommandException(Resources.ClassicControlCommandHandler_Parse_The_state_machine_isn_t_running_));
                        commandFinalizer.Finalize(ConsoleModule.Command.ClassicGrainGageStop, new DeviceCommandException(Resources.ClassicControlCommandHandler_Parse_The_state_machine_isn_t_running_));
                    }
                }
                else
                {
                    // With neither flush command pending, the status is applied to GrainGageStop.
                    if (data[0] == 0)
                    {
                        commandFinalizer.Finalize(ConsoleModule.Command.ClassicGrainGageStop);
                    }
                    else
                    {
                        commandFinalizer.Finalize(ConsoleModule.Command.ClassicGrainGageStop, new DeviceCommandException(Resources.ClassicControlCommandHandler_Parse_The_state_machine_isn_t_running_));
                    }
                }

                return true;
            }

            // Any remaining packet, whether empty or longer than one byte, is reported as a length
            // error against the expected length of 1. It then fails the command that HandleError
            // selects.
            var invalidPacketLengthError = GetInvalidPacketLengthError(1, data, "ParseClassicGrainGageControl");
            Module.Logger.Error(invalidPacketLengthError.Message);
            HandleError(invalidPacketLengthError, commandFinalizer);
            return true;
        }
    }
}
