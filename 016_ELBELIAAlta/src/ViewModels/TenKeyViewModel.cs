/*
 * Drives an on-screen ten-key pad that types into whatever control has keyboard focus, and
 * switches between three modes: plain numeric keys, a date selector and a pick-list selector. A
 * class-level focus handler and the note-taking navigator's editor-changed event choose the mode
 * and load the date or list values; ShowDateSelector and ShowListSelector each turn the other off
 * when they turn on. Most key commands simulate system key presses through InputSimulator. Enter,
 * Zero, Up, Down and Decimal first check the mode and may instead write a date, a list item or a
 * separator into the focused control. The Theme setter stores the colour theme in application
 * settings, and OnLoad applies it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using ELBELIA.Alta.NoteTaking;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.ViewModels.NoteTaking;
using JS.Common.Logging;
using WindowsInput;

namespace ELBELIA.Alta.ViewModels
{
    public class TenKeyViewModel : ViewModelBase, DorneBex.Mvvm.ViewModel.IViewModel
    {
        /// <summary>
        /// ToggleTheme cycles through these values in declaration order. Dark and DarkLight share
        /// one branch of SetTheme, and Light and LightDark share the other; each pair differs only
        /// in its background and secondary text brushes.
        /// </summary>
        public enum ColorTheme
        {
           Dark,
           Light,
           LightDark,
           DarkLight
        }

        public TenKeyViewModel(INoteTakingNavigator noteTakingNavigator)
        {
            // The navigator is rejected at once when null, because the constructor subscribes to
            // its event and Dispose unsubscribes from it.
            if (noteTakingNavigator == null)
            {
                throw new ArgumentNullException(nameof(noteTakingNavigator));
            }

            _noteTakingNavigator = noteTakingNavigator;

            // In design mode the Light theme is applied here so the designer shows colours; at run
            // time the theme is set by OnLoad from the saved setting.
            if (IsInDesignMode)
            {
                SetTheme(ColorTheme.Light);
            }

            _noteTakingNavigator.CurrentEditorChanged += OnCurrentEditorChanged;

            // Day starts as the selected date element, and the selected date starts at the current
            // local time.
            IsDayChecked = true;
            SelectedDate = DateTime.Now;
            UpdateDates(SelectedDate);

            // RegisterClassHandler attaches to PreviewGotKeyboardFocus for every UIElement type in
            // the application, so OnKeyboardFocusedChanged sees focus move to any control in any
            // window of the process, not only those near the pad.
            EventManager.RegisterClassHandler(typeof(UIElement), Keyboard.PreviewGotKeyboardFocusEvent,
                new KeyboardFocusChangedEventHandler(OnKeyboardFocusedChanged));
        }

        /// <summary>
        /// Chooses the pad's mode from the element about to get focus. Date controls (DatePicker,
        /// its text box, Calendar or a day button) turn on the date selector and load a date. For
        /// other elements the date selector is turned off, and the list selector and decimal key
        /// are shown or hidden depending on whether the element carries a trait editor or is a
        /// ComboBox. Because this is a Preview event, it runs before the target control's own focus
        /// handling.
        /// </summary>
        private void OnKeyboardFocusedChanged(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (e.NewFocus is DatePicker || e.NewFocus is DatePickerTextBox || e.NewFocus is System.Windows.Controls.Calendar ||
                e.NewFocus is CalendarDayButton)
            {
                ShowDateSelector = true;

                // The date source is chosen in order: the text in the picker's text box if it
                // parses under the current UI culture, then the DatePicker's SelectedDate, then
                // the current time. Text that does not parse falls through to the next source
                // instead of raising.
                if (e.NewFocus is DatePickerTextBox tb)
                {
                    if (!string.IsNullOrEmpty(tb.Text))
                    {
                        if (DateTime.TryParse(tb.Text, CultureInfo.CurrentUICulture, DateTimeStyles.None, out DateTime parsed))
                        {
                            UpdateDates(parsed);
                            return;
                        }
                    }
                }

                if (e.NewFocus is DatePicker dp)
                {
                    if (dp.SelectedDate != null)
                    {
                        UpdateDates((DateTime)dp.SelectedDate);
                        return;
                    }
                }

                UpdateDates(DateTime.Now);
                return;
            }

            // The date selector is turned off here, before list and decimal handling, because
            // ShowDateSelector's setter clears the other modes only when it turns on.
            ShowDateSelector = false;

            // Focus can move to content elements that are not FrameworkElements; for those the
            // list and decimal flags stay as they were.
            if(!(e.NewFocus is FrameworkElement fe))
            {
                return;
            }

            if (fe.DataContext != null)
            {
                // The trait drives both flags. A pick-list trait loads its values and shows the
                // list, and any other trait hides it. The decimal key appears only for numeric
                // traits.
                if (fe.DataContext is ITraitEditor editor)
                {
                    if (editor.Trait != null)
                    {
                        if (editor.Trait.IsPickList)
                        {
                            _pickListValues = editor.Trait.PickListValues;
                            // The list position starts at the editor's current value. A value that
                            // is not in the list gives IndexOf -1, which is moved to the first
                            // item. When StringValue is null the previous index is kept, and
                            // ShowPickListSelector brings it into the new list's range.
                            if (editor.StringValue != null)
                            {
                                _pickListIndex = _pickListValues.IndexOf(editor.StringValue);

                                if(_pickListIndex < 0)
                                {
                                    _pickListIndex = 0;
                                }
                            }

                            ShowPickListSelector();
                        }
                        else
                        {
                            ShowListSelector = false;
                        }
                    }

                    // A null Trait also hides the decimal key but leaves the list flags unchanged.
                    if (editor.Trait == null || editor.Trait.DataType != Map.DataType.Numeric)
                    {
                        ShowDecimalKey = false;
                    }
                    else
                    {
                        ShowDecimalKey = true;
                    }


                }
                else if (FindParent<ComboBox>(fe) == null)
                {
                    // Reached only when fe has no ComboBox above it in the logical or templated
                    // parent chain; focus inside a ComboBox keeps the current flags, so moving
                    // among the combo's parts does not close the list selector.
                    ShowListSelector = false;
                    ShowDecimalKey = false;
                }
            }
            else
            {
                // With no DataContext, a ComboBox supplies its own items. OfType<string> keeps
                // only string items, so a combo bound to other objects yields an empty list and
                // the selector is not shown. The index is not reset here; ShowPickListSelector
                // clamps it.
                if(fe is ComboBox comboBox && comboBox.ItemsSource != null)
                {
                    _pickListValues = comboBox.ItemsSource.OfType<string>().ToList();

                    if (_pickListValues.Count > 0)
                    {
                        ShowPickListSelector();
                    }
                }
                else if (FindParent<ComboBox>(fe) == null)
                {
                    ShowListSelector = false;
                    ShowDecimalKey = false;
                }
            } 
        }

        /// <summary>
        /// Requires _pickListValues. An index outside the list goes back to 0: for example, index 4
        /// left over from a longer list becomes 0 when the new list has 3 values. The three visible
        /// items are then refreshed and the selector is shown. An empty list gets index 0, and
        /// InvalidateListItems clears all three items.
        /// </summary>
        private void ShowPickListSelector()
        {
            if (_pickListValues == null)
            {
                ShowListSelector = false;
                return;
            }

            if (_pickListIndex >= _pickListValues.Count || _pickListIndex < 0)
            {
                _pickListIndex = 0;
            }

            InvalidateListItems();

            ShowListSelector = true;
        }

        /// <summary>
        /// Runs when the navigator switches editors, and handles only a non-null editor. The date
        /// selector is shown exactly when the editor's trait has the Date data type. It reads
        /// e.Current.ViewModel.Trait without checking for null.
        /// </summary>
        private void OnCurrentEditorChanged(object sender, CurrentEditorChangedEventArgs e)
        {
            if (e.Current != null)
            {
                ShowDateSelector = e.Current.ViewModel.Trait.DataType == Map.DataType.Date;

                if (ShowDateSelector)
                {
                    if (e.Current.ViewModel.TraitData is DateTimeTraitData traitData)
                    {
                        // Date trait data centres the selector on its stored DateValue, or on the
                        // current time when the value is null.
                        UpdateDates(traitData.DateValue ?? DateTime.Now);
                    }
                }
            }
        }

        private readonly INoteTakingNavigator _noteTakingNavigator;

       
        /// <summary>
        /// Set returns true only when the value actually changes, so the side effects run once per
        /// change. Turning the date selector on hides the decimal key and the list selector;
        /// turning it off touches nothing else. ShowListSelector does the reverse, so the two
        /// selectors are never left on together.
        /// </summary>
        public bool ShowDateSelector
        {
            get { return _showDateSelector; }
            set
            {
                if (Set(nameof(ShowDateSelector), ref _showDateSelector, value))
                {
                    if(value)
                    {
                        ShowDecimalKey = false;
                        ShowListSelector = false;
                    }
                }
            }
        }

        /// <summary>
        /// Decides whether DecimalClicked types the culture's separator or sends the numpad key,
        /// and takes first priority in ChangeKeyboardType.
        /// </summary>
        public bool ShowDecimalKey
        {
            get { return _showDecimalKey; }
            set
            {
                Set(nameof(ShowDecimalKey), ref _showDecimalKey, value);
            }
        }

        /// <summary>
        /// The date the selector is centred on. It keeps its time of day and is assigned only in
        /// UpdateDates.
        /// </summary>
        public DateTime SelectedDate { get; private set; }

        /// <summary>
        /// Sets SelectedDate and recomputes the fifteen display strings for the previous, current
        /// and next day, month and year. Each neighbour is computed separately from the selected
        /// date, so the three columns do not form one date: on the 1st of a month PreviousDay shows
        /// the last day of the month before, such as "31", while PreviousMonthNumber moves only the
        /// month.
        /// </summary>
        internal void UpdateDates(DateTime selectedDate)
        {
            // The difference is taken in both directions through Math.Abs, and anything under one
            // second counts as the same date, so repeated focus events on one date do not raise
            // fifteen notifications again.
            if (Math.Abs((selectedDate - SelectedDate).TotalSeconds) < 1) // if times with date boxes are the same, we don't have to reload
            {
                return;
            }

            ErrorLogger.Debug(string.Format(CultureInfo.InvariantCulture, "Updating date from {0} to {1}", SelectedDate, selectedDate));

            SelectedDate = selectedDate;

            //left
            PreviousDay = selectedDate.AddDays(-1).Day.ToString("00", CultureInfo.CurrentUICulture);
            PreviousDayOfWeek = CultureInfo.CurrentUICulture.DateTimeFormat.GetDayName(selectedDate.AddDays(-1).DayOfWeek);
            // AddMonths carries the year along, so January gives a PreviousMonthNumber of "12".
            // The "00" format pads single digits, so March gives "02" here.
            PreviousMonthNumber = selectedDate.AddMonths(-1).Month.ToString("00", CultureInfo.CurrentUICulture);
            PreviousMonthName = CultureInfo.CurrentUICulture.DateTimeFormat.GetMonthName(selectedDate.AddMonths(-1).Month);
            // Years use no padding format. Day and month names come from CurrentUICulture's
            // DateTimeFormat, so they follow the UI language.
            PreviousYear = selectedDate.AddYears(-1).Year.ToString(CultureInfo.CurrentUICulture);

            //current
            Day = selectedDate.Day.ToString("00", CultureInfo.CurrentUICulture);
            DayOfWeek = CultureInfo.CurrentUICulture.DateTimeFormat.GetDayName(selectedDate.DayOfWeek);
            MonthNumber = selectedDate.Month.ToString("00", CultureInfo.CurrentUICulture);
            MonthName = CultureInfo.CurrentUICulture.DateTimeFormat.GetMonthName(selectedDate.Month);
            Year = selectedDate.Year.ToString(CultureInfo.CurrentUICulture);

            //right
            NextDay = selectedDate.AddDays(+1).Day.ToString("00", CultureInfo.CurrentUICulture);
            NextDayOfWeek = CultureInfo.CurrentUICulture.DateTimeFormat.GetDayName(selectedDate.AddDays(+1).DayOfWeek);
            NextMonthNumber = selectedDate.AddMonths(+1).Month.ToString("00", CultureInfo.CurrentUICulture);
            NextMonthName = CultureInfo.CurrentUICulture.DateTimeFormat.GetMonthName(selectedDate.AddMonths(+1).Month);
            NextYear = selectedDate.AddYears(+1).Year.ToString(CultureInfo.CurrentUICulture);
        }

        #region Commands

        /// <summary>
        /// Each command property creates its RelayCommand on first read and caches it in a field,
        /// so every binding receives the same instance. The digit, arrow and other key commands
        /// below follow the same pattern.
        /// </summary>
        public ICommand ClearCommand
        {
            get
            {
                return _clearCommand ?? (_clearCommand = new RelayCommand(ClearClicked));
            }
        }

        public ICommand LeftCommand
        {
            get
            {
                return _leftCommand ?? (_leftCommand = new RelayCommand(LeftClicked));
            }
        }

        public ICommand RightCommand
        {
            get
            {
                return _rightCommand ?? (_rightCommand = new RelayCommand(RightClicked));
            }
        }

        public ICommand UpCommand
        {
            get
            {
                return _upCommand ?? (_upCommand = new RelayCommand(UpClicked));
            }
        }

        public ICommand DownCommand
        {
            get
            {
                return _downCommand ?? (_downCommand = new RelayCommand(DownClicked));
            }
        }

        public ICommand SevenCommand
        {
            get
            {
                return _sevenCommand ?? (_sevenCommand = new RelayCommand(SevenClicked));
            }
        }

        public ICommand EightCommand
        {
            get
            {
                return _eightCommand ?? (_eightCommand = new RelayCommand(EightClicked));
            }
        }

        public ICommand NineCommand
        {
            get
            {
                return _nineCommand ?? (_nineCommand = new RelayCommand(NineClicked));
            }
        }

        public ICommand SixCommand
        {
            get
            {
                return _sixCommand ?? (_sixCommand = new RelayCommand(SixClicked));
            }
        }

        public ICommand FiveCommand
        {
            get
            {
                return _fiveCommand ?? (_fiveCommand = new RelayCommand(FiveClicked));
            }
        }

        public ICommand FourCommand
        {
            get
            {
                return _fourCommand ?? (_fourCommand = new RelayCommand(FourClicked));
            }
        }

        public ICommand ThreeCommand
        {
            get
            {
                return _threeCommand ?? (_threeCommand = new RelayCommand(ThreeClicked));
            }
        }

        public ICommand TwoCommand
        {
            get
            {
                return _twoCommand ?? (_twoCommand = new RelayCommand(TwoClicked));
            }
        }

        public ICommand OneCommand
        {
            get
            {
                return _oneCommand ?? (_oneCommand = new RelayCommand(OneClicked));
            }
        }

        public ICommand ZeroCommand
        {
            get
            {
                return _zeroCommand ?? (_zeroCommand = new RelayCommand(ZeroClicked));
            }
        }

        public ICommand EnterCommand
        {
            get
            {
                return _enterCommand ?? (_enterCommand = new RelayCommand(EnterClicked));
            }
        }

        public ICommand DecimalCommand
        {
            get
            {
                return _decimalCommand ?? (_decimalCommand = new RelayCommand(DecimalClicked));
            }
        }

        public ICommand BackSpaceCommand
        {
            get
            {
                return _backSpaceCommand ?? (_backSpaceCommand = new RelayCommand(BackSpaceClicked));
            }
        }

        #endregion

      

        #region Color Theme

        /// <summary>
        /// Every theme property below raises PropertyChanged on each assignment, even when the
        /// value is equal, and only SetTheme writes them.
        /// </summary>
        public Brush NumPadButtonBrush1
        {
            get { return _numPadButtonBrush1; }
            set
            {
                _numPadButtonBrush1 = value;
                RaisePropertyChanged(() => NumPadButtonBrush1);
            }
        }

        public Brush NumPadButtonBrush2
        {
            get { return _numPadButtonBrush2; }
            set
            {
                _numPadButtonBrush2 = value;
                RaisePropertyChanged(() => NumPadButtonBrush2);
            }
        }
        public Brush Background
        {
            get { return _background; }
            set
            {
                _background = value;
                RaisePropertyChanged(() => Background);
            }
        }

        /// <summary>
        /// ControlButtonBrush1 and ControlButtonBrush2 hold a Color, not a Brush, unlike the other
        /// theme members.
        /// </summary>
        public Color ControlButtonBrush1
        {
            get { return _controlButtonBrush1; }
            set
            {
                _controlButtonBrush1 = value;
                RaisePropertyChanged(() => ControlButtonBrush1);
            }
        }

        public Color ControlButtonBrush2
        {
            get { return _controlButtonBrush2; }
            set
            {
                _controlButtonBrush2 = value;
                RaisePropertyChanged(() => ControlButtonBrush2);
            }
        }

        public Brush TextColor
        {
            get { return _textColor; }
            set
            {
                _textColor = value;
                RaisePropertyChanged(() => TextColor);
            }
        }

        public Brush SubTextColor
        {
            get { return _subTextColor; }
            set
            {
                _subTextColor = value;
                RaisePropertyChanged(() => SubTextColor);
            }
        }

        public Brush TextColorPressed
        {
            get { return _textColorPressed; }
            set
            {
                _textColorPressed = value;
                RaisePropertyChanged(() => TextColorPressed);
            }
        }

        public Brush PressedBackground
        {
            get { return _pressedBackground; }
            set
            {
                _pressedBackground = value;
                RaisePropertyChanged(() => PressedBackground);
            }
        }

        public Brush HighlightColor
        {
            get { return _highlightColor; }
            set
            {
                _highlightColor = value;
                RaisePropertyChanged(() => HighlightColor);
            }
        }

        public Brush DimTextBrush
        {
            get { return _dimTextBrush; }
            set
            {
                _dimTextBrush = value;
                RaisePropertyChanged(() => DimTextBrush);
            }
        }

        public Brush DimTextBrush2
        {
            get { return _dimTextBrush2; }
            set
            {
                _dimTextBrush2 = value;
                RaisePropertyChanged(() => DimTextBrush2);
            }
        }

        public Brush SubTextColor2
        {
            get { return _subTextColor2; }
            set
            {
                _subTextColor2 = value;
                RaisePropertyChanged(() => SubTextColor2);
            }
        }

        public double ButtonBorderThickness
        {
            get { return _buttonBorderThickness; }
            set
            {
                _buttonBorderThickness = value;
                RaisePropertyChanged(() => ButtonBorderThickness);
            }
        }

        public Brush NumPadButtonBorderBrush
        {
            get { return _numPadButtonBorderBrush; }
            set
            {
                _numPadButtonBorderBrush = value;
                RaisePropertyChanged(() => NumPadButtonBorderBrush);
            }
        }

        /// <summary>
        /// Each run moves to the next ColorTheme, and the Theme setter saves the choice.
        /// </summary>
        public ICommand ToggleThemeCommand
        {
            get
            {
                return _toggleTheme ?? (_toggleTheme = new RelayCommand(ToggleTheme));
            }
        }

        /// <summary>
        /// The cycle is Dark, Light, LightDark, DarkLight, then back to Dark. The default case is
        /// reached only by a value outside the enum, such as one cast from an int.
        /// </summary>
        private void ToggleTheme()
        {
            switch (Theme)
            {
                case ColorTheme.Dark:
                    SetTheme(ColorTheme.Light);
                    break;
                case ColorTheme.Light:
                    SetTheme(ColorTheme.LightDark);
                    break;
                case ColorTheme.LightDark:
                    SetTheme(ColorTheme.DarkLight);
                    break;
                case ColorTheme.DarkLight:
                    SetTheme(ColorTheme.Dark);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        #endregion

        /// <summary>
        /// The checks run in order. With the decimal key shown, the command types the decimal
        /// separator. With the list selector shown, it shows the list again at an index within
        /// range. Otherwise it toggles the date selector, and turning that on hides the list and
        /// the decimal key.
        /// </summary>
        private void ChangeKeyboardType()
        {
            if (ShowDecimalKey)
            {
                DecimalClicked();
                return;
            }

            if(ShowListSelector)
            {
                ShowPickListSelector();
                return;
            }

            ShowDateSelector = !ShowDateSelector;
        }

        /// <summary>
        /// The date display strings below are written only by UpdateDates, and each write raises a
        /// notification.
        /// </summary>
        public string MonthNumber
        {
            get { return _monthNumber; }
            set
            {
                _monthNumber = value;
                RaisePropertyChanged(() => MonthNumber);
            }
        }

        public string MonthName
        {
            get { return _monthName; }
            set
            {
                _monthName = value;
                RaisePropertyChanged(() => MonthName);
            }
        }

        public string Day
        {
            get { return _day; }
            set
            {
                _day = value;
                RaisePropertyChanged(() => Day);
            }
        }

        public string DayOfWeek
        {
            get { return _dayOfWeek; }
            set
            {
                _dayOfWeek = value;
                RaisePropertyChanged(() => DayOfWeek);
            }
        }

        public string Year
        {
            get { return _year; }
            set
            {
                _year = value;
                RaisePropertyChanged(() => Year);
            }
        }

        public string PreviousDayOfWeek
        {
            get { return _previousDayOfWeek; }
            set
            {
                _previousDayOfWeek = value;
                RaisePropertyChanged(() => PreviousDayOfWeek);
            }
        }

        public string PreviousYear
        {
            get { return _previousYear; }
            set
            {
                _previousYear = value;
                RaisePropertyChanged(() => PreviousYear);
            }
        }

        public string PreviousMonthNumber
        {
            get { return _previousMonthNumber; }
            set
            {
                _previousMonthNumber = value;
                RaisePropertyChanged(() => PreviousMonthNumber);
            }
        }

        public string PreviousMonthName
        {
            get { return _previousMonthName; }
            set
            {
                _previousMonthName = value;
                RaisePropertyChanged(() => PreviousMonthName);
            }
        }

        public string PreviousDay
        {
            get { return _previousDay; }
            set
            {
                _previousDay = value;
                RaisePropertyChanged(() => PreviousDay);
            }
        }

        public string NextDayOfWeek
        {
            get { return _nextDayOfWeek; }
            set
            {
                _nextDayOfWeek = value;
                RaisePropertyChanged(() => NextDayOfWeek);
            }
        }

        public string NextYear
        {
            get { return _nextYear; }
            set
            {
                _nextYear = value;
                RaisePropertyChanged(() => NextYear);
            }
        }

        public string NextMonthNumber
        {
            get { return _nextMonthNumber; }
            set
            {
                _nextMonthNumber = value;
                RaisePropertyChanged(() => NextMonthNumber);
            }
        }

        public string NextMonthName
        {
            get { return _nextMonthName; }
            set
            {
                _nextMonthName = value;
                RaisePropertyChanged(() => NextMonthName);
            }
        }

        public string NextDay
        {
            get { return _nextDay; }
            set
            {
                _nextDay = value;
                RaisePropertyChanged(() => NextDay);
            }
        }

        /// <summary>
        /// The three checked properties share _selectedDateElement, so at most one is true. Setting
        /// one true takes the element. Setting one false clears the element only when it is this
        /// one, so unchecking the old radio button after the new one was checked keeps the new
        /// selection, whatever order the bindings write in. All three notifications are raised
        /// because a single write can change every getter.
        /// </summary>
        public bool IsMonthChecked
        {
            get { return _selectedDateElement == DateElement.Month; }
            set
            {
                if (value)
                {
                    _selectedDateElement = DateElement.Month;
                }
                else
                {
                    if (_selectedDateElement == DateElement.Month)
                    {
                        _selectedDateElement = DateElement.None;
                    }
                }

                RaisePropertyChanged(() => IsDayChecked);
                RaisePropertyChanged(() => IsMonthChecked);
                RaisePropertyChanged(() => IsYearChecked);
            }
        }

        /// <summary>
        /// Same rules as IsMonthChecked, for the Day element. The constructor sets this to true, so
        /// Day starts selected.
        /// </summary>
        public bool IsDayChecked
        {
            get { return _selectedDateElement == DateElement.Day; }
            set
            {
                if (value)
                {
                    _selectedDateElement = DateElement.Day;
                }
                else
                {
                    if (_selectedDateElement == DateElement.Day)
                    {
                        _selectedDateElement = DateElement.None;
                    }
                }

                RaisePropertyChanged(() => IsDayChecked);
                RaisePropertyChanged(() => IsMonthChecked);
                RaisePropertyChanged(() => IsYearChecked);
            }
        }

        public bool IsYearChecked
        {
            get { return _selectedDateElement == DateElement.Year; }
            set
            {
                if (value)
                {
                    _selectedDateElement = DateElement.Year;
                }
                else
                {
                    if (_selectedDateElement == DateElement.Year)
                    {
                        _selectedDateElement = DateElement.None;
                    }
                }

                RaisePropertyChanged(() => IsDayChecked);
                RaisePropertyChanged(() => IsMonthChecked);
                RaisePropertyChanged(() => IsYearChecked);
            }
        }

        #region Date Element Commands

        /// <summary>
        /// Each date element command calls a Move method that shifts SelectedDate by one unit and
        /// refreshes the display strings through UpdateDates.
        /// </summary>
        public ICommand PreviousMonthCommand
        {
            get
            {
                return _previousMonthCommand ?? (_previousMonthCommand = new RelayCommand(MovePreviousMonth));
            }
        }

        public ICommand NextMonthCommand
        {
            get
            {
                return _nextMonthCommand ?? (_nextMonthCommand = new RelayCommand(MoveNextMonth));
            }
        }

        public ICommand PreviousDayCommand
        {
            get
            {
                return _previousDayCommand ?? (_previousDayCommand = new RelayCommand(MovePreviousDay));
            }
        }

        public ICommand NextDayCommand
        {
            get
            {
                return _nextDayCommand ?? (_nextDayCommand = new RelayCommand(MoveNextDay));
            }
        }

        public ICommand PreviousYearCommand
        {
            get
            {
                return _previousYearCommand ?? (_previousYearCommand = new RelayCommand(MovePreviousYear));
            }
        }

        public ICommand NextYearCommand
        {
            get
            {
                return _nextYearCommand ?? (_nextYearCommand = new RelayCommand(MoveNextYear));
            }
        }

        public ICommand ChangeKeyboardTypeCommand
        {
            get
            {
                // CanChangeKeyboardType disables this command while the list selector is shown.
                return _changeKeyboardTypeCommand ?? (_changeKeyboardTypeCommand = new RelayCommand(ChangeKeyboardType, CanChangeKeyboardType));
            }
        }

        private bool CanChangeKeyboardType()
        {
            if (ShowListSelector)
            {
                return false;
            }
            return true;
        }
        #endregion

        #region Date/Time Support Methods

        /// <summary>
        /// AddYears and AddMonths limit the day to the length of the target month: from 29
        /// February, MoveNextYear lands on 28 February. From the 31st, MoveNextMonth into a 30-day
        /// month lands on the 30th, and moving back from there gives the 30th, not the 31st.
        /// </summary>
        private void MoveNextYear()
        {
            UpdateDates(SelectedDate.AddYears(1));
        }

        private void MovePreviousYear()
        {
            UpdateDates(SelectedDate.AddYears(-1));
        }

        private void MoveNextDay()
        {
            // Day steps cross month and year ends; from 31 December, MoveNextDay reaches 1 January
            // of the next year.
            UpdateDates(SelectedDate.AddDays(1));
        }

        private void MovePreviousDay()
        {
            UpdateDates(SelectedDate.AddDays(-1));
        }

        private void MoveNextMonth()
        {
            UpdateDates(SelectedDate.AddMonths(1));
        }

        private void MovePreviousMonth()
        {
            UpdateDates(SelectedDate.AddMonths(-1));
        }

        #endregion

        //Close command will close the control
        public ICommand CloseCommand
        {
            get
            {
                // Runs Hide, which hides FloatingTenKey.Window; this view model is not disposed by
                // closing.
                return _closeCommand ?? (_closeCommand = new RelayCommand(Hide));
            }
        }

        //Method to close the window
        private void Hide()
        {
            FloatingTenKey.Window.Hide();
        }

        //Clicked methods will be used to send keys to the focused element
        #region Key Press Methods

        private void BackSpaceClicked()
        {
            // Backspace is sent as a simulated BACK key-down, so the focused control's own editing
            // performs the deletion.
            SendKeyboardEventToCurrentFocus(VirtualKeyCode.BACK);
        }

        /// <summary>
        /// With the decimal key shown, the current culture's NumberDecimalSeparator is typed as
        /// text, for example "," under a culture that writes decimals with a comma. Otherwise the
        /// numpad DECIMAL key is simulated.
        /// </summary>
        private void DecimalClicked()
        {
            if (ShowDecimalKey)
            {
                InputSimulator.SimulateTextEntry(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
                return;
            }

            SendKeyboardEventToCurrentFocus(VirtualKeyCode.DECIMAL);
        }

        /// <summary>
        /// This method clears the text in a TextBox or clears a chosen item in a ComboBox once the 'Clear' button has been clicked.
        /// </summary>
        private void ClearClicked()
        { 
            // Works on the element that has WPF keyboard focus: a TextBox is cleared, and a
            // ComboBox loses its selected item. The two checks are independent, and any other
            // focused element is left alone.
            TextBox textBox = Keyboard.FocusedElement as TextBox;

            if (textBox != null)
            {
                textBox.Clear();
            }

            ComboBox comboBox = Keyboard.FocusedElement as ComboBox;
 
            if (comboBox != null)
            {
                comboBox.SelectedItem = null;
            }
        }

        //Sends the function keys F1 to F10 to the focused element.
        private void FunctionClicked(int function)
        {
            // Maps 1 to 10 to F1 through F10. Any other number, such as 0 or 11, falls back to F1.
            // The number is FunctionCommand's int parameter.
            VirtualKeyCode key;

            switch (function)
            {
                case 1:
                    key = VirtualKeyCode.F1;
                    break;

                case 2:
                    key = VirtualKeyCode.F2;
                    break;

                case 3:
                    key = VirtualKeyCode.F3;
                    break;

                case 4:
                    key = VirtualKeyCode.F4;
                    break;

                case 5:
                    key = VirtualKeyCode.F5;
                    break;

                case 6:
                    key = VirtualKeyCode.F6;
                    break;

                case 7:
                    key = VirtualKeyCode.F7;
                    break;

                case 8:
                    key = VirtualKeyCode.F8;
                    break;

                case 9:
                    key = VirtualKeyCode.F9;
                    break;

                case 10:
                    key = VirtualKeyCode.F10;
                    break;

                default:
                    key = VirtualKeyCode.F1;
                    break;
            }
            SendKeyboardEventToCurrentFocus(key);
        }

        /// <summary>
        /// The result of Enter depends on the mode. In list mode it writes CurrentListItem into the
        /// focused trait editor or editable ComboBox. In date mode it writes SelectedDate into the
        /// focused DatePicker or types it into an empty text box. Every path that does not return
        /// early sends a RETURN key-down to the focus. SelectListItem and ZeroClicked also call
        /// this method.
        /// </summary>
        [Localizable(false)]
        private void EnterClicked()
        {
            if (ShowListSelector)
            {
                if (Keyboard.FocusedElement is FrameworkElement fe)
                {
                    if (fe.DataContext is ITraitEditor editor)
                    {
                        // For a trait editor the value is assigned to StringValue directly, so no
                        // keystrokes are simulated.
                        editor.StringValue = CurrentListItem;
                        return;
                    }
                    else if (FindParent<ComboBox>(fe) is ComboBox comboBox && comboBox.IsEditable)
                    {
                        // When the combo's text already equals the list item, control falls
                        // through and a RETURN is sent at the end, so the first Enter fills the
                        // text and the second sends RETURN. A non-editable ComboBox also falls
                        // through to RETURN.
                        if(comboBox.Text != CurrentListItem)
                        {
                            comboBox.Text = CurrentListItem;
                            return;
                        }
                    }
                }
            }

            if (ShowDateSelector)
            {
                // A focused DatePicker takes the date directly. This return is outside the try, so
                // the finally block's reset to today does not run for it.
                DatePicker datePicker = Keyboard.FocusedElement as DatePicker;

                if (datePicker != null)
                {
                    datePicker.SelectedDate = SelectedDate;
                    return;
                }

                try
                {
                    if (Keyboard.FocusedElement is DatePickerTextBox datePickerTextBox)
                    {
                        // The picker's inner text box is not itself a DatePicker, so the visual
                        // tree is walked upward until the owning DatePicker is found or the root
                        // is passed.
                        DependencyObject check = datePickerTextBox;

                        while (check != null)
                        {
                            if (check is DatePicker)
                            {
                                datePicker = (DatePicker) check;

                                //we have to check to see if we are modifying or committing
                                //basically if the dates are different commit, otherwise
                                //send an Enter keystroke to the original target
                                //this fixes the problem of dates not updating and savings changes to the trait's backing store

                                if (datePicker.SelectedDate == null || datePicker.SelectedDate != SelectedDate)
                                {
                                    datePicker.SelectedDate = SelectedDate;
                                }
                                else
                                {
                                    // SimulateKeyPress sends a full key-down and key-up for
                                    // RETURN, unlike SendKeyboardEventToCurrentFocus, which sends
                                    // a key-down.
                                    InputSimulator.SimulateKeyPress(VirtualKeyCode.RETURN);
                                }


                                return;
                            }
                            check = VisualTreeHelper.GetParent(check);
                        }
                    }

                    // For other focus targets, an empty TextBox, or no TextBox at all, has the
                    // date typed as text. A TextBox that already holds text leaves the try, runs
                    // the finally, and then receives RETURN at the end of the method.
                    TextBox textBox = Keyboard.FocusedElement as TextBox;

                    if (textBox == null || string.IsNullOrEmpty(textBox.Text))
                    {
                        if (textBox?.DataContext is ITraitEditor)
                        {
                            TraitDataViewModel viewModel = textBox.DataContext as TraitDataViewModel;

                            // A TraitDataViewModel with Length under 10 gets RETURN instead of the
                            // date. When the DataContext is not a TraitDataViewModel, viewModel is
                            // null and the lifted comparison null < 10 is false, so the date is
                            // typed.
                            if (viewModel?.Length < 10)
                            {
                                SendKeyboardEventToCurrentFocus(VirtualKeyCode.RETURN);
                                return;
                            }
                        }

                        // In a custom format, "/" is replaced by CurrentUICulture's date
                        // separator, and MM and dd are zero-padded, so the typed text always puts
                        // a two-digit month first, then a two-digit day and the year.
                        InputSimulator.SimulateTextEntry(SelectedDate.ToString("MM/dd/yyyy", CultureInfo.CurrentUICulture));
                        return;
                    }
                }
                finally
                {
                    // Runs after every path inside the try, including its returns and any
                    // exception from simulated input, and centres the selector on today at
                    // midnight. InvalidateVisual redraws a picker found by the tree walk and is
                    // skipped when none was found.
                    UpdateDates(DateTime.Today);
                    datePicker?.InvalidateVisual();
                }
            }

            SendKeyboardEventToCurrentFocus(VirtualKeyCode.RETURN);
        }

        /// <summary>
        /// In list mode, 0 opens the drop-down of the focused ComboBox, or of the ComboBox that
        /// contains the focused element; nothing happens when none is found. In date mode it jumps
        /// to the current date, or, when SelectedDate is already today, commits through
        /// EnterClicked, so pressing 0 twice enters today. In other modes NUMPAD0 is sent.
        /// </summary>
        private void ZeroClicked()
        {
            if (ShowListSelector)
            {
                ComboBox comboBox = Keyboard.FocusedElement as ComboBox;

                if (comboBox == null)
                {
                    //When the focused element is not a ComboBox, the ComboBox that contains it is looked up so its drop down can be opened.
                    comboBox = FindParent<ComboBox>(Keyboard.FocusedElement as FrameworkElement);
                }

                if (comboBox != null)
                {
                    comboBox.IsDropDownOpen = true;
                }

                return;
            }

            if (ShowDateSelector)
            {
                // Day, month and year are compared separately, so the time of day is ignored: a
                // SelectedDate of today at midnight, as left by EnterClicked's finally, still
                // counts as today.
                if (SelectedDate.Day == DateTime.Now.Day)
                {
                    if (SelectedDate.Month == DateTime.Now.Month)
                    {
                        if (SelectedDate.Year == DateTime.Now.Year)
                        {
                            EnterClicked();
                            return;
                        }
                    }
                }

                UpdateDates(DateTime.Now);
                return;
            }

            SendKeyboardEventToCurrentFocus(VirtualKeyCode.NUMPAD0);
        }

        /// <summary>
        /// Walks up from view and returns the first element whose runtime type is exactly T; the
        /// start element is checked first. Because GetType() is compared, a subclass of T does not
        /// match. Each step follows the logical Parent and uses TemplatedParent only when Parent is
        /// null, which lets the search leave a control template, for example from a ComboBox's
        /// template text box up to the ComboBox. A null start, or running out of parents, returns
        /// null.
        /// </summary>
        private T FindParent<T>(FrameworkElement view) where T : FrameworkElement
        {
            var t = typeof(T);

            while (true)
            {
                if (view == null)
                {
                    return null;
                }
                if (view.GetType() == t)
                {
                    return (T)view;
                }

                if (view.Parent == null && view.TemplatedParent != null)
                {
                    view = view.TemplatedParent as FrameworkElement;
                }
                else
                {
                    view = view.Parent as FrameworkElement;
                }
            }
        }

        private void OneClicked()
        {
            // The digit keys 1 to 9 always send numpad key-downs with no mode check; among the
            // digits, only Zero changes its behaviour with the mode.
            SendKeyboardEventToCurrentFocus(VirtualKeyCode.NUMPAD1);
        }

        private void TwoClicked()
        {
            SendKeyboardEventToCurrentFocus(VirtualKeyCode.NUMPAD2);
        }

        private void ThreeClicked()
        {
            SendKeyboardEventToCurrentFocus(VirtualKeyCode.NUMPAD3);
        }

        private void FourClicked()
        {
            SendKeyboardEventToCurrentFocus(VirtualKeyCode.NUMPAD4);
        }

        private void FiveClicked()
        {
            SendKeyboardEventToCurrentFocus(VirtualKeyCode.NUMPAD5);
        }

        private void SixClicked()
        {
            SendKeyboardEventToCurrentFocus(VirtualKeyCode.NUMPAD6);
        }

        private void SevenClicked()
        {
            SendKeyboardEventToCurrentFocus(VirtualKeyCode.NUMPAD7);
        }

        private void EightClicked()
        {
            SendKeyboardEventToCurrentFocus(VirtualKeyCode.NUMPAD8);
        }

        private void NineClicked()
        {
            SendKeyboardEventToCurrentFocus(VirtualKeyCode.NUMPAD9);
        }

        private void UpClicked()
        {
            // In list mode, Up and Down move through the pick list instead of sending arrow keys.
            if (ShowListSelector)
            {
                MovePreviousList();
                return;
            }

            SendKeyboardEventToCurrentFocus(VirtualKeyCode.UP);
        }

        private void DownClicked()
        {
            if (ShowListSelector)
            {
                MoveNextList();
                return;
            }

            SendKeyboardEventToCurrentFocus(VirtualKeyCode.DOWN);
        }

        private void LeftClicked()
        {
            // Left and Right always send arrow keys, even in date mode; the date element commands
            // change the date instead.
            SendKeyboardEventToCurrentFocus(VirtualKeyCode.LEFT);
        }

        private void RightClicked()
        {
            SendKeyboardEventToCurrentFocus(VirtualKeyCode.RIGHT);
        }
        #endregion

        #region Key Board Methods

        //Method to send a key event to the controls current focused item , i.e. a text box.
        public void SendKeyboardEventToCurrentFocus(VirtualKeyCode inputKey)
        {
            // Simulates a key-down for inputKey through InputSimulator, which injects system-level
            // input, so the key reaches whichever window and control hold system focus, not a
            // chosen WPF element.
            InputSimulator.SimulateKeyDown(inputKey);
        }

        protected ColorTheme Theme
        {
            get { return _theme; }
            // Each assignment writes the theme's name to the TenKeyColorTheme setting and saves
            // the settings, so every toggle is stored at once; OnLoad parses the same name back.
            set
            {
                _theme = value;
                Properties.Settings.Default.TenKeyColorTheme = Theme.ToString();
                Properties.Settings.Default.Save();
            }
        }


        /// <summary>
        /// Applies a theme by setting every theme property, and each one raises PropertyChanged.
        /// Paired themes share a branch and differ only in Background, SubTextColor2 and
        /// DimTextBrush2, which are chosen with the conditional operator. The mixed themes take
        /// those secondary values from the opposite pair: DarkLight uses Light's background and
        /// secondary text values, and LightDark uses Dark's secondary brushes.
        /// </summary>
        public void SetTheme(ColorTheme theme)
        {
            Theme = theme;

            switch (theme)
            {
                case ColorTheme.Dark:
                case ColorTheme.DarkLight:
                    //light gray/blue color
                    NumPadButtonBrush1 = new SolidColorBrush("42414A".GetColorFromHexString());

                    //even lighter gray/blue
                    NumPadButtonBrush2 = new SolidColorBrush("474A4F".GetColorFromHexString());

                    ControlButtonBrush1 = "312C39".GetColorFromHexString();

                    ControlButtonBrush2 = "312C39".GetColorFromHexString();

                    Background = theme == ColorTheme.Dark ? Brushes.Black : new SolidColorBrush("E5E6E8".GetColorFromHexString());

                    //white
                    TextColor = Brushes.White;

                    //off white
                    SubTextColor = Brushes.WhiteSmoke;

                    // For Dark, SubTextColor2 is the same brush instance as SubTextColor; likewise
                    // DimTextBrush2 is DimTextBrush.
                    SubTextColor2 = theme == ColorTheme.Dark ? SubTextColor : new SolidColorBrush("302F37".GetColorFromHexString());

                    //black text when pressed
                    TextColorPressed = Brushes.Black;

                    //almost white when pressed
                    PressedBackground = Brushes.WhiteSmoke;

                    //pick list background color
                    HighlightColor = new SolidColorBrush("006184".GetColorFromHexString());

                    //very dim text color
                    DimTextBrush = Brushes.Gainsboro;

                    DimTextBrush2 = theme == ColorTheme.Dark ? DimTextBrush : new SolidColorBrush("45444C".GetColorFromHexString());

                    // The dark pair draws no button borders, using a zero thickness and a
                    // transparent brush; the light pair uses thickness 1 with a visible brush.
                    ButtonBorderThickness = 0;

                    NumPadButtonBorderBrush = Brushes.Transparent;

                    break;
                case ColorTheme.Light:
                case ColorTheme.LightDark:
                    NumPadButtonBrush1 = new SolidColorBrush("FCFCFC".GetColorFromHexString());

                    NumPadButtonBrush2 = Brushes.GhostWhite;
                    ControlButtonBrush1 = "D4D5D8".GetColorFromHexString();

                    ControlButtonBrush2 = "C2C5CA".GetColorFromHexString();

                    //light gray
                    Background = theme == ColorTheme.Light ? new SolidColorBrush("E5E6E8".GetColorFromHexString()) : new SolidColorBrush("101010".GetColorFromHexString());

                    TextColor = new SolidColorBrush("101010".GetColorFromHexString());

                    SubTextColor = new SolidColorBrush("302F37".GetColorFromHexString());

                    SubTextColor2 = theme == ColorTheme.Light ? SubTextColor : Brushes.WhiteSmoke;

                    TextColorPressed = Brushes.White;

                    //black pressed value
                    PressedBackground = new SolidColorBrush("101010".GetColorFromHexString());

                    //pick list background color
                    HighlightColor = new SolidColorBrush("5790C5".GetColorFromHexString());

                    //this is the blueish/purply color
                    DimTextBrush = new SolidColorBrush("45444C".GetColorFromHexString());

                    DimTextBrush2 = theme == ColorTheme.Light ? DimTextBrush : Brushes.Gainsboro;

                    ButtonBorderThickness = 1;


                    NumPadButtonBorderBrush = new SolidColorBrush("B8BCC2".GetColorFromHexString());

                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(theme));

            }
        }

        #endregion

        #region key fields

        private ICommand _backSpaceCommand;
        private ICommand _clearCommand;
        private ICommand _closeCommand;
        private string _day;
        private string _dayOfWeek;
        private ICommand _decimalCommand;
        private ICommand _downCommand;
        private ICommand _eightCommand;
        private ICommand _enterCommand;
        private ICommand _fiveCommand;
        private ICommand _fourCommand;
        private ICommand _leftCommand;
        private string _monthName;
        private string _monthNumber;
        private string _nextDay;
        private string _nextDayOfWeek;
        private string _nextMonthName;
        private string _nextMonthNumber;
        private string _nextYear;
        private ICommand _nineCommand;
        private ICommand _oneCommand;
        private string _previousDay;
        private string _previousDayOfWeek;
        private string _previousMonthName;
        private string _previousMonthNumber;
        private string _previousYear;
        private ICommand _rightCommand;
        /// <summary>
        /// Backs IsDayChecked, IsMonthChecked and IsYearChecked. DateElement.None means no element
        /// is selected.
        /// </summary>
        private DateElement _selectedDateElement;
        private ICommand _sevenCommand;
        private ICommand _sixCommand;
        private ICommand _threeCommand;
        private ICommand _twoCommand;
        private ICommand _upCommand;
        private string _year;
        private ICommand _zeroCommand;
        private ICommand _previousMonthCommand;
        private ICommand _nextMonthCommand;
        private ICommand _previousDayCommand;
        private ICommand _nextDayCommand;
        private ICommand _previousYearCommand;
        private ICommand _nextYearCommand;
        private bool _showDateSelector;
        private ICommand _changeKeyboardTypeCommand;
        private Brush _numPadButtonBrush1;
        private Brush _numPadButtonBrush2;
        private Brush _background;
        private Color _controlButtonBrush1;
        private Brush _textColor;
        private Brush _textColorPressed;
        private Brush _pressedBackground;
        private Brush _highlightColor;
        private Brush _dimTextBrush;
        private Brush _subTextColor;
        private Color _controlButtonBrush2;
        private double _buttonBorderThickness;
        private Brush _numPadButtonBorderBrush;
        private ICommand _toggleTheme;
        private ColorTheme _theme;
        private Brush _subTextColor2;
        private Brush _dimTextBrush2;
        private ICommand _functionCommand;
        private bool _showDecimalKey;
        private bool _showListSelector;
        /// <summary>
        /// The three visible list items; InvalidateListItems keeps them in step with
        /// _pickListIndex.
        /// </summary>
        private string _previousListItem;
        private string _currentListItem;
        private string _nextListItem;
        private ICommand _previousListCommand;
        private ICommand _nextListCommand;
        /// <summary>
        /// Null until a pick list is first loaded. Afterwards it holds the most recent list, set by
        /// the focus handler from a trait or a ComboBox, and later focus moves do not clear it.
        /// </summary>
        private List<string> _pickListValues = null;
        /// <summary>
        /// Index into _pickListValues. ShowPickListSelector and the Move list methods keep it
        /// within range whenever the list is non-empty.
        /// </summary>
        private int _pickListIndex;
        private ICommand _selectListItemCommand;
        #endregion

        #region Function Key Member

        public ICommand FunctionCommand
        {
            get
            {
                // The command passes its int parameter to FunctionClicked.
                return _functionCommand ?? (_functionCommand = new RelayCommand<int>(FunctionClicked));
            }
        }

        public bool ShowListSelector
        {
            get { return _showListSelector; }
            set
            {
                // Mirrors ShowDateSelector: turning the list selector on hides the date selector,
                // but leaves ShowDecimalKey unchanged.
                if (Set(nameof(ShowListSelector), ref _showListSelector, value))
                {
                    if (value)
                    {
                        ShowDateSelector= false;
                    }
                }
            }
        }

        public string PreviousListItem
        {
            get { return _previousListItem; }
            set
            {
                // The three list item properties change only through InvalidateListItems, and Set
                // raises PropertyChanged only when the value differs.
                Set(nameof(PreviousListItem), ref _previousListItem, value);             }
        }

        public string CurrentListItem
        {
            get { return _currentListItem; }
            set
            {
                Set(nameof(CurrentListItem), ref _currentListItem, value);
              
            }
        }

        public string NextListItem
        {
            get { return _nextListItem; }
            set
            {
                Set(nameof(NextListItem), ref _nextListItem, value);

            }
        }

        public ICommand PreviousListCommand
        {
            get
            {
                return _previousListCommand ?? (_previousListCommand = new RelayCommand(MovePreviousList));
            }
        }

        public ICommand NextListCommand
        {
            get
            {
                return _nextListCommand ?? (_nextListCommand = new RelayCommand(MoveNextList));
            }
        }

        public ICommand SelectListItemCommand
        {
            get
            {
                return _selectListItemCommand ?? (_selectListItemCommand = new RelayCommand(SelectListItem));
            }
        }

        public string DecimalString
        {
            get
            {
                // Read from CurrentCulture on each get and equal to the separator DecimalClicked
                // types; no notification is raised if the culture changes.
                return CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            }
        }

        private void SelectListItem()
        {
            // Selecting a list item behaves exactly like Enter, which in list mode writes
            // CurrentListItem into the focused editor or combo.
            EnterClicked();
        }

        private void MoveNextList()
        {
            // Steps forward and wraps: with three values, index 2 goes to 0. Requires
            // _pickListValues to be non-null. An empty list gives Count - 1 = -1, so the index
            // stays 0 and the items are cleared.
            if(_pickListIndex < _pickListValues.Count - 1)
            {
                _pickListIndex++;
            }
            else
            {
                _pickListIndex = 0;
            }

            InvalidateListItems();

        }

        /// <summary>
        /// With three values at index 0, the previous item is the last value, the current item is
        /// the first and the next item is the second; at index 2 the next item wraps to the first.
        /// A single value fills all three items. A null or empty list clears them. For a non-empty
        /// list the index must already be in range.
        /// </summary>
        private void InvalidateListItems()
        {
            if(_pickListValues == null || _pickListValues.Count == 0)
            {
                NextListItem = PreviousListItem = CurrentListItem = null;
                return;
            }

            CurrentListItem = _pickListValues[_pickListIndex];
            
            if(_pickListIndex == 0)
            {
                PreviousListItem = _pickListValues.Last();
            } 
            else if(_pickListIndex - 1 >= 0)
            {
                PreviousListItem = _pickListValues[_pickListIndex - 1];
            }

            if (_pickListIndex + 1 >= _pickListValues.Count)
            {
                NextListItem = _pickListValues.FirstOrDefault();
            }
            else
            {
                NextListItem = _pickListValues[_pickListIndex + 1];
            }
        }

        private void MovePreviousList()
        {
            // Steps back and wraps from 0 to the last index; an empty list leaves the index at 0,
            // and InvalidateListItems then clears the items.
            if(_pickListIndex > 0)
            {
                _pickListIndex--;
            }
            else if(_pickListValues.Count > 0)
            {
                _pickListIndex = _pickListValues.Count - 1;
            }

            InvalidateListItems();

        }
        #endregion Function Key Member END

        /// <summary>
        /// The parameterless form passes null on to OnLoad(RoutedEventArgs), which does not read
        /// its argument.
        /// </summary>
        public void OnLoad() => OnLoad(null);

        /// <summary>
        /// The window showing this pad; null when the pad is detached from its window.
        /// </summary>
        public Window AttachedWindow { get; private set; }

        public void AttachToWindow(Window window)
        {
            // Stores the window only; it does not show, position or own it.
            AttachedWindow = window;
        }

        public event EventHandler Disposed;

        /// <summary>
        /// The program's end of the pad: stops following the note-taking editors.
        /// </summary>
        public void Dispose()
        {
            // Runs ViewModelBase.Cleanup, then detaches from the navigator's CurrentEditorChanged
            // so later editor switches no longer reach this pad, and last raises Disposed.
            Cleanup();
            _noteTakingNavigator.CurrentEditorChanged -= OnCurrentEditorChanged;
            Disposed?.Invoke(this, EventArgs.Empty);
        }

        public void OnLoad(RoutedEventArgs routedEventArgs)
        {
            // Enum.TryParse is case-sensitive here and fails for an empty or unknown setting, in
            // which case Light is used. Either way, SetTheme writes the chosen theme back to
            // settings through Theme.
            if(!Enum.TryParse(Properties.Settings.Default.TenKeyColorTheme, out ColorTheme theme))
            {
                SetTheme(ColorTheme.Light);
            }
            else
            {
                SetTheme(theme);
            }
        }
    }
}
