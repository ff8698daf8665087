/*
 * Holds one plot's date-time trait value for the note-taking screen. A nullable date is kept
 * beside its text form. Setting or picking a date saves it through map storage and moves on to the
 * next entry, while clearing it deletes the stored value. Numeric keypad presses go to the
 * floating ten-key's date selector: 1–3 and 7–9 step the month, day or year, 4–6 choose the field,
 * and the decimal key shows or hides the selector. A one-shot flag set after a calendar click
 * swallows the next focus event and points the navigator at this trait instead.
 */
using GalaSoft.MvvmLight.Command;
using ELBELIA.Alta.Logging;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.NoteTaking;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Storage.Map;
using JS.Common.Logging;
using Ninject;
using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace ELBELIA.Alta.ViewModels.NoteTaking
{
    /// <summary>
    /// A view model representing date time trait data for a specific plot/trait
    /// </summary>
    public class DateTimeTraitData : TraitDataViewModel
    {
        /// <summary>
        /// Created on first read of DatePickerGotFocusCommand and then reused, so a binding always
        /// gets the same command instance.
        /// </summary>
        private ICommand _datePickerGotFocusCommand;
        /// <summary>
        /// One-shot flag: OnMouseUp sets it after saving, and OnGotFocus consumes and clears it on
        /// the next focus event.
        /// </summary>
        private bool _preventFocus;
        /// <summary>
        /// Backing value for DateValue. OnEnterPress and SetValueWithoutMove write it directly to
        /// skip the setter's save and move.
        /// </summary>
        private DateTime? _value;
        /// <summary>
        /// Text form of the date, kept in this class's own field rather than the base class's.
        /// </summary>
        private string _stringValue;

        public DateTimeTraitData(Trait trait, TraitData traitData, INoteTakingNavigator noteTakingNavigator, IMapStorageAccess mapStorageAccess, IIdentifierContext identifierContext, IBackupLog backupLogger)
            : base(trait, traitData, noteTakingNavigator, mapStorageAccess, identifierContext, backupLogger)
        {
        }

        /// <summary>
        /// Set only raises PropertyChanged when the text actually differs.
        /// </summary>
        public override string StringValue
        {
            get
            {
                return _stringValue;
            }

            set
            {
                Set(() => StringValue, ref _stringValue, value);
            }
        }

        public ICommand DatePickerGotFocusCommand
        {
            get
            {
                return _datePickerGotFocusCommand ?? (_datePickerGotFocusCommand = new RelayCommand<KeyboardFocusChangedEventArgs>(OnGotFocus));
            }
        }

        /// <summary>
        /// Setting an equal value does nothing, so rebinding the same date never saves twice.
        /// </summary>
        public DateTime? DateValue
        {
            get
            {
                return _value;
            }

            set
            {
                if (value == _value)
                {
                    return;
                }

                // Assigned before saving because Save and CanSaveValue read DateValue, which
                // returns this field.
                _value = value;

                if (_value.HasValue)
                {
                    StringValue = _value.ToString();
                    // A non-null date is saved and focus moves to the next entry in one step.
                    SaveAndMoveNext();
                }
                else
                {
                    StringValue = null;
                    // Clearing the date deletes the stored value.
                    Save();
                }

                // Raised after the save, so listeners see the new date only once storage has it.
                RaisePropertyChanged(() => DateValue);
            }
        }

        private TenKeyViewModel TenKeyViewModel
        {
            get
            {
                // Read from the application's ten-key on each access instead of being kept in a field.
                return FloatingTenKey.Window.ViewModel;
            }
        }

        /// <summary>
        /// Validates datetime entered for this trait
        /// </summary>
        /// <param name="columnName">datetime trait name</param>
        /// <returns>an error message</returns>
        public override string this[string columnName]
        {
            // Error is reset on every lookup. Only the DateValue column is checked, so any other
            // name returns an empty string.
            get
            {
                Error = string.Empty;
                // A missing date counts as invalid, because CanSaveValue fails only when DateValue
                // has no value.
                if (columnName.Equals(ExtensionMethods.GetPropertyName(() => DateValue)))
                {
                    if (!CanSaveValue())
                    {
                        Error = Resource.TraitDataViewModel_this_Invalid_Trait_Value;
                    }
                }

                return Error;
            }
        }

        /// <summary>
        /// Adapts a WPF key event into the shared KeyPressArgs form and copies back whether it was
        /// handled. Unhandled keys keep their default behaviour.
        /// </summary>
        public static void HandleDateTimeKeyPress(KeyEventArgs e, IFloatingTenKey floatingTenKey = null)
        {
            var args = new DorneBex.Mvvm.ViewModel.KeyPressArgs(e.Key);
            HandleDateTimeKeyPress(args, floatingTenKey);
            e.Handled = args.Handled;
        }

        public static void HandleDateTimeKeyPress(DorneBex.Mvvm.ViewModel.KeyPressArgs e, IFloatingTenKey floatingTenKey = null)
        {
            // Uses the given ten-key's view model and falls back to the application-wide window
            // when none is passed or its view model is null.
            TenKeyViewModel tenKeyViewModel = floatingTenKey?.ViewModel ?? FloatingTenKey.Window.ViewModel;
            // While the selector is shown, the keypad becomes a date editor. Keys not listed below
            // are left unhandled.
            if (tenKeyViewModel.ShowDateSelector)
            {
                switch (e.Key)
                {
                    case Key.NumPad0:
                        if (tenKeyViewModel.ZeroCommand.CanExecute(null))
                        {
                            tenKeyViewModel.ZeroCommand.Execute(null);
                            e.Handled = true;
                        }

                        break;
                    case Key.NumPad1:
                        // Step commands mark their field as checked before running, so the ten-key
                        // shows which part changed. When CanExecute is false, the key stays
                        // unhandled.
                        if (tenKeyViewModel.NextMonthCommand.CanExecute(null))
                        {
                            tenKeyViewModel.IsMonthChecked = true;
                            tenKeyViewModel.NextMonthCommand.Execute(null);
                            e.Handled = true;
                        }

                        break;
                    case Key.NumPad2:
                        if (tenKeyViewModel.NextDayCommand.CanExecute(null))
                        {
                            tenKeyViewModel.IsDayChecked = true;
                            tenKeyViewModel.NextDayCommand.Execute(null);
                            e.Handled = true;
                        }

                        break;
                    case Key.NumPad3:
                        if (tenKeyViewModel.NextYearCommand.CanExecute(null))
                        {
                            tenKeyViewModel.IsYearChecked = true;
                            tenKeyViewModel.NextYearCommand.Execute(null);
                            e.Handled = true;
                        }

                        break;
                    case Key.NumPad4:
                        // 4, 5 and 6 only select the month, day or year field without changing the
                        // date.
                        tenKeyViewModel.IsMonthChecked = true;
                        e.Handled = true;
                        break;
                    case Key.NumPad5:
                        tenKeyViewModel.IsDayChecked = true;
                        e.Handled = true;
                        break;
                    case Key.NumPad6:
                        tenKeyViewModel.IsYearChecked = true;
                        e.Handled = true;
                        break;
                    case Key.NumPad7:
                        if (tenKeyViewModel.PreviousMonthCommand.CanExecute(null))
                        {
                            tenKeyViewModel.IsMonthChecked = true;
                            tenKeyViewModel.PreviousMonthCommand.Execute(null);
                            e.Handled = true;
                        }

                        break;
                    case Key.NumPad8:
                        if (tenKeyViewModel.PreviousDayCommand.CanExecute(null))
                        {
                            tenKeyViewModel.IsDayChecked = true;
                            tenKeyViewModel.PreviousDayCommand.Execute(null);
                            e.Handled = true;
                        }

                        break;
                    case Key.NumPad9:
                        if (tenKeyViewModel.PreviousYearCommand.CanExecute(null))
                        {
                            tenKeyViewModel.IsYearChecked = true;
                            tenKeyViewModel.PreviousYearCommand.Execute(null);
                            e.Handled = true;
                        }

                        break;
                    case Key.Decimal:
                    case Key.OemPeriod:
                        // Toggling here hides the selector, because this branch runs only while it
                        // is shown.
                        tenKeyViewModel.ShowDateSelector = !tenKeyViewModel.ShowDateSelector;
                        e.Handled = true;
                        break;
                }
            }
            else
            {
                // With the selector hidden, only the decimal or period key acts, and it brings the
                // selector up.
                if (e.Key == Key.Decimal || e.Key == Key.OemPeriod)
                {
                    tenKeyViewModel.ShowDateSelector = !tenKeyViewModel.ShowDateSelector;
                    e.Handled = true;
                }
            }
        }

        public override void OnEnterPress(KeyEventArgs keyEventArgs)
        {
            // Enter records the selector's date when it is visible, and otherwise the current
            // time. It writes the field directly, so the setter's own save and move does not also
            // run.
            _value = TenKeyViewModel.ShowDateSelector ? TenKeyViewModel.SelectedDate : DateTime.Now;
            StringValue = _value.ToString();
            RaisePropertyChanged(() => DateValue);

            // Called once here, after DateValue listeners have been notified.
            SaveAndMoveNext();
        }

        /// <summary>
        /// Any date can be saved; only an empty value is rejected.
        /// </summary>
        protected override bool CanSaveValue()
        {
            if (!DateValue.HasValue)
            {
                return false;
            }

            return true;
        }

        protected override void PreviewKeyDown(KeyEventArgs e)
        {
            HandleDateTimeKeyPress(e);
        }

        protected override void Save()
        {
            // only save the TraitValues if DateValue is set so those values are null in DB
            if (DateValue.HasValue)
            {
                MapStorageAccess.Storage.AsMapStorage().SaveTraitData(DateValue.Value, TraitData.TraitKey);
            }
            else
            {
                MapStorageAccess.Storage.AsMapStorage().DeleteTraitData(TraitData.TraitKey);
            }
        }

        /// <summary>
        /// Loads a value for display without saving or moving. Boxed DateTime values are stored;
        /// null clears silently.
        /// </summary>
        protected override void SetValueWithoutMove(object value)
        {
            if (value is DateTime)
            {
                _value = (DateTime)value;
                StringValue = value.ToString();
                RaisePropertyChanged(() => DateValue);
            }
            else
            {
                // Any other type also clears the trait. For example, a string value ends up as a
                // null date and writes a warning.
                _value = null;
                StringValue = null;
                if (value != null)
                {
                    ErrorLogger.Warn(string.Format("Failed to set {0} to dateTime trait", value));
                }

                RaisePropertyChanged(() => DateValue);
            }
        }

        private void OnGotFocus(KeyboardFocusChangedEventArgs e)
        {
            // Runs on the first focus after a calendar click. The event is marked handled, the
            // flag is cleared, and the navigator is set back to this trait's key.
            if (_preventFocus)
            {
                ErrorLogger.DebugFormatted("Prevented focus {0}, {1}  {2}", TraitData.TraitKey.PlotKey.PlotRange, TraitData.TraitKey.PlotKey.PlotRow, TraitData.TraitKey.TraitName);

                e.Handled = true;

                _preventFocus = false;

                NotesNavigator.SetCurrent(TraitData.TraitKey);
            }
            else
            {
                // Normal focus just marks this entry as focused.
                HasFocus = true;
            }
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            var buttonCalendar = sender as CalendarDayButton;
            if (buttonCalendar != null)
            {
                // Detaches itself from the calendar day button, so the same button won't save
                // again on a later click.
                buttonCalendar.MouseUp -= OnMouseUp;
            }

            SaveAndMoveNext();
            // Set after the move, so the focus event that follows the click is the one OnGotFocus
            // swallows.
            _preventFocus = true;
        }
    }
}
