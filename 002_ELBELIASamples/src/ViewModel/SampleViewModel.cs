/*
 * Drives the module list: detects modules on the CAN port, keeps them sorted by address, opens a
 * module's view, forces all modules into bootloader mode and updates firmware on every updatable
 * module from one chosen file. DetectAsync is the hub: it runs on load, from the refresh command
 * and after a bootloader force, and a lock-guarded busy flag stops runs from overlapping. During
 * detection each found module is inserted in address order and refreshed in the background, then
 * the list is replaced with the final detection result. Firmware updates start per module on the
 * thread pool and run independently.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using ELBELIA.Devices;
using ELBELIA.Devices.HM800.Modules;
using ELBELIA.Devices.VCG;
using ELBELIA.Samples.Interfaces;
using JS.Common;
using Microsoft.Scripting.Utils;
using Microsoft.Win32;
using Mvvm.Overlay.Notification;
using Ninject;

namespace ELBELIA.Samples.ViewModel
{
    public class SampleViewModel : ViewModelBase, IDisposable
    {
        private readonly OpenFileDialog _firmwareDialog;
        private readonly ICanPortManager _portManager;
        private ObservableCollection<ModuleViewModel> _modules;
        private bool _refreshBusy;
        /// <summary>
        /// Guards _refreshBusy so that two detection runs starting together cannot both pass the
        /// check.
        /// </summary>
        private readonly object _refreshLock = new object();


        public SampleViewModel(ICanPortManager portManager, IDeviceLogger logger)
        {
            _portManager = portManager;
            // Used by UpdateAll and also handed to module detection; it offers only .enc files.
            _firmwareDialog = new OpenFileDialog {Filter = "Firmware Files|*.enc"};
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
        
        
        #region Update All Logic

        public ICommand UpdateAllCommand { get; }
        
        public ICommand RefreshModulesCommand { get; }

        public ICommand ForceBootLoaderCommand { get; }
        
        public ICommand OpenModuleCommand { get; }

        private void UpdateAll()
        {
            var dialogResult = _firmwareDialog.ShowDialog();
            if (!dialogResult.GetValueOrDefault())
                return;
            
            var file = _firmwareDialog.FileName;
            var tag = HM800Firmware.ExtractInfo(file);

            string balancerFile;
            string bmsFile;
            
            // A package with major version 6 or lower is used as the one file for every module
            // type.
            if (tag.Version.Major <= 6)
            {
                // Assumes an HM800 based package, loads specififed file for all
                balancerFile = file;
                bmsFile = file;
            }
            else
            {
                // Newer packages must carry product number 0x01; anything else aborts with a
                // warning before any module is touched.
                if (tag.ProductNumber != 0x01)
                {
                    UserNotification.SendWarning("Unknown firmware file product code. If you are sure this is the correct firmware file, select the individual module to update.",
                        "Unknown Firmware");
                    
                    return;
                }
                
                // Collects every .enc file in the selected file's folder whose version exactly
                // equals the chosen one, keyed by its path.
                var candidates = (from f in Directory.GetFiles(Path.GetDirectoryName(file), "*.enc")
                                  select (f, VCGFirmware.ExtractInfo(f)))
                                  .Where(p => p.Item2.Version == tag.Version)
                                  .ToDictionary(p => p.Item1, p => p.Item2);

                // SubProductNumber 1 selects the balancer file and 2 selects the BMS file; if no
                // candidate matches, the result is null and those modules are reported as missing
                // below.
                balancerFile = (from p in candidates where p.Value.SubProductNumber == 1 select p.Key).FirstOrDefault();
                bmsFile = (from p in candidates where p.Value.SubProductNumber == 2 select p.Key).FirstOrDefault();
            }

            var notFoundCollector = new List<ModuleViewModel>();
            foreach (var module in Modules.Where(m => m.CanUpdateFirmware))
            {
                string targetFirmware;
                // The high nibble of the address picks the file: 0x35 & 0xF0 = 0x30 gives the
                // balancer file, 0x42 gives 0x40 and the BMS file, and any other range gets none.
                switch (module.Address & 0xF0)
                {
                    case 0x30:
                        targetFirmware = balancerFile;
                        break;
                    case 0x40:
                        targetFirmware = bmsFile;
                        break;
                    default:
                        targetFirmware = null;
                        break;
                }

                if (targetFirmware != null)
                {
                    // Each update runs on its own thread-pool task, so UpdateAll returns before
                    // any update finishes.
                    Task.Run(() => module.UpdateFirmware(targetFirmware));
                }
                else
                {
                    notFoundCollector.Add(module);
                }
            }

            if (notFoundCollector.Any())
            {
                // Addresses are listed in hex, for example "30, 41".
                var modules = string.Join(", ", from m in notFoundCollector select m.Address.ToString("X"));
                UserNotification.SendWarning($"Failed to find firmware for one or more modules ({modules}). Ensure firmware for all modules is in the same directory as the selected file, or update each module individually", "Missing Firmware");
            }
        }
        
        
        private void PromptForceBootLoader()
        {
            // The force runs only if the user picks the confirm action; Cancel does nothing.
            UserNotification.SendWarning("Do you want to force all connected modules into bootloader mode?", "Force Bootloader",
                UserNotificationAction.ForAction(async () => await ForceBootLoader(), "Force Bootloader"),
                UserNotificationAction.NoOp("Cancel"));
        }

        private async Task ForceBootLoader()
        {
            // The port handle is held for the write and the wait, and is disposed when the using
            // block ends.
            using (var portHandle = await _portManager.GetPortAsync())
            {
                var data = new CanData(canId: 0x3,
                                        receiver: 0xFF,
                                        subIndex: 0x00,
                                        sender: 0xFF,
                                        dataBytes: new byte []{ 0x1 });

                portHandle.Port.Write(data);
                // Waits 250 ms after the broadcast before starting a new detection.
                await Task.Delay(250);

                // DetectAsync is async void and is not awaited, so the using block can end while
                // detection is still running.
                DetectAsync();
            }
        }

        #endregion

        public void OnLoad(IViewHelper viewHelper)
        {
            ViewHelper = viewHelper;
            // ViewHelper must be set before detection, because detection receives it and
            // OpenModule uses it.
            DetectAsync();
        }

        /// <summary>
        /// Callers cannot await this async void method, so every exception is caught inside and
        /// reported to the user instead.
        /// </summary>
        public async void DetectAsync()
        {
            lock (_refreshLock)
            {
                // A call made while a run is in progress returns at once and is not queued.
                if (_refreshBusy)
                    return;

                _refreshBusy = true;
            }

            try
            {
                // If any module is busy, the refresh is refused; the early return still passes
                // through finally, which clears the busy flag.
                foreach (var module in Modules)
                {
                    if (!module.IsBusy) 
                        continue;
                    
                    UserNotification.SendWarning("Cannot refresh module list while module is busy.", $"{module.DisplayName} is Busy");
                    return;
                }
                
                // Cleared first so that HandleModuleDetected inserts modules into an empty list as
                // they are found.
                Modules.Clear();
                var detectedModules = await ModuleDetection.DetectModulesAsync(_portManager, HandleModuleDetected, ViewHelper, _firmwareDialog, Logger);
                // Cleared again and refilled from the returned result, which replaces the
                // incrementally inserted entries with the final list.
                Modules.Clear();
                Modules.AddRange(detectedModules.ToList());

                // Collects, as two-digit hex, the addresses of modules flagged with
                // AddressConflict.
                var duplicates = (from m in Modules where m.AddressConflict select m.Address.ToString("X2")).ToArray();
                if (duplicates.Any())
                {
                    UserNotification.SendWarning($"Multiple modules were detected at the following address(es): {string.Join(", ", duplicates)}. Please correct this by unplugging one of the conflicting modules and updating the Node ID of the remaining module. Failing to do this may cause unexpected behavior.", "Node ID Conflict");
                }

                // Makes WPF re-evaluate CanExecute on its commands now that the module list has
                // changed.
                CommandManager.InvalidateRequerySuggested();
            }
            catch (Exception exc)
            {
                // Handle any issues, need to always free the lock though
                Logger.WarnFormatted("Module detection failed: {0}", exc);
                UserNotification.SendError(exc.Message, "Module Detection Failed");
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
            // Insertion runs on the UI thread. The index is one past the last module with a lower
            // address. With addresses 0x30, 0x32, 0x40 and a new 0x35, the fold gives 1, 2, 2, so
            // the new module goes in at index 2 and the list stays ascending. An equal address
            // goes before the existing entry.
            Application.Current.InvokeOnUI(()
                => Modules.Insert(Modules.Select((m, i) => (m, i)).Aggregate(0, (index, mod)
                    => viewModel.Address > mod.m.Address
                        ? mod.i + 1
                        : index),
                    viewModel));

            // Load module data on a thread pool thread
            Task.Run(() => viewModel.ExecuteRefresh(false));
        }

        private void OpenModule(ModuleViewModel module)
        {
            // A module that is being flashed or is in bootloader mode does not open a view.
            if (module.FirmwareUpdateInProgress || module.InBootLoader) 
                return;
            
            ViewHelper.LoadView(module);
        }

        public void Dispose()
        {
        }
    }
}
