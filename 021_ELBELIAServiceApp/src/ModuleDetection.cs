using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using ELBELIA.Devices;
using ELBELIA.Devices.HM800;
using ELBELIA.Devices.VCG;
using ELBELIA.ServiceApp.Interfaces;
using ELBELIA.ServiceApp.ViewModel;
using Microsoft.Win32;

namespace ELBELIA.ServiceApp
{
	/// <summary>
	/// Finds the modules on the bus by broadcasting two queries and gathering each module's serial,
	/// firmware version, patch version, boot loader state and address conflicts.
	/// </summary>
	public static class ModuleDetection
	{
		public static async Task<ModuleViewModel[]> DetectModulesAsync(ICanPortManager portManager, Action<ModuleViewModel> detectionCallback, IViewHelper viewHelper, OpenFileDialog firmwareDialog, IDeviceLogger logger)
		{
			var detector = new ModuleDetector(portManager, detectionCallback, viewHelper, firmwareDialog, logger);
			return await detector.DetectAsync();
		}

		private class ModuleDetector
		{
			private readonly Action<ModuleViewModel> _detectionCallback;
			private readonly OpenFileDialog _firmwareDialog;
			private readonly IDeviceLogger _logger;
			private readonly Dictionary<byte, ModuleInfo> _modules;
			private readonly AutoResetEventAsync _moduleUpdatedEvent;
			private readonly ICanPortManager _portManager;
			private readonly IViewHelper _viewHelper;
			private readonly object _sync = new object();
			private ICanPort _can;

			public ModuleDetector(ICanPortManager portManager, Action<ModuleViewModel> detectionCallback, IViewHelper viewHelper, OpenFileDialog firmwareDialog, IDeviceLogger logger)
			{
				_logger = logger;
				_firmwareDialog = firmwareDialog;
				_modules = new Dictionary<byte, ModuleInfo>();
				_moduleUpdatedEvent = new AutoResetEventAsync(false);
				_portManager = portManager;
				_detectionCallback = detectionCallback;
				_viewHelper = viewHelper;
			}

			/// <summary>
			/// Holds the shared port for the whole detection, so the port cannot be released while
			/// responses are still arriving.
			/// </summary>
			public async Task<ModuleViewModel[]> DetectAsync(int timeout = 3000)
			{
				try
				{
					using (var canHandle = await _portManager.GetPortAsync())
					{
						_can = canHandle.Port;
						_can.CanDataReceived += ProcessPacket;
						_can.CanErrorReceived += HandleCanError;

						var commands = new[]
						{
							new CanData(CanKernelCommandIds.GetFirmwareBuildNumber, 1, CanData.HM800HostAddress, 0xFF, null),
							new CanData(CanKernelCommandIds.GetSerialNumber, 2, CanData.HM800HostAddress, 0xFF, new byte[] {0xFF})
						};

						foreach (var d in commands)
						{
							// The 250 ms pause after each broadcast gives modules time to answer
							// before the next query is sent.
							_can.Write(d);
							await Task.Delay(250);
						}

						// Now that the device has responded, we need to wait for all of the response packets to come in...
						await AwaitDetectionAsync(timeout);

						// We invoke anything that we haven't yet since we know we've waited for a while...
						List<KeyValuePair<byte, ModuleInfo>> late;
						lock (_sync)
						{
							late = _modules.Where(m => !m.Value.DetectionCallbackInvoked).ToList();
							late.ForEach(p => p.Value.DetectionCallbackInvoked = true);
						}

						foreach (var pair in late)
						{
							// Modules that never sent everything still get a view model once the
							// timeout ends, so none are dropped.
							_logger.Debug(string.Format("Late invoking detection callback for {0:X}.", pair.Value.Address));
							pair.Value.ViewModel = CreateViewModel(pair.Value);
							_detectionCallback?.Invoke(pair.Value.ViewModel);
						}

						// Construct the modules by address order (prevents crappy writing to the registry causing module to appear in different orders
						// on different computers (even though they technically were the same).
						lock (_sync)
						{
							return _modules.Values.OrderBy(m => m.Address).Select(m => m.ViewModel).ToArray();
						}
					}
				}
				catch (Exception ex)
				{
					_logger.Error("Failed to detect modules.", ex);
					throw;
				}
				finally
				{
					// Unsubscribes even on failure, so later traffic on the shared port does not
					// reach this finished detector.
					if (_can != null)
					{
						_can.CanDataReceived -= ProcessPacket;
						_can.CanErrorReceived -= HandleCanError;
						_can = null;
					}
				}
			}

