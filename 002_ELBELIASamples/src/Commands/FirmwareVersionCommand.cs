using System;
using System.Threading.Tasks;
using ELBELIA.Devices;
using ELBELIA.Devices.Commands;

namespace ELBELIA.Samples.Commands
{
    /// <summary>
    /// Reads the firmware version. A legacy command 9 reply supplies major and minor. On 7.x and
    /// later, an SDO read of 0x3001 sub-index 2 adds the patch number.
    /// </summary>
    public class FirmwareVersionCommand : ServiceVCGCommand
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FirmwareVersionCommand"/> class.
        /// </summary>
        /// <param name="module">The module.</param>
        public FirmwareVersionCommand(ModuleInterface module)
            :base(9, module)
        {
            ReceiverNodeId = module.Address;
            Timeout = 2000;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [in boot loader].
        /// </summary>
        /// <value>
        /// <c>true</c> if [in boot loader]; otherwise, <c>false</c>.
        /// </value>
        public bool InBootLoader
        {
            get { return Module.InBootLoader; }
            set { Module.InBootLoader = value; }
        }

        /// <summary>
        /// Gets or sets the firmware version.
        /// </summary>
        /// <value>
        /// The version.
        /// </value>
        public Version Version
        {
            get { return Module.FirmwareVersion; }
            set { Module.FirmwareVersion = value; }
        }

        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <value>
        /// The data.
        /// </value>
        protected internal override CanData SendData { get; }

        /// <summary>
        /// Retrieves the CAN command type.
        /// </summary>
        /// <value>
        /// The type of the CAN command.
        /// </value>
        protected override CanCommandType Type => CanCommandType.Normal;

        /// <summary>
        /// Gets a value indicating whether this instance is a handler.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is handler; otherwise, <c>false</c>.
        /// </value>
        public override bool IsHandler => true;

        /// <summary>
        /// Processes the reply.
        /// </summary>
        /// <param name="args">The <see cref="CanDataReceivedEventArgs"/> instance containing the event data.</param>
        protected internal override void ProcessReply(CanDataReceivedEventArgs args)
        {
            if (!IsPending)
            {
                return;
            }

            // Replies from other nodes are ignored. This command talks to the module's own
            // address, not to the +2 SDO node.
            if (args.Data.Sender != ReceiverNodeId)
            {
                return;
            }

            // Handle the special case where the module is still on older firmware (7.x is the first ELBELIA.*ng release).
            if ((args.Data.CommandId & ~CAN_DIRECTION_MASK) == 9)
            {
                // At least 4 bytes are required, although only bytes 1 and 2 are read, as major
                // and minor.
                if (args.Data.Data.Length < 4)
                {
                    return;
                }

                InBootLoader = false; // Normal app.
                Version = new Version(args.Data.Data[1], args.Data.Data[2]);
                args.Handled = true;
                CompleteCommand();

                return;
            }

            // Handle patch version (7.x and higher only).
            if (args.Data.PacketType == PacketType.SdoResponse && 
                args.Data.Index == 0x3001 && args.Data.SubIndex == 2 && 
                args.Data.CommandSpecifier == CanOpenSdoCommandSpecifiers.ReadResponse)
            {
                InBootLoader = false; // Normal app.

                // Update the patch version, leaving the major/minor values that we already have.
                Version = new Version(Version.Major, Version.Minor, args.Data.Data[0]);
                args.Handled = true;
                CompleteCommand();

                return;
            }

            // A command 3 reply means the module is in the boot loader. Version is cleared so that
            // the patch request is skipped.
            if ((args.Data.CommandId & ~CAN_DIRECTION_MASK) == 3)
            {
                InBootLoader = true;
                Version = null; // Don't know version yet (2.0 won't report).
                args.Handled = true;
                CompleteCommand();
            }
        }

        /// <summary>
        /// Retrieves the firmware version from the module.
        /// </summary>
        /// <returns>The command result.</returns>
        public IDeviceCommandResult RetrieveVersion()
        {
            var result = new DeviceCommandResult(CommandKey);

            Task.Run(() =>
            {
                // The legacy request carries an empty payload. Any of the three reply shapes above
                // can complete it.
                DeviceCommandResult buildResult = Send(false, CanCommandType.Normal, new CanData(9, ReceiverNodeId, new byte[] { }));
                if (CommandHandler.Wait(buildResult) != CommandHandlerWaitResult.Success)
                {
                    result.Complete(buildResult.Exception ?? new Exception("Failed to retrieve legacy build info."));            
                    return; 
                }

                Logger.Debug($"Got legacy build version for ({ReceiverNodeId}): {Version}.");

                // And 7.x and later will respond with an SDO to get the patch version.
                if (Version?.Major >= 7 && !InBootLoader)
                {
                    DeviceCommandResult patchResult = Send(false, CanCommandType.Normal,
                        CanData.CreateSdoRequest(false, 0x3001, 2, ReceiverNodeId));
                    if (CommandHandler.Wait(patchResult) != CommandHandlerWaitResult.Success)
                    {
                        result.Complete(patchResult.Exception ?? new Exception("Failed to retrieve firmware patch version."));
                        return;
                    }
                }

                result.Complete();
            });

            return result;
        }
    }
}
