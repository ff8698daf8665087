/*
 * Reads and writes a module's eight chassis tilt coefficients, one SDO subindex at a time, on a
 * background task per call. Each Read or Write is waited on through CommandHandler. The reply
 * comes in through ProcessSdoReply, which writes a decoded read value into the shared
 * _pendingCoefficients and completes the pending command. Store also writes CommitIndex after the
 * eight values. Both methods return a DeviceCommandResult at once, and the task completes it
 * later.
 */
using System;
using System.Threading.Tasks;
using ELBELIA.Devices;
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.VCG;
using Sdo = ELBELIA.Devices.VCG.VCG.Sdo;
using JS.Common;

namespace ELBELIA.ServiceApp.Commands
{
    public class ChassisCoefficientsCommand : StandaloneSDOCommand<Sdo.ChassisCoefficients>, IChassisCoefficientsCommand
    {
        /// <summary>
        /// Working copy shared by the background task and ProcessSdoReply. Read replies fill it
        /// field by field, and Store assigns it and then reads from it.
        /// </summary>
        private ChassisCoefficients _pendingCoefficients;

        public ChassisCoefficientsCommand(ModuleInterface module) : base(0x5138, 12, module)
        {
            ReceiverNodeId = (byte)(module.Address + 2); // Legacy module CAN ID offset
        }

        public ChassisCoefficients Coefficients { get; set; }
        public IDeviceCommandResult Retrieve()
        {
            // The result is handed back before any SDO traffic starts, and callers wait on it
            // rather than on the return of this method.
            var result  = new DeviceCommandResult(CommandKey);
            // Retrieve all coefficients in a new task.
            Task.Run(() =>
            {
                Logger.Info("Retrieving all DSP chassis tilt coefficients.");
                // Skip the last entry of CommitIndex
                var values = new[]{
                    Sdo.ChassisCoefficients.Ap,
                    Sdo.ChassisCoefficients.Bp,
                    Sdo.ChassisCoefficients.Cp,
                    Sdo.ChassisCoefficients.Dp,
                    Sdo.ChassisCoefficients.At,
                    Sdo.ChassisCoefficients.Bt,
                    Sdo.ChassisCoefficients.Ct,
                    Sdo.ChassisCoefficients.Dt
                };
                // The reads run one after another, because each waits for its reply before the
                // next is sent.
                foreach (var c in values)
                {
                    var commandResult = Read(c);
                    var waitResult = CommandHandler.Wait(commandResult);
                    // On the first failed wait, the remaining subindexes are skipped and
                    // Coefficients keeps its old value. The result fails with the command's own
                    // exception, or a plain DeviceCommandException when it has none.
                    if (waitResult != CommandHandlerWaitResult.Success)
                    {
                        result.Complete(commandResult.Exception ?? new DeviceCommandException(), false);
                        return;
                    }
                }

                // Coefficients is replaced only after all eight reads succeeded.
                Coefficients = _pendingCoefficients;
                result.Complete();
                Logger.Info($"Retrieve chassis tilt complete: {_pendingCoefficients}.");
            });
            return result;
        }

