/*
 * Keeps the list of detected modules for a view and drives firmware updates and bootloader entry
 * for them. DetectAsync clears the list and lets ModuleDetection report each module through
 * HandleModuleDetected, which inserts it in address order on the UI thread. It then replaces the
 * list with the returned array and warns about address conflicts. UpdateAll picks one firmware
 * file per module, either the chosen file or a same-version file beside it, and starts each update
 * on a background task. ForceBootLoader sends one EnableDfu CAN frame and then re-runs detection.
 * OnLoad supplies the ViewHelper that detection and OpenModule use, so it must run before them.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace ELBELIA.ServiceApp.ViewModel
{
	using global::ELBELIA.Devices;
	using global::ELBELIA.Devices.HM800;
	using global::ELBELIA.Devices.HM800.Modules;
	using global::ELBELIA.Devices.VCG;
	using ELBELIA.ServiceApp.Interfaces;
	using log4net;
	using Microsoft.Scripting.Utils;
	using Microsoft.Win32;
	using Mvvm.Overlay.Notification;
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.IO;
	using System.Linq;
	using System.Threading.Tasks;
	using System.Windows;
	using System.Windows.Input;

	public class SampleViewModel : ViewModelBase, IDisposable
	{
		/// <summary>
		/// One dialog instance is reused for every update-all run and is also handed to
		/// ModuleDetection, so its filter and last chosen file are shared.
		/// </summary>
		private readonly OpenFileDialog _firmwareDialog;

		private ObservableCollection<ModuleViewModel> _modules;

		/// <summary>
		/// Guarded by _refreshLock, this flag lets only one DetectAsync run at a time; a second
		/// call while one is running returns at once.
		/// </summary>
		private bool _refreshBusy;
		private readonly object _refreshLock = new();

		private readonly ICanPortManager _portManager;

		public SampleViewModel(ICanPortManager portManager, IDeviceLogger logger)
		{
			_portManager = portManager;
			_firmwareDialog = new OpenFileDialog
			{
				Filter = "Firmware Files|*.enc"
			};
			Logger = logger;


			Modules = new ObservableCollection<ModuleViewModel>();

			OpenModuleCommand = new RelayCommand<ModuleViewModel>(OpenModule);
			UpdateAllCommand = new RelayCommand(UpdateAll);
			RefreshModulesCommand = new RelayCommand(DetectAsync);
			ForceBootLoaderCommand = new RelayCommand(PromptForceBootLoader);
		}

		public IDeviceLogger Logger { get; }

		public ObservableCollection<ModuleViewModel> Modules
		{
			get => _modules;
			set => Set(ref _modules, value);
		}

		public IViewHelper ViewHelper { get; private set; }

		//========================================================
		// Event Handlers
		//========================================================
		public ICommand UpdateAllCommand { get; }

		private void UpdateAll()
		{
			bool? dialogResult = _firmwareDialog.ShowDialog();
			// Both false and null results are treated as cancel.
			if (!(dialogResult ?? false))
			{
				return;
			}

			string updateFile = _firmwareDialog.FileName;
			HM800Firmware.InfoTag hm800Info = HM800Firmware.ExtractInfo(updateFile);

			string cpuUpdate;
			string rtpUpdate;
			// Up to major version 6, the single selected file is used for both the 0x3X and 0x4X
			// address groups below.
			if (hm800Info.Version.Major <= 6) // Old firmware
			{
				cpuUpdate = updateFile;
				rtpUpdate = updateFile;
			}
			else
			{
				// Newer files must carry product number 1; otherwise the user is warned and no
				// update starts.
				if (hm800Info.ProductNumber != 1)
				{
					UserNotification.SendWarning(
						"Unknown firmware file product code. If you are sure this is the correct firmware file, select the individual module to update.",
						"Unknown Firmware");
					return;
				}
				string directory = Path.GetDirectoryName(updateFile);

				// Get the firmware files in the directory
				Dictionary<string, VCGFirmware.InfoTag> firmwareFiles = Directory.GetFiles(directory, "*.enc")
					.Select(f => (f, VCGFirmware.ExtractInfo(f)))
					.Where(p => p.Item2.Version == hm800Info.Version)
					.ToDictionary(p => p.f, p => p.Item2);

				// From every .enc file in the folder whose version equals the selected one,
				// sub-product 1 serves 0x3X addresses and sub-product 2 serves 0x4X. The first
				// match in dictionary order is taken. With no match, Key is null and those modules
				// end up in missingFirmware.
				cpuUpdate = firmwareFiles.FirstOrDefault(p => p.Value.SubProductNumber == 1).Key;
				rtpUpdate = firmwareFiles.FirstOrDefault(p => p.Value.SubProductNumber == 2).Key;
			}

			List<ModuleViewModel> missingFirmware = new();
			foreach (ModuleViewModel module in Modules.Where(m => m.CanUpdateFirmware))
			{
				string targetFirmware;
				// Masking keeps the high nibble: 0x35 & 0xF0 = 0x30 takes cpuUpdate, 0x42 gives
				// 0x40 and rtpUpdate, and any other group counts as missing.
				switch (module.Address & 0xF0)
				{
					case 0x30:
						targetFirmware = cpuUpdate;
						break;
					case 0x40:
						targetFirmware = rtpUpdate;
						break;
					default:
						targetFirmware = null;
						break;
				}

				if (targetFirmware != null)
				{
#pragma warning disable 4014
					// Updates run unawaited on the thread pool, so UpdateAll returns before any of
					// them finish.
					Task.Run(() => module.UpdateFirmware(updateFile: targetFirmware));
#pragma warning restore 4014
				}
				else
				{
					missingFirmware.Add(module);
				}
			}

			if (missingFirmware.Any())
			{
				// Addresses are shown in hex without padding, so 0x5 appears as 5.
				string conflictMessage = string.Join(", ", missingFirmware.Select(m => m.Address.ToString("X")));

				UserNotification.SendWarning($"Failed to find firmware for one or more modules ({conflictMessage}). " +
					$"Ensure firmware for all modules is in the same directory as the selected file, or update each module individually",
					"Missing Firmware");
			}
		}

		public ICommand RefreshModulesCommand { get; }

		public ICommand ForceBootLoaderCommand { get; }

		private void PromptForceBootLoader()
		{
			// Nothing is sent unless the user picks the Force Bootloader action.
			UserNotification.SendWarning("Do you want to force all connected modules into bootloader mode?", "Force Bootloader",
				UserNotificationAction.ForAction(async () => await ForceBootLoader(), "Force Bootloader"), UserNotificationAction.NoOp("Cancel"));
		}

		private async Task ForceBootLoader()
		{
			using PortHandle portHandle = await _portManager.GetPortAsync();

			CanData setBootLoader = new CanData(CanKernelCommandIds.EnableDfu, 255, CanData.HM800HostAddress, 255, new byte[] { 1 });
			portHandle.Port.Write(setBootLoader);

			// Detection starts 250 ms after the frame is written. The port handle from the using
			// declaration stays held until this method returns, which is after DetectAsync has
			// started.
			await Task.Delay(250);

			DetectAsync();
		}

		public ICommand OpenModuleCommand { get; }

		public void Dispose() { }

		//========================================================
		// Other Methods
		//========================================================

		public void OnLoad(IViewHelper viewHelper)
		{
			ViewHelper = viewHelper;

			DetectAsync();
		}

		/// <summary>
		/// Being async void, callers such as the relay commands cannot await it; detection failures
		/// are caught and reported below rather than thrown.
		/// </summary>
		public async void DetectAsync()
		{
			lock (_refreshLock)
			{
				if (_refreshBusy)
				{
					return;
				}
				_refreshBusy = true;
			}

			try
			{
				// If any module is busy the refresh is refused; the return still passes through
				// finally, so the busy flag is cleared.
				foreach (var module in Modules)
				{
					if (module.IsBusy)
					{
						UserNotification.SendWarning("Cannot refresh module list while module is busy.", $"{module.DisplayName} is Busy");
						return;
					}
				}

				// Clearing first lets HandleModuleDetected insert modules as they are found. The
				// list is then cleared again and refilled from the returned array, which becomes
				// the final content.
				Modules.Clear();

				ModuleViewModel[] updatedModules = await
					ModuleDetection.DetectModulesAsync(_portManager, HandleModuleDetected, ViewHelper, _firmwareDialog, Logger);

				// Remove old and insert update
				Modules.Clear();
				Modules.AddRange(updatedModules.ToList());

				// Warn about address conflicts
				string[] conflictAddresses = Modules.Where(m => m.AddressConflict).Select(m => m.Address.ToString("X2")).ToArray();
				// Only modules flagged AddressConflict are listed, each as two hex digits, so 0x3
				// becomes 03.
				if (conflictAddresses.Any())
				{
					UserNotification.SendWarning(
						$"Multiple modules were detected at the following address(es): {string.Join(", ", conflictAddresses)}. " +
						"Please correct this by unplugging one of the conflicting modules and updating the Node ID of the remaining module. " +
						"Failing to do this may cause unexpected behavior.", "Node ID Conflict");
				}

				// Asks WPF to re-evaluate CanExecute on commands now that the module list has
				// changed.
				CommandManager.InvalidateRequerySuggested();
				return;

			}
			catch (Exception ex)
			{
				// Any failure is logged and shown to the user instead of propagating.
				Logger.WarnFormatted("Module detection failed: {0}", ex);
				UserNotification.SendError(ex.Message, "Module Detection Failed");
			}
			finally
			{
				lock (_refreshLock)
				{
					_refreshBusy = false;
				}
			}
		}

		private void HandleModuleDetected(ModuleViewModel viewModel)
		{
			// The ObservableCollection is changed through InvokeOnUI so bound views see the change
			// on the UI thread.
			Application.Current.InvokeOnUI(() =>
			{
				// Insert sorted by address
				int position = Modules.Select((m, i) => new { m, i })
					.Aggregate(0, (index, mod) => viewModel.Address > mod.m.Address ? mod.i + 1 : index);
				// The position ends one past the last module with a lower address. For example,
				// addresses 0x10, 0x30, 0x50 plus a new 0x40 give position 2, and an equal address
				// goes before the existing one.
				Modules.Insert(position, viewModel);
			});

#pragma warning disable 4014
			// The module's own refresh runs unawaited, so detection does not wait for it.
			Task.Run(() =>
			{
				viewModel.ExecuteRefresh(refresh: false);
			});
#pragma warning restore 4014
		}

		private void OpenModule(ModuleViewModel module)
		{
			// A module that is updating firmware or sitting in the bootloader cannot be opened,
			// and the command then does nothing.
			if (module.FirmwareUpdateInProgress || module.InBootLoader)
			{
				return;
			}

			ViewHelper.LoadView(module);
		}
	}
}
