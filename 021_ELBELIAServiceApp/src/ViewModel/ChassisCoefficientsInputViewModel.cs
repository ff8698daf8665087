/*
 * Exposes the eight coefficients of a ChassisCoefficients value as separately bindable double
 * properties, each of which writes into ValueInternal and then calls InvalidateValue. The
 * InvalidateValue override adds a change notification for IsUncalibrated. IsUncalibrated is true
 * while Value equals ChassisCoefficients.Default, and it also decides whether ResetCommand can
 * run. Resetting assigns the default value and re-raises all eight coefficient notifications so
 * bound fields read it again.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace ELBELIA.ServiceApp.ViewModel;

public class ChassisCoefficientsInputViewModel : InputViewModelBase<ChassisCoefficients>
{
    public ChassisCoefficientsInputViewModel(string name, ChassisCoefficients savedValue, Predicate<ChassisCoefficients>? validator = null) : base(name, savedValue, validator)
    {
        // The reset command can only execute while Value differs from ChassisCoefficients.Default.
        ResetCommand = new RelayCommand(ExecuteReset, () => !IsUncalibrated);
    }

    /// <summary>
    /// Compares against the default instance with ==, so the result depends on how
    /// ChassisCoefficients defines equality.
    /// </summary>
    public bool IsUncalibrated => Value == ChassisCoefficients.Default;

    public RelayCommand ResetCommand { get; }

    public double Ap
    {
        get => Value.Ap;
        set
        {
            // Each coefficient setter keeps the same order: write into ValueInternal, notify the
            // coefficient itself, then call InvalidateValue, whose override here also refreshes
            // IsUncalibrated.
            ValueInternal.Ap = value;
            RaisePropertyChanged(nameof(Ap));
            InvalidateValue();
        }
    }

    public double Bp
    {
        get => Value.Bp;
        set
        {
            ValueInternal.Bp = value;
            RaisePropertyChanged(nameof(Bp));
            InvalidateValue();
        }
    }

    public double Cp
    {
        get => Value.Cp;
        set
        {
            ValueInternal.Cp = value;
            RaisePropertyChanged(nameof(Cp));
            InvalidateValue();
        }
    }

    public double Dp
    {
        get => Value.Dp;
        set
        {
            ValueInternal.Dp = value;
            RaisePropertyChanged(nameof(Dp));
            InvalidateValue();
        }
    }

    public double At
    {
        get => Value.At;
        set
        {
            ValueInternal.At = value;
            RaisePropertyChanged(nameof(At));
            InvalidateValue();
        }
    }

    public double Bt
    {
        get => Value.Bt;
        set
        {
            ValueInternal.Bt = value;
            RaisePropertyChanged(nameof(Bt));
            InvalidateValue();
        }
    }

    public double Ct
    {
        get => Value.Ct;
        set
        {
            ValueInternal.Ct = value;
            RaisePropertyChanged(nameof(Ct));
            InvalidateValue();
        }
    }

    public double Dt
    {
        get => Value.Dt;
        set
        {
            ValueInternal.Dt = value;
            RaisePropertyChanged(nameof(Dt));
            InvalidateValue();
        }
    }

    private void ExecuteReset()
    {
        // Only Value is replaced here, so the eight coefficient properties, which all read through
        // Value, are announced one by one for bound views to pick up the defaults.
        Value = ChassisCoefficients.Default;
        RaisePropertyChanged(nameof(Ap));
        RaisePropertyChanged(nameof(Bp));
        RaisePropertyChanged(nameof(Cp));
        RaisePropertyChanged(nameof(Dp));
        RaisePropertyChanged(nameof(At));
        RaisePropertyChanged(nameof(Bt));
        RaisePropertyChanged(nameof(Ct));
        RaisePropertyChanged(nameof(Dt));
    }

    protected override void InvalidateValue()
    {
        // The base handling runs first, so IsUncalibrated is announced only after the base class
        // has processed the edited value.
        base.InvalidateValue();
        RaisePropertyChanged(nameof(IsUncalibrated));
    }
}
