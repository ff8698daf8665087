/*
 * Reads and writes the twelve module tilt coefficients as separate SDO entries on the node two
 * above the module address, running the transfers in order on a background task. Retrieve reads
 * each sub-index in turn, and every reply lands in ProcessSdoReply, which copies the value into
 * _pendingCoefficients. Only after all twelve reads succeed is that copied to Coefficients. Store
 * writes the twelve values one by one and then a commit value. Each public method returns a
 * DeviceCommandResult at once and completes it when the task ends or at the first failed transfer.
 */
using System;
using ELBELIA.Devices;
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.VCG;
using Sdo = ELBELIA.Devices.VCG.VCG.Sdo;
using JS.Common;

namespace ELBELIA.ServiceApp.Commands
{
    public class ModuleCoefficientsCommand : StandaloneSDOCommand<Sdo.ModuleCoefficients>, IModuleCoefficientsCommand
    {
        /// <summary>
        /// Working copy shared by the background tasks and ProcessSdoReply. A failed retrieve can
        /// leave it partly updated while Coefficients keeps its old value.
        /// </summary>
        private ModuleCoefficients _pendingCoefficients;

        public ModuleCoefficientsCommand(ModuleInterface module)
            : base(0x5139, 13, module)
        {
            // The byte cast wraps: address 10 targets node 12, and address 254 targets node 0.
            ReceiverNodeId = (byte)(module.Address + 2);
        }

        public ModuleCoefficients Coefficients { get; set; }

        public IDeviceCommandResult Retrieve()
        {
            var result = new DeviceCommandResult(CommandKey);

            System.Threading.Tasks.Task.Run(() =>
            {
                Logger.Info($"Retrieving all DSP module tilt coefficients.");

                var indices = new[]
                {
                    Sdo.ModuleCoefficients.Ax, Sdo.ModuleCoefficients.Bx, Sdo.ModuleCoefficients.Cx, Sdo.ModuleCoefficients.Dx,
                    Sdo.ModuleCoefficients.Ay, Sdo.ModuleCoefficients.By, Sdo.ModuleCoefficients.Cy, Sdo.ModuleCoefficients.Dy,
                    Sdo.ModuleCoefficients.Az, Sdo.ModuleCoefficients.Bz, Sdo.ModuleCoefficients.Cz, Sdo.ModuleCoefficients.Dz
                };

                // Reads run strictly in order, each awaited before the next, so one request is
                // outstanding at a time. Each reply's sub-index selects the field to fill.
                foreach (var index in indices)
                {
                    var readResult = Read(index);
                    var waitResult = readResult.Wait(true);
                    if (waitResult != CommandHandlerWaitResult.Success)
                    {
                        // The first failed read stops the loop, and Coefficients is not updated.
                        result.Complete(readResult.Exception ?? new DeviceCommandException());
                        return;
                    }
                }

                Coefficients = _pendingCoefficients;
                result.Complete();
                Logger.Info($"Retrieve module tilt complete: {_pendingCoefficients}.");
            });

            return result;
        }

