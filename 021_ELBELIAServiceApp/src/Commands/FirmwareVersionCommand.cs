/*
 * Finds a module's firmware version and whether it is in its boot loader. Results are stored on
 * the module object rather than on this command. RetrieveVersion first sends the kernel
 * build-number request. If the major version is 7 or more and the module is not in its boot
 * loader, it also reads a patch number over SDO. ProcessReply completes the command on any of
 * three recognized replies from the module's address.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ELBELIA.Devices;
using ELBELIA.Devices.HM800;
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.VCG;

namespace ELBELIA.ServiceApp.Commands
{
    /// <summary>
    /// Encapsulates the retrieval of a module's firmware version.
    /// </summary>
    public class FirmwareVersionCommand : ServiceVCGCommand
    {
        public FirmwareVersionCommand(ModuleInterface module) : base(9, module)
        {
            ReceiverNodeId = module.Address;
            // Response timeout handed to the base command for each request.
            Timeout = 2000;
        }

        /// <summary>
        /// Both properties pass through to Module, so every other user of that module object sees
        /// the values set here.
        /// </summary>
        public bool InBootLoader { get => Module.InBootLoader; set => Module.InBootLoader = value; }
        public Version Version { get => Module.FirmwareVersion; set => Module.FirmwareVersion = value; }
        protected internal override CanData SendData { get; }
        protected override CanCommandType Type => CanCommandType.Normal;

        /// <inheritdoc />
        public override bool IsHandler => true;

        /// <inheritdoc />
        protected internal override void ProcessReply(CanDataReceivedEventArgs args)
        {
            // Frames that arrive while no request is outstanding are ignored.
            if (!IsPending) return;
            if (args.Data.Sender != ReceiverNodeId) return;

            // The legacy hardware responds with the build version information
            if ((args.Data.CommandId & ~0x80) == CanKernelCommandIds.GetFirmwareBuildNumber)
            {
                // Shorter build replies are ignored, which leaves the command pending until it
                // times out.
                if (args.Data.Data.Length < 4) return;

                InBootLoader = false;
                // Major comes from byte 1 and minor from byte 2. For example, data [x, 7, 2, y]
                // gives 7.2.
                Version = new Version(args.Data.Data[1], args.Data.Data[2]);

                args.Handled = true;
                CompleteCommand();
                return;
            }
            // Version 4 hardware responds with the device number and version number.
            if (args.Data.PacketType == PacketType.SdoResponse && args.Data.Index == VCG.Sdo.FirmwareInfoIndex && args.Data.SubIndex == 02 && args.Data.CommandSpecifier == CanOpenSdoCommandSpecifiers.ReadResponse)
            {
                InBootLoader = false;
                // Keeps the major and minor from the earlier build reply and adds byte 0 as the
                // build part, so 7.2 with byte 5 becomes 7.2.5. It depends on that first reply
                // having set Version.
                Version = new Version(Version.Major, Version.Minor, args.Data.Data[0]);

                args.Handled = true;
                CompleteCommand();
                return;
            }

            // Masking with ~0x80 clears bit 7, so IDs 3 and 0x83 both match. This reply marks the
            // module as being in its boot loader and clears Version.
            if ((args.Data.CommandId & ~0x80) == 3)
            {
                InBootLoader = true;
                Version = null;
                args.Handled = true;
                CompleteCommand();
                return;
            }
        }

        public IDeviceCommandResult RetrieveVersion()
        {
            var result = new DeviceCommandResult(CommandKey);
            Task.Run(() =>
            {
                // The request has an empty payload and is answered through ProcessReply.
                var buildResult = Send(false, CanCommandType.Normal, new CanData(CanKernelCommandIds.GetFirmwareBuildNumber, ReceiverNodeId, new byte[0]));
                if (CommandHandler.Wait(buildResult) != CommandHandlerWaitResult.Success)
                {
                    result.Complete(buildResult.Exception ?? new Exception("Failed to retrieve legacy build info."), false);
                    return;
                }
                Logger.Debug($"Got legacy build version for ({ReceiverNodeId}): {Version}.");

                // When Version is null, as after a boot loader reply, the null-conditional
                // comparison is false and the patch read is skipped.
                if (Version?.Major >= 7 && !InBootLoader)
                {
                    // An SDO read of FirmwareInfoIndex subindex 2 with no data. Its answer matches
                    // the second branch of ProcessReply.
                    var patchResult = Send(false, CanCommandType.Normal, CanData.CreateSdoRequest(false, VCG.Sdo.FirmwareInfoIndex, 0x02, ReceiverNodeId, null));
                    if (CommandHandler.Wait(patchResult) != CommandHandlerWaitResult.Success)
                    {
                        result.Complete(patchResult.Exception ?? new Exception("Failed to retrieve firmware patch version."), false);
                        return;
                    }
                }
                result.Complete();
            });
            return result;
        }
    }
}
