// Stands in for DorneBex.Wpf.Controls.NumericField of the maker's WPF library: a text box bound to a number through NumericOperations.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace DorneBex.Wpf.Controls
{
    public class NumericField : TextBox
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value), typeof(object), typeof(NumericField),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, _) => ((NumericField)d).ShowValue()) { DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });

        public static readonly DependencyProperty OperationsProperty =
            DependencyProperty.Register(nameof(Operations), typeof(NumericOperations), typeof(NumericField), new PropertyMetadata(new UIntOperations(), (d, _) => ((NumericField)d).ShowValue()));

        public object? Value
        {
            get => GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public NumericOperations Operations
        {
            get => (NumericOperations)GetValue(OperationsProperty);
            set => SetValue(OperationsProperty, value);
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            Commit();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Key == Key.Enter) Commit();
        }

        /// <summary>Parses the text; an unreadable text shows the current value again.</summary>
        private void Commit()
        {
            if (Operations.TryParse(Text, CultureInfo.CurrentCulture, out var parsed) && parsed != null)
            {
                Value = Operations.TransformParsedInputToValue(Operations.Clamp(parsed));
            }
            ShowValue();
        }

        private void ShowValue()
        {
            Text = Value == null ? string.Empty : Operations.Format(Operations.ConvertValueToInput(Value), CultureInfo.CurrentCulture);
        }
    }
}
