/*
 * Reads and writes eight chassis coefficients one SDO subindex at a time, addressed to the
 * module's SDO node. Retrieve and Store each run on a background task that sends one request and
 * blocks on CommandHandler.Wait before moving to the next subindex, so each reply arrives for the
 * request just sent. ProcessSdoReply gathers the replies into _pendingCoefficients. Retrieve
 * copies that field to Coefficients only after all eight reads succeed. Store ends with a commit
 * write, and its returned result completes on the first failure or after the commit.
 */
using System;
using System.Threading.Tasks;
using ELBELIA.Devices;
using ELBELIA.Devices.Commands;
using JS.Common;
using Sdo = ELBELIA.Devices.VCG.VCG.Sdo;

namespace ELBELIA.Samples.Commands
{
    public class ChassisCoefficientsCommand : StandaloneSDOCommand<Sdo.ChassisCoefficients>, IChassisCoefficientsCommand
    {
        /// <summary>
        /// Shared by Retrieve, Store and ProcessSdoReply: replies write into it field by field, and
        /// Store fills it from its argument before any write is sent.
        /// </summary>
        private ChassisCoefficients _pendingCoefficients;

        public ChassisCoefficientsCommand(ModuleInterface module)
            : base(20792, 11, module)
        {
            // SDO is always node ID + 2 on ELBELIA systems.
            ReceiverNodeId = (byte)(module.Address + 2);
        }

        /// <summary>
        /// Store sets this as soon as it is called, before any write succeeds. Retrieve sets it
        /// only after all eight reads succeed.
        /// </summary>
        public ChassisCoefficients Coefficients { get; set; }

        protected override void ProcessSdoReply(CanDataReceivedEventArgs args)
        {
            CanData data = args.Data;
            // Every reply payload is decoded as a little-endian float from offset 0, including the
            // reply to the commit write; the commit case simply discards the value.
            float value = EndianAwareBitConverter.ToSingle(data.Data, 0, Endianness.Little);

            Logger.Debug($"Chassis coefficient SDO reply: {data.SubIndex} = {value}.");

            // A subindex outside the eight coefficients and CommitIndex throws before the reply is
            // marked handled or the command is completed.
            switch ((Sdo.ChassisCoefficients)data.SubIndex)
            {
                case Sdo.ChassisCoefficients.Ap:
                    _pendingCoefficients.Ap = value;
                    break;
                case Sdo.ChassisCoefficients.Bp:
                    _pendingCoefficients.Bp = value;
                    break;
                case Sdo.ChassisCoefficients.Cp:
                    _pendingCoefficients.Cp = value;
                    break;
                case Sdo.ChassisCoefficients.Dp:
                    _pendingCoefficients.Dp = value;
                    break;
                case Sdo.ChassisCoefficients.At:
                    _pendingCoefficients.At = value;
                    break;
                case Sdo.ChassisCoefficients.Bt:
                    _pendingCoefficients.Bt = value;
                    break;
                case Sdo.ChassisCoefficients.Ct:
                    _pendingCoefficients.Ct = value;
                    break;
                case Sdo.ChassisCoefficients.Dt:
                    _pendingCoefficients.Dt = value;
                    break;
                case Sdo.ChassisCoefficients.CommitIndex:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            args.Handled = true;
            CompleteCommand();
        }

        public IDeviceCommandResult Retrieve()
        {
            var result = new DeviceCommandResult(CommandKey);

            Task.Run(() =>
            {
                Logger.Info("Retrieving all DSP chassis tilt coefficients.");

                // This order only fixes the sequence of requests; ProcessSdoReply routes each
                // reply by its own subindex.
                foreach (Sdo.ChassisCoefficients sub in new[]
                {
                    Sdo.ChassisCoefficients.Ap, Sdo.ChassisCoefficients.Bp, Sdo.ChassisCoefficients.Cp, Sdo.ChassisCoefficients.Dp,
                    Sdo.ChassisCoefficients.At, Sdo.ChassisCoefficients.Bt, Sdo.ChassisCoefficients.Ct, Sdo.ChassisCoefficients.Dt
                })
                {
                    DeviceCommandResult retrieveResult = Read(sub);
                    if (CommandHandler.Wait(retrieveResult) != CommandHandlerWaitResult.Success)
                    {
                        // The first failed read ends the task. Coefficients keeps its previous
                        // value, but _pendingCoefficients may already hold the reads that
                        // succeeded.
                        result.Complete(retrieveResult.Exception ?? new DeviceCommandException());
                        return;
                    }
                }

                Coefficients = _pendingCoefficients;
                result.Complete();
                Logger.Info($"Retrieve chassis tilt complete: {_pendingCoefficients}.");
            });

            return result;
        }

        public IDeviceCommandResult Store(ChassisCoefficients coefficients)
        {
            // Both fields take the new values at once, so Coefficients reports them even if a
            // later write or the commit fails.
            Coefficients = coefficients;
            _pendingCoefficients = coefficients;
            var result = new DeviceCommandResult(CommandKey);

            Task.Run(() =>
            {
                Logger.Info($"Storing all DSP chassis tilt coefficients: {coefficients}.");

                // Values go out in the same Ap-to-Dt order that Retrieve reads them, typed as
                // double for Write.
                foreach ((Sdo.ChassisCoefficients sub, double value) in new[]
                {
                    (Sdo.ChassisCoefficients.Ap, _pendingCoefficients.Ap),
                    (Sdo.ChassisCoefficients.Bp, _pendingCoefficients.Bp),
                    (Sdo.ChassisCoefficients.Cp, _pendingCoefficients.Cp),
                    (Sdo.ChassisCoefficients.Dp, _pendingCoefficients.Dp),
                    (Sdo.ChassisCoefficients.At, _pendingCoefficients.At),
                    (Sdo.ChassisCoefficients.Bt, _pendingCoefficients.Bt),
                    (Sdo.ChassisCoefficients.Ct, _pendingCoefficients.Ct),
                    (Sdo.ChassisCoefficients.Dt, _pendingCoefficients.Dt)
                })
                {
                    Logger.Debug($"Storing module coefficient: {sub} = {value}.");

                    DeviceCommandResult storeResult = Write(value, sub);
                    if (CommandHandler.Wait(storeResult) != CommandHandlerWaitResult.Success)
                    {
                        // A failed write stops the loop, so the later subindexes and the commit
                        // are never sent.
                        result.Complete(storeResult.Exception ?? new DeviceCommandException());
                        return;
                    }
                }

                // The commit is written only after all eight values succeed. A failed commit
                // fails the store.
                DeviceCommandResult commitResult = Write(0x1234, Sdo.ChassisCoefficients.CommitIndex);
                if (CommandHandler.Wait(commitResult) != CommandHandlerWaitResult.Success)
                {
                    result.Complete(commitResult.Exception ?? new DeviceCommandException());
                    return;
                }

                result.Complete();
                Logger.Info("Store chassis tilt complete.");
            });

            return result;
        }
    }
}