			private void HandleCanError(object sender, CanErrorReceivedEventArgs e)
			{
				// The conflict shows up only as text in the error message, so detection depends on
				// that wording.
				if (e.Error == CanError.InvalidPacket && e.Exception.Message.Contains("Multiple Modules with ID"))
				{
					// error example:
					// Multiple Modules with ID 100 found!  Packet Lost, Packet Type: ReservedPdo2, Sender: 54, Receiver:100, Index:1, Subindex: 0, Payload: Nothing
					lock (_sync)
					{
						var info = GetOrCreateModuleInfo(e.Sender);
						info.AddressConflict = true;
					}
				}
			}

			private async Task AwaitDetectionAsync(int timeout)
			{
				// We need to detect all modules before invoking the detection callback; presumably on the UI thread. 
				// It basically can't handle a new one arriving in the middle of trying to attach its stuff to the UI...
				var timer = Stopwatch.StartNew();
				while (timer.ElapsedMilliseconds < timeout)
				{
					// During the first second the loop keeps waiting even when every known module
					// is complete, since more modules may still answer.
					if (timer.ElapsedMilliseconds >= 1000)
					{
						// We haven't gotten all of the modules.  Once a second we check if we've got the ones
						// we already know about...
						lock (_sync)
						{
							if (_modules.Values.All(m => m.HasAll))
							{
								break;
							}
						}
					}

					// The wait ends on any packet or when the remaining time runs out; Math.Max
					// keeps the wait at least 1 ms.
					await _moduleUpdatedEvent.WaitAsync(TimeSpan.FromMilliseconds(Math.Max(1, timeout - timer.ElapsedMilliseconds)));
				}
			}

			private void ProcessPacket(object sender, CanDataReceivedEventArgs args)
			{
				var address = args.Data.Sender;
				switch (address)
				{
					case 0x32: // our own packets but this used to throw off detection because it detected us.
					case 0x33:
					case 0x3A:
					case 0x3B:
						return;
				}

				if (args.Data.PacketType == PacketType.Tpdo4 && args.Data.Index == 0x80)
				{
					// This is the measurement data packet.
					return;
				}

				if (args.Data.PacketType != PacketType.Tpdo4)
				{
					_logger.Debug(string.Format("Got detect response: {0}.", args.Data));
				}

				ModuleViewModel createdModel = null;
				lock (_sync)
				{
				if (!_modules.ContainsKey(address))
				{
					// The first packet from a new address triggers a read of object 0x3001
					// subindex 2, whose answer supplies the patch version.
					var data = CanData.CreateSdoRequest(false, VCG.Sdo.FirmwareInfoIndex, 2, new byte[0], address);
					_can.Write(data);
				}

				var packet = args.Data;
				var info = GetOrCreateModuleInfo(address);

				// Bit 0x80 is masked off so requests and responses with the same command compare
				// alike, for example 0x8B becomes 0x0B.
				var cmd = (byte) (packet.CommandId & 0x7F);

				// serial number, patch version why not.
				if (cmd == CanKernelCommandIds.GetSerialNumber) // bootloader has a 0xB response for sdo.
				{
					// Bytes equal to 0xFF are dropped as padding before decoding the serial text.
					var serialStringBytes = packet.Data.Where(b => b != 0xFF).ToArray();
                    var serial = Encoding.UTF8.GetString(serialStringBytes, 0, serialStringBytes.Length).Trim('\0').Trim();
					// A second, different serial from the same address means two modules share it.
					if (!string.IsNullOrWhiteSpace(info.SerialNumber) && serial != info.SerialNumber)
					{
						info.AddressConflict = true;
					}

					info.SerialNumber = serial;
				}
				else if (cmd == CanKernelCommandIds.GetFirmwareBuildNumber)
				{
					if (args.Data.Data.Length >= 4) // we get a weird response to this of all 0s (like junk data?)
					{
						info.InBootLoader = false; // otherwise it would respond with a 3 command
						// Byte 0 is not used; bytes 1 and 2 give the major and minor version.
						info.FirmwareVersion = new Version(packet.Data[1], packet.Data[2]);
					}
				}
				else if (args.Data.PacketType == PacketType.SdoResponse && args.Data.Index == VCG.Sdo.FirmwareInfoIndex && args.Data.SubIndex == 2 && args.Data.CommandSpecifier == CanOpenSdoCommandSpecifiers.ReadResponse)
				{
					info.InBootLoader = false;
					info.PatchVersion = args.Data.Data[0];
				}
				else
				{
					if (cmd == 0x03)
					{
						info.InBootLoader = true;
					}
				}

				// The callback runs only once per module, the first time its information is
				// complete.
				if (info.HasAll && info.DetectionCallbackInvoked == false)
				{
					info.ViewModel = CreateViewModel(info);
					info.DetectionCallbackInvoked = true;
					createdModel = info.ViewModel;
				}
				}

				if (createdModel != null)
				{
					_logger.Debug(string.Format("Invoking detection callback for {0:X}.", address));
					_detectionCallback?.Invoke(createdModel);
				}

				_moduleUpdatedEvent.Set();
			}

