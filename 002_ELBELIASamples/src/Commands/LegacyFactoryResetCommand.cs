/*
 * Restores module defaults with the older command 0x71, sent twice in sequence. The first send
 * uses control 0x01 plus the grain gage type to reset the analog settings. The second uses control
 * 0x02 to reset the moisture curve. ExecuteReset runs these on a background task. It first fetches
 * the grain gage type if none is known, then waits on each step so that the single ProcessReply
 * can pair each 0x71 status reply with the request just sent. A status other than 1 fails the
 * pending command.
 */
using System;
using System.Threading.Tasks;
using ELBELIA.Devices;
using ELBELIA.Devices.Commands;

namespace ELBELIA.Samples.Commands
{
    public class LegacyFactoryResetCommand : ServiceVCGCommand, IFactoryResetCommand
    {
        private const byte RestoreDefaultAnalogSettingsControl = 0x01;
        private const byte RestoreDefaultMoistureCurveControl = 0x02;
        private const byte StatusSuccess = 1;

        public LegacyFactoryResetCommand(ModuleInterface module)
            : base(17, module)
        {
            ReceiverNodeId = module.Address;
        }

        protected internal override CanData SendData { get; }

        protected override CanCommandType Type => CanCommandType.Normal;

        public override bool IsHandler => true;

        protected internal override void ProcessReply(CanDataReceivedEventArgs args)
        {
            if (!IsPending)
            {
                return;
            }

            if ((args.Data.CommandId & ~CAN_DIRECTION_MASK) != 0x71)
            {
                return;
            }

            if (args.Data.Data.Length < 1)
            {
                return;
            }

            // Byte 0 is the status. ProcessReply does not tell the two reset requests apart, which
            // is why the two sends never overlap.
            byte status = args.Data.Data[0];
            if (status != StatusSuccess)
            {
                // On failure the reply is not marked handled and CompleteCommand is not called;
                // only FailCommand runs.
                FailCommand(new Exception($"Restore defaults command returned error {status}."));
                return;
            }

            args.Handled = true;
            CompleteCommand();
        }

        public IDeviceCommandResult ExecuteReset()
        {
            var result = new DeviceCommandResult(CommandKey);

            Task.Run(() =>
            {
                // get grain gage type ==> keep current grain gage type
                if ((int)Module.Commands.GrainGageType.GrainGageType == 0)
                {
                    // Only the enum value 0 triggers this read from the module; any other value is
                    // used as is.
                    IDeviceCommandResult grainGageResult = Module.Commands.GrainGageType.RetrieveType();
                    if (CommandHandler.Wait(grainGageResult) != CommandHandlerWaitResult.Success)
                    {
                        result.Complete(grainGageResult.Exception ?? new Exception("Retrieve GrainGageType failed."));
                        return;
                    }
                }

                // reset analog settings
                DeviceCommandResult resetSettingsResult = Send(false, CanCommandType.Normal, new CanData(0x71, ReceiverNodeId, new byte[]
                {
                    RestoreDefaultAnalogSettingsControl, (byte)Module.Commands.GrainGageType.GrainGageType
                }));

                // The type goes out as one byte after control 0x01. The cast to byte keeps only
                // the low 8 bits of the enum value.
                if (CommandHandler.Wait(resetSettingsResult) != CommandHandlerWaitResult.Success)
                {
                    result.Complete(resetSettingsResult.Exception ?? new Exception("Reset settings failed."));
                    return;
                }

                // reset moisture curve 
                DeviceCommandResult resetMoistureResult = Send(false, CanCommandType.Normal, new CanData(0x71, ReceiverNodeId, new byte[]
                {
                    RestoreDefaultMoistureCurveControl
                }));

                // This step runs only after the analog reset has succeeded. A failure here leaves
                // the analog defaults already restored.
                if (CommandHandler.Wait(resetMoistureResult) != CommandHandlerWaitResult.Success)
                {
                    result.Complete(resetMoistureResult.Exception ?? new Exception("Reset moisture curve failed."));
                    return;
                }

                result.Complete();
            });

            return result;
        }
    }
}
