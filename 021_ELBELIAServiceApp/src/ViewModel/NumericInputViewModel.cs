/*
 * Integer setting with bounded increment and decrement commands and a validator that requires the
 * value to lie within MinValue..MaxValue and on the Step grid counted from MinValue.
 */
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;

namespace ELBELIA.ServiceApp.ViewModel
{
    public class NumericInputViewModel : InputViewModelBase<int>
    {
        public NumericInputViewModel(string name, int savedValue) : base(name, savedValue, null)
        {
            DecrementCommand = new RelayCommand(Decrement, () => Value > MinValue);
            IncrementCommand = new RelayCommand(Increment, () => Value < MaxValue);
            Validator = Validate;
        }

        public ICommand DecrementCommand { get; }

        public ICommand IncrementCommand { get; }

        public int MinValue { get; set; }

        public int MaxValue { get; set; } = int.MaxValue;

        public int Step { get; set; } = 1;

        public void Decrement()
        {
            // Clamped to the range; with 0x30..0x38 and step 8, incrementing 0x30 gives 0x38.
            Value = System.Math.Max(MinValue, System.Math.Min(MaxValue, Value - Step));
        }

        public void Increment()
        {
            Value = System.Math.Max(MinValue, System.Math.Min(MaxValue, Value + Step));
        }

        private bool Validate(int value)
        {
            // With MinValue 0x30 and Step 8, 0x34 fails because (0x34 - 0x30) % 8 is 4.
            return value >= MinValue && value <= MaxValue && (value - MinValue) % Step == 0;
        }
    }
}
