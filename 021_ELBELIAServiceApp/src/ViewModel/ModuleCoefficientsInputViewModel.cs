using GalaSoft.MvvmLight.Command;
using System;

namespace ELBELIA.ServiceApp.ViewModel
{
    /// <summary>
    /// Edits the twelve module coefficients individually and can reset them to the uncalibrated
    /// defaults.
    /// </summary>
    public class ModuleCoefficientsInputViewModel : InputViewModelBase<ModuleCoefficients>
    {
        public ModuleCoefficientsInputViewModel(string name, ModuleCoefficients savedValue, Predicate<ModuleCoefficients> validator = null)
            : base(name, savedValue, validator)
        {
            // Reset is disabled when the coefficients already equal the defaults.
            ResetCommand = new RelayCommand(ExecuteReset, () => !IsUncalibrated);
        }

        public bool IsUncalibrated
        {
            // Equality with ModuleCoefficients.Default stands for an uncalibrated module.
            get { return Value == ModuleCoefficients.Default; }
        }

        public RelayCommand ResetCommand { get; }

        public double Ax
        {
            get { return Value.Ax; }
            set
            {
                // Don't assign to Value, ValueInternal is protected for a reason
                ValueInternal.Ax = value;
                RaisePropertyChanged(nameof(Ax));
                InvalidateValue();
            }
        }

        public double Bx
        {
            get { return Value.Bx; }
            set
            {
                // Don't assign to Value, ValueInternal is protected for a reason
                ValueInternal.Bx = value;
                RaisePropertyChanged(nameof(Bx));
                InvalidateValue();
            }
        }

        public double Cx
        {
            get { return Value.Cx; }
            set
            {
                // Don't assign to Value, ValueInternal is protected for a reason
                ValueInternal.Cx = value;
                RaisePropertyChanged(nameof(Cx));
                InvalidateValue();
            }
        }

        public double Dx
        {
            get { return Value.Dx; }
            set
            {
                // Don't assign to Value, ValueInternal is protected for a reason
                ValueInternal.Dx = value;
                RaisePropertyChanged(nameof(Dx));
                InvalidateValue();
            }
        }

        public double Ay
        {
            get { return Value.Ay;}
            set
            {
                // Don't assign to Value, ValueInternal is protected for a reason
                ValueInternal.Ay = value;
                RaisePropertyChanged(nameof(Ay));
                InvalidateValue();
            }
        }

        public double By
        {
            get { return Value.By; }
            set
            {
                // Don't assign to Value, ValueInternal is protected for a reason
                ValueInternal.By = value;
                RaisePropertyChanged(nameof(By));
                InvalidateValue();
            }
        }

        public double Cy
        {
            get { return Value.Cy; }
            set
            {
                // Don't assign to Value, ValueInternal is protected for a reason
                ValueInternal.Cy = value;
                RaisePropertyChanged(nameof(Cy));
                InvalidateValue();
            }
        }

        public double Dy
        {
            get { return Value.Dy; }
            set
            {
                // Don't assign to Value, ValueInternal is protected for a reason
                ValueInternal.Dy = value;
                RaisePropertyChanged(nameof(Dy));
                InvalidateValue();
            }
        }

        public double Az
        {
            get { return Value.Az; }
            set
            {
                // Don't assign to Value, ValueInternal is protected for a reason
                ValueInternal.Az = value;
                RaisePropertyChanged(nameof(Az));
                InvalidateValue();
            }
        }

        public double Bz
        {
            get { return Value.Bz; }
            set
            {
                // Don't assign to Value, ValueInternal is protected for a reason
                ValueInternal.Bz = value;
                RaisePropertyChanged(nameof(Bz));
                InvalidateValue();
            }
        }

        public double Cz
        {
            get { return Value.Cz; }
            set
            {
                // Don't assign to Value, ValueInternal is protected for a reason
                ValueInternal.Cz = value;
                RaisePropertyChanged(nameof(Cz));
                InvalidateValue();
            }
        }

        public double Dz
        {
            get { return Value.Dz; }
            set
            {
                // Don't assign to Value, ValueInternal is protected for a reason
                ValueInternal.Dz = value;
                RaisePropertyChanged(nameof(Dz));
                InvalidateValue();
            }
        }

        private void ExecuteReset()
        {
            // Setting Value raises only "Value", so each coefficient is raised below for bindings
            // on the individual fields.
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

            // IsUncalibrated depends on Value and must be raised after every edit, and so does
            // the reset button's enabled state.
            RaisePropertyChanged(nameof(IsUncalibrated));
            ResetCommand?.RaiseCanExecuteChanged();
        }
    }
}
