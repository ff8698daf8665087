/*
 * Lets the user enter a plot position as an integer physical value while the textbox shows and
 * accepts it in display form. It converts between the two forms through a
 * PhysicalToDisplayConverter built from the current MapInfo. PhysicalValue is the shared state:
 * typing converts the text and stores it, and each change of PhysicalValue either runs
 * CheckStateCommand or validates the value and rewrites the textbox. The increment and decrement
 * buttons step the value with wrap-around and write both the text and the value. CheckState raises
 * ShowError for zero, negative or out-of-bounds values, the handlers also raise it when the
 * converter throws, and changes to the map info or bounds repeat the check.
 */
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Exceptions;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using static ELBELIA.Alta.ViewModels.NoteTaking.TraitDataViewModel;

namespace ELBELIA.Alta.Views
{
    /// <summary>
    /// Interaction logic for PlotPositionInputControl.xaml
    /// </summary>
    public partial class PlotPositionInputControl : UserControl
    {
        /// <summary>
        /// Registered under the name CurrentMapInfo, the name XAML bindings must use, not the
        /// field's name; its callback re-validates the current value.
        /// </summary>
        [LocalizableAttribute(false)]
        public static readonly DependencyProperty MapInfoProperty = DependencyProperty.Register("CurrentMapInfo", typeof(MapInfo), typeof(PlotPositionInputControl), new PropertyMetadata(null, OnMapInfoChanged));
        /// <summary>
        /// Stored only; no callback reacts to it in this class.
        /// </summary>
        [LocalizableAttribute(false)]
        public static readonly DependencyProperty SubmapInfoProperty = DependencyProperty.Register("SubmapInfo", typeof(SubMapInfo), typeof(PlotPositionInputControl), new PropertyMetadata(null));
        /// <summary>
        /// Binds two-way by default, so user edits flow back to the bound source; the default 0 is
        /// counted as an error by CheckState.
        /// </summary>
        [LocalizableAttribute(false)]
        public static readonly DependencyProperty PhysicalValueProperty = DependencyProperty.Register("PhysicalValue", typeof(int), typeof(PlotPositionInputControl), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPhysicalValueChanged));
        [LocalizableAttribute(false)]
        public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register("Description", typeof(string), typeof(PlotPositionInputControl), new PropertyMetadata(null));
        [LocalizableAttribute(false)]
        public static readonly DependencyProperty ShowDescriptionProperty = DependencyProperty.Register("ShowDescription", typeof(bool), typeof(PlotPositionInputControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnShowDescriptionChanged));
        [LocalizableAttribute(false)]
        public static readonly DependencyProperty CheckStateCommandProperty = DependencyProperty.Register("CheckStateCommand", typeof(ICommand), typeof(PlotPositionInputControl), new PropertyMetadata(null));
        [LocalizableAttribute(false)]
        public static readonly DependencyProperty NumberControlHeightProperty = DependencyProperty.Register("NumberControlHeight", typeof(GridLength), typeof(PlotPositionInputControl), new PropertyMetadata(default(GridLength)));
        /// <summary>
        /// Defaults to Range; every other value is handled with the row conversions.
        /// </summary>
        [LocalizableAttribute(false)]
        public static readonly DependencyProperty PositionTypeProperty = DependencyProperty.Register("PositionType", typeof(PlotPositionType), typeof(PlotPositionInputControl), new PropertyMetadata(PlotPositionType.Range));
        /// <summary>
        /// Two-way by default, so the bound owner can read the validation result.
        /// </summary>
        [LocalizableAttribute(false)]
        public static readonly DependencyProperty ShowErrorProperty = DependencyProperty.Register("ShowError", typeof(bool), typeof(PlotPositionInputControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        /// <summary>
        /// With both bounds left at their default 0, every positive value exceeds MaxPhysicalValue,
        /// so no value passes CheckState until the bounds are set.
        /// </summary>
        [LocalizableAttribute(false)]
        public static readonly DependencyProperty MaxPhysicalValueProperty = DependencyProperty.Register("MaxPhysicalValue", typeof(int), typeof(PlotPositionInputControl), new PropertyMetadata(0, OnMaxPhysicalValueChanged));
        [LocalizableAttribute(false)]
        public static readonly DependencyProperty MinPhysicalValueProperty = DependencyProperty.Register("MinPhysicalValue", typeof(int), typeof(PlotPositionInputControl), new PropertyMetadata(0, OnMinPhysicalValueChanged));

        [LocalizableAttribute(false)]
        public static DependencyProperty TextBoxWidthProperty = DependencyProperty.Register("TextBoxWidth", typeof(double), typeof(PlotPositionInputControl), new PropertyMetadata((double)0));

        /// <summary>
        /// Cache for PositionConverter; filled on first use after CurrentMapInfo is set.
        /// </summary>
        private PhysicalToDisplayConverter? _positionConverter;

        public PlotPositionInputControl()
        {
            InitializeComponent();
            // These are local values, so style setters for FontSize or TextBoxWidth will not
            // override them.
            FontSize = 30;
            TextBoxWidth = 60;
            // Every change to the text, including those made by this class itself, goes through
            // OnDisplayValueTextBoxChanged.
            this.NumericTextbox.TextChanged += OnDisplayValueTextBoxChanged;
        }

        public ICommand CheckStateCommand
        {
            get { return (ICommand)GetValue(CheckStateCommandProperty); }
            set { SetValue(CheckStateCommandProperty, value); }
        }

        public MapInfo CurrentMapInfo
        {
            get { return (MapInfo)GetValue(MapInfoProperty); }
            set { SetValue(MapInfoProperty, value); }
        }

        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        public int MaxPhysicalValue
        {
            get { return (int)GetValue(MaxPhysicalValueProperty); }
            set { SetValue(MaxPhysicalValueProperty, value); }
        }

        public int MinPhysicalValue
        {
            get { return (int)GetValue(MinPhysicalValueProperty); }
            set { SetValue(MinPhysicalValueProperty, value); }
        }

        public GridLength NumberControlHeight
        {
            get { return (GridLength)GetValue(NumberControlHeightProperty); }
            set { SetValue(NumberControlHeightProperty, value); }
        }

        public int PhysicalValue
        {
            get { return (int)GetValue(PhysicalValueProperty); }
            set { SetValue(PhysicalValueProperty, value); }
        }

        public PlotPositionType PositionType
        {
            get { return (PlotPositionType)GetValue(PositionTypeProperty); }
            set { SetValue(PositionTypeProperty, value); }
        }

        public bool ShowDescription
        {
            get { return (bool)GetValue(ShowDescriptionProperty); }
            set { SetValue(ShowDescriptionProperty, value); }
        }

        public bool ShowError
        {
            get { return (bool)GetValue(ShowErrorProperty); }
            set { SetValue(ShowErrorProperty, value); }
        }

        public SubMapInfo SubmapInfo
        {
            get { return (SubMapInfo)GetValue(SubmapInfoProperty); }
            set { SetValue(SubmapInfoProperty, value); }
        }

        public double TextBoxWidth
        {
            get { return (double)GetValue(TextBoxWidthProperty); }
            set { SetValue(TextBoxWidthProperty, value); }
        }

        private PhysicalToDisplayConverter? PositionConverter
        {
            get
            {
                // The converter is created once CurrentMapInfo is non-null and that instance is
                // reused afterwards; before then null is returned and callers fall back to plain
                // numbers.
                if (_positionConverter == null && CurrentMapInfo != null)
                {
                    _positionConverter = new PhysicalToDisplayConverter(CurrentMapInfo, null);
                }
                return _positionConverter;
            }
        }

        private static void OnMapInfoChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PlotPositionInputControl? control = d as PlotPositionInputControl;
            // Force re-check of state whenever the map info changes to avoid miscommunication to the user.
            control?.CheckState(control.PhysicalValue);
        }

        private static void OnMaxPhysicalValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PlotPositionInputControl? control = d as PlotPositionInputControl;
            // Force re-check of state whenever the max value changes to avoid miscommunication to the user.
            control?.CheckState(control.PhysicalValue);
        }

