/*
 * Wraps one CAN module at a single address and sends every device operation to it through
 * PerformIo. The command set is picked from the firmware version: the VCG set for major version 7
 * and above, and the legacy set otherwise. The constructor builds a command processor bound to
 * this object and the three command sets. It forwards firmware progress to its own event and
 * activates the firmware command set on the processor. Each public device operation enables the
 * processor, runs one command, logs and rethrows any failure, and then disables the processor, so
 * the processor is enabled only while an operation runs.
 */
using System;
using System.Threading.Tasks;
using ELBELIA.Devices;
using ELBELIA.Devices.HM800;
using ELBELIA.Devices.VCG;
using ELBELIA.Devices.VCG.Commands;
using ELBELIA.ServiceApp.Commands;
using JS.Common;
using Mvvm.Overlay.Notification;

namespace ELBELIA.ServiceApp
{
	public class ModuleInterface : IModuleInterface, IVCGCommunication
	{
		readonly ModuleCommandProcessor _commandProcessor;
		readonly IDeviceLogger _logger;

		public ModuleInterface(byte address, ICanPortManager portManager, IDeviceLogger logger)
		{
			_commandProcessor = new ModuleCommandProcessor(this, portManager, logger);
			_logger = logger;

			Address = address;
			CommandRegistry = new VCGCommandRegistry();
			PortManager = portManager;
            LoggerProvider = new DefaultLoggerProvider(_logger);

			this.LegacyCommands = new LegacyServiceCommands(this);
			this.VcgCommands = new VcgServiceCommands(this);
			this.FirmwareCommands = new VCGFirmwareCommands(this, logger);
			// Subscribe to events
			this.FirmwareCommands.ProgressChanged += this.HandleFirmwareUpdateProgress;
			
			_commandProcessor.ActivateCommand(FirmwareCommands);
		}

		//Properties:
		public byte Address { get; set; }

		public event EventHandler<FirmwareUpdateProgressEventArgs> FirmwareUpdateProgressChanged;

		public ICanPortManager PortManager { get; private set; }

		#region Commands
		/// <summary>
		/// The choice follows UseVcg each time this is read. For example, a version of 6.x gives
		/// the legacy set and 7.0 gives the VCG set, so the choice can change once FirmwareVersion
		/// is refreshed.
		/// </summary>
		public IServiceCommands Commands => this.UseVcg ? (IServiceCommands)this.VcgCommands : (IServiceCommands)this.LegacyCommands;

		public VcgServiceCommands VcgCommands { get; }

		public LegacyServiceCommands LegacyCommands { get; }

		public VCGFirmwareCommands FirmwareCommands { get; }
		#endregion
		/// <summary>
		/// While FirmwareVersion is null, the lifted comparison yields false, so an unknown version
		/// means legacy commands.
		/// </summary>
		public bool UseVcg => this.FirmwareVersion?.Major >= 7;

		public Version FirmwareVersion { get; set; }

		public bool InBootLoader { get; set; }

		public string Serial => this.Commands.SerialNumber.Serial;

		internal string RawSerial => this.Commands.SerialNumber.RawSerial;

		public async Task<Version> RefreshFirmwareVersion()
		{
			// The read goes through whichever set Commands picks now, which is the legacy set
			// while the version is still unknown.
			await PerformIo(() => this.Commands.FirmwareVersion.RetrieveVersion().Await(2000));
			// Assigning the version can flip UseVcg, so every later call may use a different
			// command set.
			this.FirmwareVersion = this.Commands.FirmwareVersion.Version;
			return this.FirmwareVersion;
		}
		
		public async Task<string> RefreshSerial()
		{
			await PerformIo(() => this.Commands.SerialNumber.RetrieveSerial().Await(5000));
			return Serial;
		}

		public async Task UpdateFirmwareVersion(string firmwarePath)
		{
			var firmware = VCGFirmware.FromFile(firmwarePath);
			// ReSharper disable once ConvertToLambdaExpression
			await PerformIo(async () =>
			{
				_logger.Info($"Updating firmware on module {this.Address:X2} to {firmwarePath}.");
				// The limit of 20 minutes becomes 1,200,000 milliseconds. The target is passed as
				// a one-element array of address and firmware pairs.
				await FirmwareCommands.BeginUpdate(new[] { Tuple.Create(Address, firmware) }).Await((int)TimeSpan.FromMinutes(20).TotalMilliseconds);
				_logger.Info("Firmware update complete.");
				await Task.Delay(1000);	
			});
		}

		public async Task SetNodeId(byte id)
		{
			// The old address is captured before the change so that AddressChanged can report both
			// the new and the old value.
			var oldAddress = this.Address;
			await PerformIo(() => this.Commands.NodeId.SetNodeId(id).Await(10000));
			// Address changes only after the command succeeds. If the command throws, Address
			// stays the same and no event is raised.
			this.Address = id;
			this.AddressChanged?.Invoke(this, new ValueChangedEventArgs<byte>(this.Address, oldAddress));
		}

		public async Task SetSerial(string serial)
		{
			await PerformIo(() => this.Commands.SerialNumber.SetSerial(serial).Await(5000));
		}

		#region IVCGCommunication
		public VCGCommandRegistry CommandRegistry { get; private set; }

		public IVCGCommandProcessor CommandProcessor => _commandProcessor;

		public IDeviceLoggerProvider LoggerProvider { get; private set; }

		public void NotifyWarningOccurred(WarningEventArgs e)
		{
			_logger.Warn("Device warning occurred: " + e.Message);
			ToastNotification.SendWarning("Device warning occurred: " + e.Message, "Device Warning: " + e.Caption);	
		}

		public void NotifyErrorOccurred(ErrorEventArgs e)
		{
			_logger.Warn("Device error occurred: " + e.Message);
			ToastNotification.SendWarning("Device error occurred: " + e.Message, "Device error: " + e.Caption);
		}
		#endregion
		public event EventHandler<ValueChangedEventArgs<byte>> AddressChanged;

		public async Task EnterBootLoader()
		{
			// Builds a raw frame that is written straight to the processor's CAN port. It bypasses
			// both command sets and waits for no reply.
			var data = new CanData(CanKernelCommandIds.EnableDfu, 0xFF, CanData.HM800HostAddress, Address, new byte[] { 0x01 });
			await PerformIo(() => { CommandProcessor.CanPort.Write(data); return Task.CompletedTask; });
		}

		/// <summary>
		/// All device I/O goes through here. If EnableAsync or the action throws, the error is
		/// logged and rethrown unchanged, and the finally block still runs.
		/// </summary>
		protected async Task PerformIo(Func<Task> action)
		{
			try
			{
				await _commandProcessor.EnableAsync();
				await action();
			}
			catch (Exception ex)
			{
				_logger.Error("Error during IO.", ex);
				throw;
			}
			finally
			{
				// Ensure command processor is disabled
				if (_commandProcessor.IsEnabled)
				{
					// The processor is disabled only when it is enabled, which covers a failed
					// EnableAsync that left it disabled.
					_commandProcessor.Disable();
				}
			}
		}
		
		//Private methods that raise events on behalf of ModuleCommand's:
		void HandleFirmwareUpdateProgress(object sender, FirmwareUpdateProgressEventArgs e)
		{
			// Re-raises the firmware command set's progress with this module as the sender, so
			// listeners never see the inner command object.
			this.FirmwareUpdateProgressChanged?.Invoke(this, e);
		}
		public void ProcessCanError(CanErrorReceivedEventArgs canErrorReceivedEventArgs)
		{
			_logger.Info($"Can error received: {canErrorReceivedEventArgs.Error}.");
		}
	}
}