        public IDeviceCommandResult Store(ModuleCoefficients coefficients)
        {
            // Both are set before any write, so Coefficients shows the requested values even if
            // the store later fails.
            Coefficients = coefficients;
            _pendingCoefficients = coefficients;

            var result = new DeviceCommandResult(CommandKey);

            System.Threading.Tasks.Task.Run(() =>
            {
                Logger.Info($"Storing all DSP module tilt coefficients:{coefficients}.");

                // The values come from _pendingCoefficients at the moment the task builds this
                // array, not from the coefficients argument.
                var indices = new[]
                {
                    (Sdo.ModuleCoefficients.Ax, _pendingCoefficients.Ax), (Sdo.ModuleCoefficients.Bx, _pendingCoefficients.Bx), (Sdo.ModuleCoefficients.Cx, _pendingCoefficients.Cx), (Sdo.ModuleCoefficients.Dx, _pendingCoefficients.Dx),
                    (Sdo.ModuleCoefficients.Ay, _pendingCoefficients.Ay), (Sdo.ModuleCoefficients.By, _pendingCoefficients.By), (Sdo.ModuleCoefficients.Cy, _pendingCoefficients.Cy), (Sdo.ModuleCoefficients.Dy, _pendingCoefficients.Dy),
                    (Sdo.ModuleCoefficients.Az, _pendingCoefficients.Az), (Sdo.ModuleCoefficients.Bz, _pendingCoefficients.Bz), (Sdo.ModuleCoefficients.Cz, _pendingCoefficients.Cz), (Sdo.ModuleCoefficients.Dz, _pendingCoefficients.Dz)
                };

                // Writes are awaited one at a time; the first failure ends the store and the
                // commit is never sent.
                foreach (var (index, value) in indices)
                {
                    Logger.Debug($"Storing module coefficient: {index} = {value}.");
                    var writeResult = Write(value, index);
                    var waitResult = writeResult.Wait(true);
                    if (waitResult != CommandHandlerWaitResult.Success)
                    {
                        result.Complete(writeResult.Exception ?? new DeviceCommandException());
                        return;
                    }
                }

                // After all twelve writes, writing 0x1234 to the commit index asks the module to
                // keep the values. A failed commit fails the store.
                var commitResult = Write(0x1234, Sdo.ModuleCoefficients.CommitIndex);
                if (commitResult.Wait(true) != CommandHandlerWaitResult.Success)
                {
                    result.Complete(commitResult.Exception ?? new DeviceCommandException());
                    return;
                }

                result.Complete();
                Logger.Info($"Store module tilt complete.");
            });

            return result;
        }

        protected override void ProcessSdoReply(CanDataReceivedEventArgs args)
        {
            var data = args.Data;

            // Every reply has four bytes from offset 0 decoded as a little-endian float before its
            // sub-index is examined.
            var value = (float)EndianAwareBitConverter.ToSingle(data.Data, 0, Endianness.Little);
            Logger.Debug($"Module coefficient SDO reply: {data.SubIndex} = {value}.");

            // The sub-index is cast to the coefficient enum. The commit index is accepted without
            // storing a value, and any other sub-index throws ArgumentOutOfRangeException before
            // the reply is marked handled.
            switch ((Sdo.ModuleCoefficients)data.SubIndex)
            {
                case Sdo.ModuleCoefficients.Ax:
                    _pendingCoefficients.Ax = value;
                    break;
                case Sdo.ModuleCoefficients.Bx:
                    _pendingCoefficients.Bx = value;
                    break;
                case Sdo.ModuleCoefficients.Cx:
                    _pendingCoefficients.Cx = value;
                    break;
                case Sdo.ModuleCoefficients.Dx:
                    _pendingCoefficients.Dx = value;
                    break;
                case Sdo.ModuleCoefficients.Ay:
                    _pendingCoefficients.Ay = value;
                    break;
                case Sdo.ModuleCoefficients.By:
                    _pendingCoefficients.By = value;
                    break;
                case Sdo.ModuleCoefficients.Cy:
                    _pendingCoefficients.Cy = value;
                    break;
                case Sdo.ModuleCoefficients.Dy:
                    _pendingCoefficients.Dy = value;
                    break;
                case Sdo.ModuleCoefficients.Az:
                    _pendingCoefficients.Az = value;
                    break;
                case Sdo.ModuleCoefficients.Bz:
                    _pendingCoefficients.Bz = value;
                    break;
                case Sdo.ModuleCoefficients.Cz:
                    _pendingCoefficients.Cz = value;
                    break;
                case Sdo.ModuleCoefficients.Dz:
                    _pendingCoefficients.Dz = value;
                    break;
                case Sdo.ModuleCoefficients.CommitIndex:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            args.Handled = true;
            CompleteCommand(false);
        }
    }
}
