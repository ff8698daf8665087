/*
 * Restores factory defaults on the module with two CAN requests, run one after another on a
 * background task. The outcome is reported through a DeviceCommandResult that is returned at once.
 * Before the first request, the task makes sure a grain gage type is known, because the
 * analog-settings restore sends that type as its second byte. ProcessReply completes or fails each
 * pending request from the status byte of the restore-defaults reply.
 */
using System;
using ELBELIA.Devices;
using ELBELIA.Devices.HM800.Commands;
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.VCG;

namespace ELBELIA.ServiceApp.Commands
{
    public class LegacyFactoryResetCommand : ServiceVCGCommand, IFactoryResetCommand
    {
        private const byte RestoreDefaultAnalogSettingsControl = 1;
        private const byte RestoreDefaultMoistureCurveControl = 2;

        private const byte StatusSuccess = 1;

        public LegacyFactoryResetCommand(ModuleInterface module)
            : base(18, module)
        {
            ReceiverNodeId = module.Address;
        }

        protected internal override CanData SendData { get; }

        protected override CanCommandType Type => CanCommandType.Normal;

        public override bool IsHandler => true;

        public IDeviceCommandResult ExecuteReset()
        {
            // Returned before any request is sent; callers wait on it for the whole sequence.
            var result = new DeviceCommandResult(CommandKey);

            System.Threading.Tasks.Task.Run(() =>
            {
                // If the grain gage type is not known yet, retrieve it first so that when resetting
                // the moisture curve, the grain gage type isn't reset to the default.
                if (Module.Commands.GrainGageType.GrainGageType == default(GrainGageType))
                {
                    var resultType = Module.Commands.GrainGageType.RetrieveType();
                    // Each step waits for its own result before the next send, so only one request
                    // is pending at a time. The first failure ends the sequence with that step's
                    // exception, or a generic one if there is none.
                    if (resultType.Wait(true) != CommandHandlerWaitResult.Success)
                    {
                        result.Complete(resultType.Exception ?? new System.Exception("Retrieve GrainGageType failed."));
                        return;
                    }
                }

                // Reset analog settings first.
                var resetSettingsResult = Send(false, CanCommandType.Normal,
                    new CanData(AnalogCommandIds.RestoreDefaults, ReceiverNodeId, new[] { RestoreDefaultAnalogSettingsControl, (byte)Module.Commands.GrainGageType.GrainGageType }));
                // The analog reset sends control byte 1 followed by the grain gage type as a byte;
                // the moisture-curve reset sends control byte 2 alone.
                if (resetSettingsResult.Wait(true) != CommandHandlerWaitResult.Success)
                {
                    result.Complete(resetSettingsResult.Exception ?? new System.Exception("Reset settings failed."));
                    return;
                }

                // Reset moisture curve second.
                var resetMoistureResult = Send(false, CanCommandType.Normal,
                    new CanData(AnalogCommandIds.RestoreDefaults, ReceiverNodeId, new[] { RestoreDefaultMoistureCurveControl }));
                if (resetMoistureResult.Wait(true) != CommandHandlerWaitResult.Success)
                {
                    result.Complete(resetMoistureResult.Exception ?? new System.Exception("Reset moisture curve failed."));
                    return;
                }

                result.Complete();
            });
            return result;
        }

        protected internal override void ProcessReply(CanDataReceivedEventArgs args)
        {
            if (!IsPending) return;

            // Only restore-defaults replies, compared on the low seven bits, are considered, and
            // an empty payload is ignored.
            if ((args.Data.CommandId & 0x7F) != AnalogCommandIds.RestoreDefaults) return;
            if (args.Data.Data.Length < 1) return;

            var status = args.Data.Data[0];
            // A non-success status fails the pending request and returns without marking the reply
            // handled.
            if (status != StatusSuccess)
            {
                FailCommand(new System.Exception($"Restore defaults command returned error {status}."), false);
                return;
            }

            args.Handled = true;
            CompleteCommand(false);
        }
    }
}
