/*
 * Edits three settings of a DSP module (grain gage type, module coefficients and chassis
 * coefficients) on top of the shared module screen, and runs backup, restore and factory reset.
 * Refresh reads the settings from the device into the editors as saved values. Save writes back
 * only the editors that have pending changes. The first OnLoad starts a refresh, and the typed
 * properties forward to the editors, so device reads and user edits share one value and one saved
 * copy per setting.
 */
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using ELBELIA.Devices;
using ELBELIA.Devices.VCG;
using ELBELIA.HM800.Administration;
using ELBELIA.Samples.Interfaces;
using Ninject;
using Ninject.Parameters;
using JS.Common;
using JS.Common.Core;
using Microsoft.Win32;

namespace ELBELIA.Samples.ViewModel
{
	public class DspModuleViewModel : ModuleViewModel
	{
		private bool _hasRefreshed;

		public DspModuleViewModel(
			IDspInterface module,
			IViewHelper viewHelper,
			OpenFileDialog firmwareDialog,
			IDeviceLogger logger)
			: base(module, viewHelper, firmwareDialog, logger)
		{
			// These defaults only fill the editors until Refresh reads the device's values.
			GrainGageTypeViewModel = RegisterSettingViewModel(new EnumInputViewModel<GrainGageType>(
				"GrainGage Type",
				GrainGageType.Classic));

			ModuleCoefficientsViewModel = RegisterSettingViewModel(new ModuleCoefficientsInputViewModel(
				"Module Coefficients",
				Samples.ModuleCoefficients.Default));
			ChassisCoefficientsViewModel = RegisterSettingViewModel(new ChassisCoefficientsInputViewModel(
				"Chassis Coefficients",
				Samples.ChassisCoefficients.Default));

			BackupSettingsCommand = new RelayCommand(ExecuteBackupSettings);
			FactoryResetCommand = new RelayCommand(ExecuteFactoryReset);
			RestoreSettingsCommand = new RelayCommand(ExecuteRestoreSettings);

			Module = module;
		}

		public IDspInterface Module { get; }

		public EnumInputViewModel<GrainGageType> GrainGageTypeViewModel { get; }

		public ModuleCoefficientsInputViewModel ModuleCoefficientsViewModel { get; }

		public ChassisCoefficientsInputViewModel ChassisCoefficientsViewModel { get; }

		public ICommand BackupSettingsCommand { get; }

		public ICommand FactoryResetCommand { get; }

		public ICommand RestoreSettingsCommand { get; }

		/// <summary>
		/// The setter goes through UpdateSaved(value), so a value assigned here, as Refresh does,
		/// counts as already saved rather than as a user edit.
		/// </summary>
		public ChassisCoefficients ChassisCoefficients
		{
			get => ChassisCoefficientsViewModel.Value;
			set => ChassisCoefficientsViewModel.UpdateSaved(value);
		}

		public ModuleCoefficients ModuleCoefficients
		{
			get => ModuleCoefficientsViewModel.Value;
			set => ModuleCoefficientsViewModel.UpdateSaved(value);
		}

		public GrainGageType GrainGageType
		{
			get => GrainGageTypeViewModel.Value;
			set => GrainGageTypeViewModel.UpdateSaved(value);
		}

		protected override async Task Refresh(bool full)
		{
			await base.Refresh(full);

			// In the boot loader nothing is read, but _hasRefreshed is still set so OnLoad will
			// not start another refresh.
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

			// UpdateSaved() runs only after the device call returns, so if a store throws, that
			// edit stays pending and the settings after it are not written.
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
			await PerformIo("Failed to perform factory reset.", async () => await Module.FactoryReset());
		}

		private async void ExecuteBackupSettings()
		{
			var dialog = new SaveFileDialog { Filter = "XML Files|*.xml|All Files|*.*" };

			// ShowDialog gives false or null when no file was chosen, and either ends the command
			// before any device call.
			if (!(dialog.ShowDialog() ?? false))
				return;

			await PerformIo("Failed to backup settings.", async () =>
			{
				// FileMode.Create replaces an existing file, and the stream is closed whether the
				// backup finishes or throws.
				using (var stream = File.Open(dialog.FileName, FileMode.Create))
					await Module.BackupSettings(stream);
			});
		}

		private async void ExecuteRestoreSettings()
		{
			var dialog = new OpenFileDialog { Filter = "XML Files|*.xml|All Files|*.*" };

			if (!(dialog.ShowDialog() ?? false))
				return;

			await PerformIo("Failed to restore settings.", async () =>
			{
				// FileMode.Open throws if the file is missing, and that happens inside PerformIo
				// just like the device call.
				using (var stream = File.Open(dialog.FileName, FileMode.Open))
					await Module.RestoreSettings(stream);
			});
		}

		public override void OnLoad()
		{
			base.OnLoad();

			// Only the first load starts a non-full refresh, on the thread pool and not awaited,
			// so OnLoad returns at once.
			if (!_hasRefreshed)
				Task.Run(() => ExecuteRefresh(false));
		}
	}
}