			private ModuleViewModel CreateViewModel(ModuleInfo info)
			{
				ModuleViewModel model;

				// Addresses from 0x30 to 0x3F get the DSP view model; all others get the standard
				// module view model.
				if ((info.Address & 0xF0) == 0x30)
				{
					var dspModule = new DspInterface(info.Address, _portManager, _logger);
					model = new DspModuleViewModel(dspModule, _viewHelper, _firmwareDialog, _logger);
				}
				else
				{
					var module = new ModuleInterface(info.Address, _portManager, _logger);
					model = new ModuleViewModel(module, _viewHelper, _firmwareDialog, _logger);
				}

				model.AddressConflict = info.AddressConflict;
				model.InBootLoader = info.InBootLoader;
				// The patch version becomes the third part only when a firmware version is known,
				// for example 7.2 with patch 5 becomes 7.2.5.
				model.FirmwareVersion = info.PatchVersion.HasValue && info.FirmwareVersion != null
					? new Version(info.FirmwareVersion.Major, info.FirmwareVersion.Minor, info.PatchVersion.Value)
					: info.FirmwareVersion;
				model.Serial = info.SerialNumber;

				return model;
			}

			private ModuleInfo GetOrCreateModuleInfo(byte address)
			{
				if (!_modules.ContainsKey(address))
				{
					var info = new ModuleInfo(address);
					_modules.Add(address, info);
					return info;
				}

				return _modules[address];
			}

			private class ModuleInfo
			{
				public ModuleInfo(byte address)
				{
					Address = address;
				}

				public byte Address { get; }

				public bool AddressConflict { get; set; }

				public Version FirmwareVersion { get; set; }

				public byte? PatchVersion { get; set; }

				public bool HasAll
				{
					get
					{
						// Without a serial and a firmware version, only a module in the boot loader counts as complete.
						if (string.IsNullOrEmpty(SerialNumber) || FirmwareVersion == null)
						{
							return InBootLoader;
						}

						// Older firmware won't provide us with a patch version or the ability to check if in boot loader,
						// so we just need to be okay here...
						if (FirmwareVersion.Major < 7)
						{
							return true;
						}

						// Otherwise, we need the patch version or the boot loader state.
						return PatchVersion.HasValue || InBootLoader;
					}
				}

				public bool InBootLoader { get; set; }

				public string SerialNumber { get; set; }

				public ModuleViewModel ViewModel { get; set; }

				public bool DetectionCallbackInvoked { get; set; }
			}
		}
	}
}
