/*
 * Represents one module at a bus address through async operations that read or change its firmware
 * version, serial and node id, enter its boot loader and flash new firmware. Every operation runs
 * through PerformIo, which enables the command processor for that operation and disables it
 * afterwards, logging and rethrowing failures. The firmware major version chooses between VCG and
 * legacy commands. Because of this, refreshing or setting FirmwareVersion changes which commands
 * later calls use.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using ELBELIA.Devices;
using ELBELIA.Devices.VCG;
using ELBELIA.Devices.VCG.Commands;
using ELBELIA.Samples.Commands;
using JS.Common;
using Mvvm.Overlay.Notification;

namespace ELBELIA.Samples
{
    public class ModuleInterface : IModuleInterface, IVCGCommunication
    {
        private readonly ModuleCommandProcessor _commandProcessor;
        private readonly IDeviceLogger _logger;

        public event EventHandler<ValueChangedEventArgs<byte>> AddressChanged;
        public event EventHandler<FirmwareUpdateProgressEventArgs> FirmwareUpdateProgressChanged;

        public ModuleInterface(byte address, ICanPortManager portManager, IDeviceLogger logger)
        {
            // The command processor is given this instance, and the firmware commands are
            // activated on it once construction is finished.
            _commandProcessor = new ModuleCommandProcessor(this, portManager, logger);
            _logger = logger;
            Address = address;
            CommandRegistry = new VCGCommandRegistry();
            PortManager = portManager;
            LoggerProvider = new DefaultLoggerProvider(_logger);

            LegacyCommands = new LegacyServiceCommands(this);
            VcgCommands = new VcgServiceCommands(this);
            FirmwareCommands = new VCGFirmwareCommands(this, logger);
            // Firmware progress events are re-raised with this interface as the sender.
            FirmwareCommands.ProgressChanged += HandleFirmwareUpdateProgress;
            _commandProcessor.ActivateCommand(FirmwareCommands);
        }

        public VCGCommandRegistry CommandRegistry { get; }

        public IVCGCommandProcessor CommandProcessor => _commandProcessor;

        public IDeviceLoggerProvider LoggerProvider { get; }

        public ICanPortManager PortManager { get; }

        public byte Address { get; set; }

        public System.Version FirmwareVersion { get; set; }

        public bool InBootLoader { get; set; }

        public string Serial { get; set; }

        /// <summary>
        /// For example, firmware 7.1 selects VcgCommands, while 6.9 or a null version selects
        /// LegacyCommands, because null?.Major &gt;= 7 is false.
        /// </summary>
        public IServiceCommands Commands => UseVcg ? (IServiceCommands)VcgCommands : LegacyCommands;

        public VcgServiceCommands VcgCommands { get; }

        public LegacyServiceCommands LegacyCommands { get; }

        public VCGFirmwareCommands FirmwareCommands { get; }

        /// <summary>
        /// This is false while FirmwareVersion is null, so the first refresh always uses the legacy
        /// command set.
        /// </summary>
        public bool UseVcg => FirmwareVersion?.Major >= 7;

        public async Task<System.Version> RefreshFirmwareVersion()
        {
            // Waits up to 2000 ms. The version read here may switch Commands to the other set for
            // later calls.
            await PerformIo(() => Commands.FirmwareVersion.RetrieveVersion().Await(2000));
            FirmwareVersion = Commands.FirmwareVersion.Version;
            return FirmwareVersion;
        }

        public async Task<string> RefreshSerial()
        {
            await PerformIo(() => Commands.SerialNumber.RetrieveSerial().Await(5000));
            Serial = Commands.SerialNumber.Serial;
            return Serial;
        }

        public async Task EnterBootLoader()
        {
            // This command is the same regardless of whatever command set you're using.
            var enterBootCommand = new CanData(0x03, 0xFF, 0x00, Address, 0x01);
            // The write itself is synchronous. It is wrapped in a completed task so it still runs
            // while the processor is enabled.
            await PerformIo(() => {
                CommandProcessor.CanPort.Write(enterBootCommand);
                return Task.CompletedTask;
            });
        }

        public async Task UpdateFirmwareVersion(string firmwarePath)
        {
            // The firmware file is loaded before PerformIo, so a load failure throws before any
            // bus activity and is not logged there.
            var firmware = VCGFirmware.FromFile(firmwarePath);
            await PerformIo(async () =>
            {
                _logger.Info($"Updating firmware on module {Address:X2} to {firmwarePath}.");
                // Updates just this one address, with a 20 minute (1,200,000 ms) limit, then waits
                // 1 s before the processor is disabled.
                await FirmwareCommands.BeginUpdate(new[] { Tuple.Create(Address, firmware) }).Await((int)TimeSpan.FromMinutes(20).TotalMilliseconds);
                _logger.Info("Firmware update complete.");
                await Task.Delay(1000);
            });
        }

        public async Task SetNodeId(byte id)
        {
            var oldAddress = Address;
            await PerformIo(() => Commands.NodeId.SetNodeId(id).Await(10000));
            // Address changes only after the command succeeds. The event carries the new value
            // first and the old one second.
            Address = id;
            AddressChanged?.Invoke(this, new ValueChangedEventArgs<byte>(Address, oldAddress));
        }

        public async Task SetSerial(string serial)
        {
            await PerformIo(() => Commands.SerialNumber.SetSerial(serial).Await(5000));
        }

        /// <summary>
        /// The finally block disables the processor only if it is enabled, which covers the case
        /// where EnableAsync itself failed.
        /// </summary>
        protected async Task PerformIo(Func<Task> action)
        {
            try
            {
                await _commandProcessor.EnableAsync();
                await action();
            }
            catch (Exception e)
            {
                _logger.Error("Error during IO.", e);
                throw;
            }
            finally
            {
                if (_commandProcessor.IsEnabled)
                {
                    _commandProcessor.Disable();
                }
            }
        }

        private void HandleFirmwareUpdateProgress(object sender, FirmwareUpdateProgressEventArgs e)
        {
            FirmwareUpdateProgressChanged?.Invoke(this, e);
        }
        

        
        public void ProcessCanError(CanErrorReceivedEventArgs canErrorReceivedEventArgs)
        {
            _logger.Info($"Can error received: {canErrorReceivedEventArgs.Error}.");
        }


        public void NotifyWarningOccurred(WarningEventArgs e)
        {
            _logger.Warn($"Device warning occurred: {e.Message}");
            // The message is logged and also shown as a warning toast.
            ToastNotification.SendWarning($"Device warning occurred: {e.Message}", $"Device Warning: {e.Caption}");
        }

        public void NotifyErrorOccurred(ErrorEventArgs e)
        {
            _logger.Warn($"Device error occurred: {e.Message}");
            // Errors are logged at Warn level and shown as warning toasts, the same way as
            // warnings.
            ToastNotification.SendWarning($"Device error occurred: {e.Message}", $"Device error: {e.Caption}");
        }
    }
}