        public IDeviceCommandResult Store(ChassisCoefficients coefficients)
        {
            Coefficients = coefficients;
            // Both copies take the requested values before any write is confirmed, so a failed
            // store still leaves Coefficients holding them.
            _pendingCoefficients = coefficients;

            var result = new DeviceCommandResult(CommandKey);
            
            // Store all coefficients in a new task.
            Task.Run(() =>
            {
                Logger.Info($"Storing all DSP chassis tilt coefficients: {coefficients}.");
                // The value paired with each subindex is taken from _pendingCoefficients when the
                // task builds this array, not when Store is called.
                var values = new[] { 
                    (Sdo.ChassisCoefficients.Ap, _pendingCoefficients.Ap),
                    (Sdo.ChassisCoefficients.Bp, _pendingCoefficients.Bp),
                    (Sdo.ChassisCoefficients.Cp, _pendingCoefficients.Cp),
                    (Sdo.ChassisCoefficients.Dp, _pendingCoefficients.Dp), 
                    (Sdo.ChassisCoefficients.At, _pendingCoefficients.At), 
                    (Sdo.ChassisCoefficients.Bt, _pendingCoefficients.Bt), 
                    (Sdo.ChassisCoefficients.Ct, _pendingCoefficients.Ct), 
                    (Sdo.ChassisCoefficients.Dt, _pendingCoefficients.Dt) 
                };
                foreach (var (c, value) in values)
                {
                    Logger.Debug($"Storing module coefficient: {c} = {value}.");
                    var commandResult = Write(value, c);
                    var waitResult = CommandHandler.Wait(commandResult);
                    // As in Retrieve, a failed write stops the sequence. The later subindexes and
                    // the commit are then not sent.
                    if (waitResult != CommandHandlerWaitResult.Success)
                    {
                        result.Complete(commandResult.Exception ?? new DeviceCommandException(), false);
                        return;
                    }
                }

                // Writing to CommitIndex after all eight values makes the module apply them; a
                // failed commit fails the store.
                var commitResult = Write(4660, Sdo.ChassisCoefficients.CommitIndex);
                // The commit is written only after all eight writes succeeded. Without a
                // successful commit, the result fails even though the values were written.
                if (CommandHandler.Wait(commitResult) != CommandHandlerWaitResult.Success)
                {
                    result.Complete(commitResult.Exception ?? new DeviceCommandException(), false);
                    return;
                }

                result.Complete();
                Logger.Info($"Store chassis tilt complete.");
            });
            return result;
        }

        protected override void ProcessSdoReply(CanDataReceivedEventArgs args)
        {
            var data = args.Data;
            // The module answers this object most significant byte first.
            var value = EndianAwareBitConverter.ToSingle(data.Data, 0, Endianness.Big);
            Logger.Debug($"Chassis coefficient SDO reply: {data.SubIndex} = {value}.");
            // Every known subindex, including the eight coefficients, ends in the CommitIndex
            // case. That case marks the reply handled and completes the command that is waiting.
            switch ((Sdo.ChassisCoefficients)data.SubIndex)
            {
                case Sdo.ChassisCoefficients.Ap:
                    _pendingCoefficients.Ap = value;
                    goto case Sdo.ChassisCoefficients.CommitIndex;
                case Sdo.ChassisCoefficients.Bp:
                    _pendingCoefficients.Bp = value;
                    goto case Sdo.ChassisCoefficients.CommitIndex;
                case Sdo.ChassisCoefficients.Cp:
                    _pendingCoefficients.Cp = value;
                    goto case Sdo.ChassisCoefficients.CommitIndex;
                case Sdo.ChassisCoefficients.Dp:
                    _pendingCoefficients.Dp = value;
                    goto case Sdo.ChassisCoefficients.CommitIndex;
                case Sdo.ChassisCoefficients.At:
                    _pendingCoefficients.At = value;
                    goto case Sdo.ChassisCoefficients.CommitIndex;
                case Sdo.ChassisCoefficients.Bt:
                    _pendingCoefficients.Bt = value;
                    goto case Sdo.ChassisCoefficients.CommitIndex;
                case Sdo.ChassisCoefficients.Ct:
                    _pendingCoefficients.Ct = value;
                    goto case Sdo.ChassisCoefficients.CommitIndex;
                case Sdo.ChassisCoefficients.Dt:
                    _pendingCoefficients.Dt = value;
                    goto case Sdo.ChassisCoefficients.CommitIndex;
                case Sdo.ChassisCoefficients.CommitIndex:
                    args.Handled = true;
                    CompleteCommand();
                    break;
                default:
                    // A subindex outside this object's enum values throws rather than being
                    // ignored.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