        private static void OnMinPhysicalValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PlotPositionInputControl? control = d as PlotPositionInputControl;
            // Force re-check of state whenever the min value changes to avoid miscommunication to the user.
            control?.CheckState(control.PhysicalValue);
        }

        private static void OnPhysicalValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PlotPositionInputControl? control = d as PlotPositionInputControl;
            control?.HandlePhysicalValueChanged(e);
        }

        private static void OnShowDescriptionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PlotPositionInputControl? control = d as PlotPositionInputControl;
            control?.UpdateDescriptionVisibility();
        }

        /// <summary>
        /// Only sets ShowError and never touches the text. Zero and negatives always fail;
        /// otherwise both bounds are inclusive, e.g. with Min 1 and Max 20, 20 passes while 21 and
        /// 0 fail.
        /// </summary>
        private void CheckState(int newValue)
        {
            if (newValue > 0)
            {
                int value = newValue;

                if (value > MaxPhysicalValue || value < MinPhysicalValue)
                {
                    ShowError = true;
                }
                else
                {
                    ShowError = false;
                }
            }
            else
            {
                ShowError = true;
            }
        }

        private void HandlePhysicalValueChanged(DependencyPropertyChangedEventArgs e)
        {
            // When a command is bound, validation is left entirely to it and the textbox text is
            // not rewritten here.
            if (CheckStateCommand != null)
            {
                if (CheckStateCommand.CanExecute(null))
                {
                    CheckStateCommand.Execute(null);
                }
            }
            else
            {
                int value = (int)e.NewValue;

                CheckState(value);

                // Valid values are shown in display form for the current PositionType; invalid
                // values, or any value while no converter exists, are shown as the plain number.
                if (ShowError == false && PositionConverter != null)
                {
                    if (PositionType == PlotPositionType.Range)
                    {
                        // Writing Text re-enters OnDisplayValueTextBoxChanged, which converts
                        // back; when that yields the value just stored it only rechecks state,
                        // ending the cycle.
                        NumericTextbox.Text = PositionConverter.CalculateDisplayRangePosition(value.ToString(CultureInfo.CurrentCulture));
                    }
                    else
                    {
                        NumericTextbox.Text = PositionConverter.CalculateDisplayRowPosition(value.ToString(CultureInfo.CurrentCulture));
                    }
                }
                else
                {
                    NumericTextbox.Text = value.ToString(CultureInfo.CurrentCulture);
                }
            }
        }

        /// <summary>
        /// Steps down by one and wraps to MaxPhysicalValue once the result reaches zero, e.g. with
        /// Max 20 a value of 1 becomes 20. The wrap test is against zero, not MinPhysicalValue.
        /// </summary>
        private void OnDecrementClicked(object sender, RoutedEventArgs e)
        {
            NumericTextbox.Focus();

            int newVal = PhysicalValue - 1;

            try
            {
                if (PositionType == PlotPositionType.Range)
                {
                    if (newVal <= 0)
                    {
                        newVal = MaxPhysicalValue;
                    }
                }
                else
                {
                    if (newVal <= 0)
                    {
                        newVal = MaxPhysicalValue;
                    }
                }

                string newValStr = newVal.ToString(CultureInfo.CurrentCulture);

                // The text is written before PhysicalValue; the resulting TextChanged converts it
                // back and may already store the value, which makes the later assignment a no-op.
                NumericTextbox.Text = PositionConverter != null ? PositionType == PlotPositionType.Range ? PositionConverter.CalculateDisplayRangePosition(newValStr) : PositionConverter.CalculateDisplayRowPosition(newValStr) : newValStr;

                PhysicalValue = newVal;
            }
            catch (PlotPositionRangeException)
            {
                ShowError = true;
            }
            catch (PlotPositionRowException)
            {
                ShowError = true;
            }
            catch (NullReferenceException)
            {
                ShowError = true;
            }
        }

        /// <summary>
        /// Turns the typed display text into a physical value. Empty text, or no converter yet,
        /// leaves PhysicalValue and ShowError untouched.
        /// </summary>
        private void OnDisplayValueTextBoxChanged(object sender, TextChangedEventArgs e)
        {
            string newVal = NumericTextbox.Text;

            if (String.IsNullOrEmpty(newVal) == false && PositionConverter != null)
            {
                try
                {
                    int physicalValue;
                    if (PositionType == PlotPositionType.Range)
                    {
                        physicalValue = PositionConverter.CalculatePhysicalRangePosition(newVal);
                    }
                    else
                    {
                        physicalValue = PositionConverter.CalculatePhysicalRowPosition(newVal);
                    }
                    // The property callback fires only on a real change, so an unchanged value is
                    // rechecked here directly, e.g. when HandlePhysicalValueChanged rewrites the
                    // text for the value it just stored.
                    if(PhysicalValue != physicalValue)
                    {
                        PhysicalValue = physicalValue;
                    }
                    else
                    {
                        CheckState(PhysicalValue);
                    }
                    
                }
                catch (PlotPositionRangeException)
                {
                    ShowError = true;
                }
                catch (PlotPositionRowException)
                {
                    ShowError = true;
                }
            }
        }

        /// <summary>
        /// Steps up by one and wraps to MinPhysicalValue past MaxPhysicalValue, e.g. with Min 1 and
        /// Max 20 a value of 20 becomes 1; text and value are written in the same order as in the
        /// decrement handler.
        /// </summary>
        private void OnIncrementClicked(object sender, RoutedEventArgs e)
        {
            NumericTextbox.Focus();

            int newVal = PhysicalValue + 1;

            try
            {
                if (PositionType == PlotPositionType.Range)
                {
                    if (newVal > MaxPhysicalValue)
                    {
                        newVal = MinPhysicalValue;
                    }
                }
                else
                {
                    if (newVal > MaxPhysicalValue)
                    {
                        newVal = MinPhysicalValue;
                    }
                }

                string newValStr = newVal.ToString(CultureInfo.CurrentCulture);

                NumericTextbox.Text = PositionConverter != null ? PositionType == PlotPositionType.Range ? PositionConverter.CalculateDisplayRangePosition(newValStr) : PositionConverter.CalculateDisplayRowPosition(newValStr) : newValStr;

                PhysicalValue = newVal;
            }
            catch (PlotPositionRangeException)
            {
                ShowError = true;
            }
            catch (PlotPositionRowException)
            {
                ShowError = true;
            }
            catch (NullReferenceException)
            {
                ShowError = true;
            }
        }

        [LocalizableAttribute(false)]
        private void TextBoxPreviewTextInput(object sender, TextCompositionEventArgs e)
        {

            // tb is the event source, while the '-' and 'x' checks below read NumericTextbox.
            TextBox tb = (TextBox)e.Source;

            // Stop from inputing non numeric chars.
            e.Handled = ! AreAllValidNumericChars(e.Text);

            // Remove any white spaces from the string
            tb.Text = tb.Text.Trim();

            // Allow this for backspace etc.
            if (String.IsNullOrWhiteSpace(e.Text))
            {
                e.Handled = true;
            }
            // I'm allowing min, max, and non operator to be there again
            if (e.Handled == true && String.IsNullOrWhiteSpace(e.Text) == false)
            {
                // Allow a max or min char to be inserted if one is not currently there or are not there already. Only first space. 
                if ((e.Text.Equals("-") && NumericTextbox.Text.Contains('-') == false) || (e.Text.Equals("x") && NumericTextbox.Text.Contains('x') == false))
                {
                    // Allowing these only at caret index 0 lets each appear only as the first
                    // character, e.g. typing x before 12 gives x12, but typing it after the 1 is
                    // refused.
                    if (tb.CaretIndex == 0)
                    {
                        e.Handled = false;

                    }
                }
            }

            // Passes the same event arguments on to the UserControl's own preview-input handling.
            base.OnPreviewTextInput(e);
        }

        private void UpdateDescriptionVisibility()
        {

        }
    }
}
