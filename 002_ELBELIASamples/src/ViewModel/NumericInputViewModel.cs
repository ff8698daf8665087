/*
 * Integer input with min, max and step bounds. Increment and decrement clamp to the range, and
 * validation accepts only values on the step grid counted from MinValue.
 */
using System;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;

namespace ELBELIA.Samples.ViewModel
{
    public class NumericInputViewModel : InputViewModelBase<int>
    {
        public NumericInputViewModel( string name, int savedValue ) : base( name, savedValue )
        {
            DecrementCommand = new RelayCommand( Decrement,() => Value > MinValue );
            IncrementCommand = new RelayCommand( Increment,() => Value < MaxValue );

            Validator = Validate;
        }

        public ICommand DecrementCommand { get; }
        public ICommand IncrementCommand { get; }

        public int MaxValue { get; set; } = int.MaxValue;
        public int MinValue { get; set; }
        public int Step { get; set; } = 1;

        public void Decrement()
        {
            // For example, with Min 48, Max 56, Step 8 and Value 48, Decrement stays at 48, and
            // IncrementCommand's check disables at 56.
            Value = Math.Max( MinValue, Math.Min( MaxValue, Value - Step ) );
        }

        public void Increment()
        {
            Value = Math.Max( MinValue, Math.Min( MaxValue, Value + Step ) );
        }

        private bool Validate( int value )
        {
            // For example, with Min 48 and Step 8, 52 fails because (52-48)%8 is 4, while 56
            // passes.
            return (value >= MinValue) && (value <= MaxValue) && ((value - MinValue) % Step == 0);
        }
    }
}
