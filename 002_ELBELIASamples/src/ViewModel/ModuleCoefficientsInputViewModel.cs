/*
 * Edits a ModuleCoefficients value as twelve number fields, Ax to Dz, that a view can bind one by
 * one, plus a reset to the default. Each field setter changes the held value in place and then
 * reruns the base checks. Every recheck also refreshes IsUncalibrated and whether the reset
 * command is enabled.
 */
using GalaSoft.MvvmLight.Command;

namespace ELBELIA.Samples.ViewModel
{
	public class ModuleCoefficientsInputViewModel : InputViewModelBase<ModuleCoefficients>
	{
		public ModuleCoefficientsInputViewModel(
			string name,
			ModuleCoefficients savedValue,
			System.Predicate<ModuleCoefficients> validator = null)
			: base(name, savedValue, validator)
		{
			// Reset is disabled while the value already equals the default.
			ResetCommand = new RelayCommand(ExecuteReset, () => !IsUncalibrated);
		}

		private void ExecuteReset()
		{
			// The Value setter only announces Value, so each field is raised as well, or bound
			// fields would keep showing the old numbers.
			Value = ModuleCoefficients.Default;
			RaisePropertyChanged(nameof(Ax));
			RaisePropertyChanged(nameof(Bx));
			RaisePropertyChanged(nameof(Cx));
			RaisePropertyChanged(nameof(Dx));
			RaisePropertyChanged(nameof(Ay));
			RaisePropertyChanged(nameof(By));
			RaisePropertyChanged(nameof(Cy));
			RaisePropertyChanged(nameof(Dy));
			RaisePropertyChanged(nameof(Az));
			RaisePropertyChanged(nameof(Bz));
			RaisePropertyChanged(nameof(Cz));
			RaisePropertyChanged(nameof(Dz));
		}

		protected override void InvalidateValue()
		{
			base.InvalidateValue();
			RaisePropertyChanged(nameof(IsUncalibrated));
			ResetCommand?.RaiseCanExecuteChanged();
		}

		public bool IsUncalibrated => Value == ModuleCoefficients.Default;

		public RelayCommand ResetCommand { get; }

		/// <summary>
		/// Writing to ValueInternal skips the Value setter, so InvalidateValue is called by hand to
		/// update HasChanges, IsInvalid and the reset command.
		/// </summary>
		public double Ax { get => Value.Ax; set { ValueInternal.Ax = value; RaisePropertyChanged(nameof(Ax)); InvalidateValue(); } }
		public double Bx { get => Value.Bx; set { ValueInternal.Bx = value; RaisePropertyChanged(nameof(Bx)); InvalidateValue(); } }
		public double Cx { get => Value.Cx; set { ValueInternal.Cx = value; RaisePropertyChanged(nameof(Cx)); InvalidateValue(); } }
		public double Dx { get => Value.Dx; set { ValueInternal.Dx = value; RaisePropertyChanged(nameof(Dx)); InvalidateValue(); } }

		public double Ay { get => Value.Ay; set { ValueInternal.Ay = value; RaisePropertyChanged(nameof(Ay)); InvalidateValue(); } }
		public double By { get => Value.By; set { ValueInternal.By = value; RaisePropertyChanged(nameof(By)); InvalidateValue(); } }
		public double Cy { get => Value.Cy; set { ValueInternal.Cy = value; RaisePropertyChanged(nameof(Cy)); InvalidateValue(); } }
		public double Dy { get => Value.Dy; set { ValueInternal.Dy = value; RaisePropertyChanged(nameof(Dy)); InvalidateValue(); } }

		public double Az { get => Value.Az; set { ValueInternal.Az = value; RaisePropertyChanged(nameof(Az)); InvalidateValue(); } }
		public double Bz { get => Value.Bz; set { ValueInternal.Bz = value; RaisePropertyChanged(nameof(Bz)); InvalidateValue(); } }
		public double Cz { get => Value.Cz; set { ValueInternal.Cz = value; RaisePropertyChanged(nameof(Cz)); InvalidateValue(); } }
		public double Dz { get => Value.Dz; set { ValueInternal.Dz = value; RaisePropertyChanged(nameof(Dz)); InvalidateValue(); } }
	}
}
