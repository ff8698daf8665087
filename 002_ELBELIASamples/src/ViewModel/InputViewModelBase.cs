/*
 * Typed input view-models built on InputViewModelBase<T>. The bool and byte variants only forward
 * a name, a saved value and an optional validator. The chassis variant exposes each of the eight
 * coefficients of its Value as a bindable double. Coefficient setters write through ValueInternal,
 * announce their own property and call InvalidateValue, whose override adds an IsUncalibrated
 * notification. ResetCommand restores the defaults and is enabled only while Value differs from
 * ChassisCoefficients.Default.
 */
using System;

namespace ELBELIA.Samples.ViewModel
{
    public class BoolInputViewModel : InputViewModelBase<bool>
    {
        public BoolInputViewModel( string name, bool savedValue, Predicate<bool> validator = null )
            : base( name, savedValue, validator )
        {
        }
    }

    public class ByteInputViewModel : InputViewModelBase<byte>
    {
        public ByteInputViewModel( string name, byte savedValue, Predicate<byte> validator = null )
            : base( name, savedValue, validator )
        {
        }
    }

    public class ChassisCoefficientsInputViewModel : InputViewModelBase<ChassisCoefficients>
    {
        public ChassisCoefficientsInputViewModel( string name, ChassisCoefficients savedValue, Predicate<ChassisCoefficients> validator = null )
            : base( name, savedValue, validator )
        {
            // The can-execute delegate is evaluated each time it is queried, so the reset is
            // offered only while the coefficients differ from the defaults.
            ResetCommand = new GalaSoft.MvvmLight.Command.RelayCommand( ExecuteReset, () => !IsUncalibrated );
        }

        /// <summary>
        /// Only Value is replaced here, and the coefficient properties have no storage of their
        /// own, so each one is announced by name for bound fields to re-read the default numbers.
        /// </summary>
        private void ExecuteReset()
        {
            Value = ChassisCoefficients.Default;
            RaisePropertyChanged( "Ap" );
            RaisePropertyChanged( "Bp" );
            RaisePropertyChanged( "Cp" );
            RaisePropertyChanged( "Dp" );
            RaisePropertyChanged( "At" );
            RaisePropertyChanged( "Bt" );
            RaisePropertyChanged( "Ct" );
            RaisePropertyChanged( "Dt" );
        }

        /// <summary>
        /// Compares the current Value with the default using the == operator of
        /// ChassisCoefficients; true means a reset has nothing to restore.
        /// </summary>
        public bool IsUncalibrated
        {
            get { return Value == ChassisCoefficients.Default; }
        }

        public GalaSoft.MvvmLight.Command.RelayCommand ResetCommand { get; private set; }

        /// <summary>
        /// All eight coefficient properties follow one pattern: read from Value, write into
        /// ValueInternal, raise their own name, then call InvalidateValue so the base class and
        /// IsUncalibrated react to the edit.
        /// </summary>
        public double Ap
        {
            get { return Value.Ap; }
            set
            {
                ValueInternal.Ap = value;
                RaisePropertyChanged( "Ap" );
                InvalidateValue();
            }
        }

        public double Bp
        {
            get { return Value.Bp; }
            set
            {
                ValueInternal.Bp = value;
                RaisePropertyChanged( "Bp" );
                InvalidateValue();
            }
        }

        public double Cp
        {
            get { return Value.Cp; }
            set
            {
                ValueInternal.Cp = value;
                RaisePropertyChanged( "Cp" );
                InvalidateValue();
            }
        }

        public double Dp
        {
            get { return Value.Dp; }
            set
            {
                ValueInternal.Dp = value;
                RaisePropertyChanged( "Dp" );
                InvalidateValue();
            }
        }

        public double At
        {
            get { return Value.At; }
            set
            {
                ValueInternal.At = value;
                RaisePropertyChanged( "At" );
                InvalidateValue();
            }
        }

        public double Bt
        {
            get { return Value.Bt; }
            set
            {
                ValueInternal.Bt = value;
                RaisePropertyChanged( "Bt" );
                InvalidateValue();
            }
        }

        public double Ct
        {
            get { return Value.Ct; }
            set
            {
                ValueInternal.Ct = value;
                RaisePropertyChanged( "Ct" );
                InvalidateValue();
            }
        }

        public double Dt
        {
            get { return Value.Dt; }
            set
            {
                ValueInternal.Dt = value;
                RaisePropertyChanged( "Dt" );
                InvalidateValue();
            }
        }

        /// <summary>
        /// Runs after every coefficient edit; IsUncalibrated is computed rather than stored, so it
        /// must be announced here for bindings to follow the new numbers.
        /// </summary>
        protected override void InvalidateValue()
        {
            base.InvalidateValue();

            RaisePropertyChanged( "IsUncalibrated" );
        }
    }
}
