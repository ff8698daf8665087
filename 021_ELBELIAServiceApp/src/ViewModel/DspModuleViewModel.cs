/*
 * Binds a DSP module's grain gage type and its module and chassis coefficients to editable
 * settings, loading them from the device and writing back only the ones the user changed. Refresh
 * reads all three after the base refresh unless the module is in its boot loader, and assigning
 * them through the properties marks each as saved. Save runs the base save first, then stores each
 * changed setting and marks it saved. The first OnLoad starts a refresh in the background, and
 * backup, restore and factory reset each go through PerformIo with a failure message.
 */
using GalaSoft.MvvmLight.Command;
using ELBELIA.Devices.VCG;
using ELBELIA.ServiceApp.Interfaces;
using Microsoft.Win32;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;

namespace ELBELIA.ServiceApp.ViewModel
{
    public class DspModuleViewModel : ModuleViewModel
    {
        /// <summary>
        /// Set at the end of each Refresh, boot-loader refreshes included; while it is false, every
        /// OnLoad starts another refresh.
        /// </summary>
        private bool _hasRefreshed;

        public DspModuleViewModel(IDspInterface module, IViewHelper viewHelper, OpenFileDialog firmwareDialog, ELBELIA.Devices.IDeviceLogger logger)
            : base(module, viewHelper, firmwareDialog, logger)
        {
            GrainGageTypeViewModel = RegisterSettingViewModel(new EnumInputViewModel<GrainGageType>("GrainGage Type", GrainGageType.Classic));
            ModuleCoefficientsViewModel = RegisterSettingViewModel(new ModuleCoefficientsInputViewModel("Module Coefficients", ModuleCoefficients.Default));
            ChassisCoefficientsViewModel = RegisterSettingViewModel(new ChassisCoefficientsInputViewModel("Chassis Coefficients", ChassisCoefficients.Default));

            BackupSettingsCommand = new RelayCommand(ExecuteBackupSettings);
            FactoryResetCommand = new RelayCommand(ExecuteFactoryReset);
            RestoreSettingsCommand = new RelayCommand(ExecuteRestoreSettings);

            Module = module;
        }

        public EnumInputViewModel<GrainGageType> GrainGageTypeViewModel { get; }
        public ModuleCoefficientsInputViewModel ModuleCoefficientsViewModel { get; }
        public ChassisCoefficientsInputViewModel ChassisCoefficientsViewModel { get; }

        public IDspInterface Module { get; }

        public ICommand BackupSettingsCommand { get; }
        public ICommand FactoryResetCommand { get; }
        public ICommand RestoreSettingsCommand { get; }

        /// <summary>
        /// The getter returns the edited value, while the setter goes through UpdateSaved so both
        /// the edited and the saved value take the new one and HasChanges becomes false; Refresh
        /// uses it for values read from the device.
        /// </summary>
        public ChassisCoefficients ChassisCoefficients
        {
            get { return ChassisCoefficientsViewModel.Value; }
            set { ChassisCoefficientsViewModel.UpdateSaved(value); }
        }

        public ModuleCoefficients ModuleCoefficients
        {
            get { return ModuleCoefficientsViewModel.Value; }
            set { ModuleCoefficientsViewModel.UpdateSaved(value); }
        }

        public GrainGageType GrainGageType
        {
            get { return GrainGageTypeViewModel.Value;  }
            set { GrainGageTypeViewModel.UpdateSaved(value); }
        }

        protected override async Task Refresh(bool full)
        {
            await base.Refresh(full);

            if (!InBootLoader)
            {
                ChassisCoefficients = await Module.RetrieveChassisCoefficients();
                ModuleCoefficients = await Module.RetrieveModuleCoefficients();
                GrainGageType = await Module.RetrieveGrainGageType();
            }

            _hasRefreshed = true;
        }

        protected override async Task Save()
        {
            await base.Save();

            // Each setting is stored and then marked saved; if a store throws, the method stops
            // there, so that setting and any later changed one keep HasChanges true.
            if (GrainGageTypeViewModel.HasChanges)
            {
                await Module.SetGrainGageType(GrainGageType);
                GrainGageTypeViewModel.UpdateSaved();
            }

            if (ChassisCoefficientsViewModel.HasChanges)
            {
                await Module.StoreChassisCoefficients(ChassisCoefficients);
                ChassisCoefficientsViewModel.UpdateSaved();
            }

            if (ModuleCoefficientsViewModel.HasChanges)
            {
                await Module.StoreModuleCoefficients(ModuleCoefficients);
                ModuleCoefficientsViewModel.UpdateSaved();
            }
        }

        private async void ExecuteFactoryReset()
        {
            await PerformIo("Failed to perform factory reset.", async () =>
            {
                await Module.FactoryReset();
            });
        }

        private async void ExecuteBackupSettings()
        {
            var dialog = new SaveFileDialog
            {
                Filter = "XML Files|*.xml|All Files|*.*",
            };

            // ShowDialog returns false or null when the user cancels, and only true continues.
            if (dialog.ShowDialog() != true)
            {
                return;
            }

            await PerformIo("Failed to backup settings.", async () =>
            {
                // FileMode.Create overwrites an existing file; the stream is closed once
                // BackupSettings completes.
                using (var stream = File.Open(dialog.FileName, FileMode.Create))
                {
                    await Module.BackupSettings(stream);
                }
            });
        }

        private async void ExecuteRestoreSettings()
        {
            var dialog = new OpenFileDialog
            {
                Filter = "XML Files|*.xml|All Files|*.*",
            };

            if (dialog.ShowDialog() != true)
            {
                return;
            }

            await PerformIo("Failed to restore settings.", async () =>
            {
                // FileMode.Open fails if the chosen file no longer exists.
                using (var stream = File.Open(dialog.FileName, FileMode.Open))
                {
                    await Module.RestoreSettings(stream);
                }
            });
        }

        public override void OnLoad()
        {
            base.OnLoad();

            if (!_hasRefreshed)
            {
                // Runs on the thread pool and is not awaited, so OnLoad returns before the device
                // is read.
                Task.Run(() => ExecuteRefresh(false));
            }
        }
    }
}
