/*
 * Backs one trait's editor row in a combined observation list. It loads the stored value for the
 * trait at the current plot, keeps a typed Value and its text form StringValue in step, and writes
 * changes back through map storage after a backup-log entry. Focus can advance on its own: when
 * the text reaches the trait length, when a pick-list entry is chosen, or when Tab, Down or Enter
 * is pressed. Each advance saves and then raises MoveNext. The _stopMoveNext flag suppresses
 * advancing while values load, and storage and palette events reload the value or icon.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

using AsyncAwaitBestPractices;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using ELBELIA.Alta.Logging;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.NoteTaking;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.ViewModels.NoteTaking;
using ELBELIA.Alta.ViewModels.Spatial;
using ELBELIA.Alta.Views;

using DorneBex.Mvvm.Notification;
using DorneBex.Mvvm.ViewModel;

using Microsoft.Extensions.Logging;

namespace ELBELIA.Alta.ViewModels;
public partial class CombineObservationViewModel : ViewModelBase, IDataErrorInfo, ITraitEditor
{
    #region Fields

    /// <summary>
    /// Receives one entry per changed value from Save, before the storage transaction runs.
    /// </summary>
    private readonly IBackupLog _backupLog;
    private readonly IFloatingTenKey _floatingTenKey;
    private readonly IIdentifierContext _identifierContext;
    private readonly IMapStorageAccess _mapStorageAccess;
    private readonly INavigator _navigator;
    private readonly INoteTakingNavigator _noteTakingNavigator;
    /// <summary>
    /// Owner of the row list; used to reach the previous row on Up and to report lost focus.
    /// </summary>
    private readonly CombineObservationsViewModel _parent;
    private readonly ITraitVisualRegistry _traitVisualRegistry;
    /// <summary>
    /// Key of the trait data shown for CurrentPosition. UpdateCurrentValue rebuilds it, and Save,
    /// the focus handler and the change filter all read it.
    /// </summary>
    private TraitDataKey _currentTraitDataKey;
    /// <summary>
    /// The generated HasFocus is set true in OnGotFocus and false on lost focus or a plot change.
    /// </summary>
    [ObservableProperty]
    private bool _hasFocus;
    /// <summary>
    /// Cached icon; cleared when the palette changes so the next Icon read creates a new one.
    /// </summary>
    private Object? _icon;
    /// <summary>
    /// Time the last MoveNext handlers finished; together with _lastMoveNextValue it blocks a
    /// repeat advance within 500 ms.
    /// </summary>
    private DateTime _lastMoveNext;
    private object? _lastMoveNextValue;
    /// <summary>
    /// Value as last loaded or saved; Save writes only when Value differs from it.
    /// </summary>
    private Object? _originalValue;
    /// <summary>
    /// While true, neither the Value setter nor TryMoveFocusNext advances focus. It starts true so
    /// the initial load in Create cannot move focus.
    /// </summary>
    private bool _stopMoveNext;
    /// <summary>
    /// Cached text of Value. The getter rebuilds it only when it is null or whitespace.
    /// </summary>
    private string? _stringValue;
    private Object? _value;
    #endregion //Fields

    #region Constructors

    /// <summary>
    /// Private so instances come from Create, which loads the current value before enabling
    /// auto-advance.
    /// </summary>
    private CombineObservationViewModel(Trait trait,
                                        IMapStorageAccess mapStorageAccess,
                                        INavigator navigator,
                                        INoteTakingNavigator noteTakingNavigator,
                                        IIdentifierContext identifierContext,
                                        ITraitVisualRegistry traitVisualRegistry,
                                        IFloatingTenKey floatingTenKey,
                                        IBackupLog backupLog,
                                        PlotPosition currentPosition,
                                        CombineObservationsViewModel parent,
                                        ILoggerFactory loggerFactory)
        : base(loggerFactory)
    {
        Trait = trait ?? throw new ArgumentNullException(nameof(trait));
        _mapStorageAccess = mapStorageAccess ?? throw new ArgumentNullException(nameof(mapStorageAccess));
        _navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
        _noteTakingNavigator = noteTakingNavigator ?? throw new ArgumentNullException(nameof(noteTakingNavigator));
        _identifierContext = identifierContext ?? throw new ArgumentNullException(nameof(identifierContext));
        _traitVisualRegistry = traitVisualRegistry ?? throw new ArgumentNullException(nameof(traitVisualRegistry));
        _floatingTenKey = floatingTenKey ?? throw new ArgumentNullException(nameof(floatingTenKey));
        _backupLog = backupLog ?? throw new ArgumentNullException(nameof(backupLog));
        CurrentPosition = currentPosition ?? throw new ArgumentNullException(nameof(currentPosition));
        // The parent is not null-checked, unlike the other arguments.
        _parent = parent;
        _stopMoveNext = true;

        // ColorPaletteChanged is subscribed through the class name, so Dispose must detach it or
        // the instance stays referenced.
        CustomTraitColorsSettingsViewModel.ColorPaletteChanged += OnColorPaletteChanged;
        _mapStorageAccess.TraitSaved += OnTraitSaved;
        _mapStorageAccess.TraitDataChanged += WhenTraitDataChanges;
    }

    #endregion //Constructors

    #region Properties

    public PlotPosition CurrentPosition { get; private set; }
    public FocusableEditor? Editor { get; private set; }
    /// <summary>
    /// Always false; changes are saved on focus loss and advance rather than tracked.
    /// </summary>
    public bool HasChanges => false;

    public Object Icon
    {
        get { return _icon ??= _traitVisualRegistry.CreateIcon(Trait.Name); }
    }

    public int MaxTraitLength
    {
        // Date entries get a fixed limit of 100 instead of the trait's own length.
        get { return Trait.DataType == DataType.DateTime ? 100 : Trait.Length; }
    }

    public string Name => Trait.DisplayName;

    public List<string>? SelectableValues => Trait?.PickListValues;

    /// <summary>
    /// Holds the value typed to match Trait.DataType: int, double, DateTime or string.
    /// </summary>
    public object? Value
    {
        get { return _value; }
        set
        {
            // Null and the empty string both clear the value and return before conversion, so
            // clearing never triggers auto-advance.
            if (value == null || (value as string) != null && string.IsNullOrEmpty((string?)value))
            {
                SetProperty(ref _value, null);

                return;
            }

            Object? valueObj;
            // Converts by data type with the current culture. Convert throws a FormatException for
            // text that does not parse, such as "abc" on an Integer trait.
            switch (Trait.DataType)
            {
                case DataType.Integer:
                    valueObj = Convert.ToInt32(value, CultureInfo.CurrentCulture);
                    break;

                case DataType.Numeric:
                    valueObj = Convert.ToDouble(value, CultureInfo.CurrentCulture);
                    break;

                case DataType.DateTime:
                    valueObj = Convert.ToDateTime(value, CultureInfo.CurrentCulture);
                    break;

                case DataType.ASCII:
                    valueObj = Convert.ToString(value, CultureInfo.CurrentCulture);
                    break;

                default:
                    // Any other data type is rejected here, and the same rule is repeated in
                    // StringValue, OnKeyDown, SaveTraitData and UpdateCurrentValue.
                    throw new ArgumentOutOfRangeException();
            }

            SetProperty(ref _value, valueObj);
            //we don't want to wait on this task so we fire and forget
            //also we background it to ensure the value is set before we move on
            if (!_stopMoveNext && (Trait.DataType == DataType.DateTime || StringValue.Length >= Trait.Length))
            {
                Task.Run(TryMoveFocusNext)
                    .SafeFireAndForget();
            }
        }
    }

    /// <summary>
    /// Error and the indexer report no validation errors for any column.
    /// </summary>
    public string Error => string.Empty;

    public string? this[string columnName] => null;

    public Trait Trait
    {
        get;
    }

    /// <summary>
    ///     This property is the string version of the <see cref="Value" /> property.  This is the primary property for
    ///     searching using the suggestion box if the <see cref="Trait" /> is a picklist.
    /// </summary>
    public string StringValue
    {
        get
        {
            // An empty or whitespace cache is rebuilt from Value. A Value of the wrong type for
            // the trait yields an empty string.
            if (string.IsNullOrWhiteSpace(_stringValue))
            {
                switch (Trait.DataType)
                {
                    case DataType.Integer:
                        _stringValue = Value is int intValue ? intValue.ToString(CultureInfo.CurrentCulture) : string.Empty;
                        break;

                    case DataType.Numeric:
                        _stringValue = Value is double doubleValue ? doubleValue.ToString(CultureInfo.CurrentCulture) : string.Empty;
                        break;

                    case DataType.DateTime:
                        // Dates show in the current culture's short date form, without the time.
                        _stringValue = Value is DateTime dateValue ? dateValue.ToShortDateString() : string.Empty;
                        break;

                    case DataType.ASCII:
                        _stringValue = Value == null ? string.Empty : Value.ToString();
                        break;

                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            return _stringValue;
        }
        set
        {
            // The new text goes through the Value setter, which converts it and may already start
            // an advance.
            if (SetProperty(ref _stringValue, value))
            {
                Value = value;
                // A pick-list entry shorter than Trait.Length advances here. Longer entries are
                // left to the Value setter's own length rule.
                if (Trait.IsPickList &&
                    (SelectableValues).Contains(value) &&
                    value.Length < Trait.Length)
                {
                    TryMoveFocusNext()!
                        .SafeFireAndForget();
                }
            }
            else if (value != null && Trait.IsPickList && (SelectableValues?.Contains(value) ?? false))
            {
                TryMoveFocusNext()!
                    .SafeFireAndForget();
            }
        }
    }
    #endregion Properties

    #region Public/Protected Methods

    /// <summary>
    /// Builds the row, awaits the first load of its value, and only then clears _stopMoveNext so
    /// loading cannot move focus.
    /// </summary>
    public static async Task<CombineObservationViewModel> Create(Trait trait,
                                                                 IMapStorageAccess mapStorageAccess,
                                                                 INavigator navigator,
                                                                 INoteTakingNavigator noteTakingNavigator,
                                                                 IIdentifierContext identifierContext,
                                                                 ITraitVisualRegistry traitVisualRegistry,
                                                                 IFloatingTenKey floatingTenKey,
                                                                 IBackupLog backupLog,
                                                                 PlotPosition currentPosition,
                                                                 CombineObservationsViewModel parent,
                                                                 ILoggerFactory loggerFactory)
    {
        var vm = new CombineObservationViewModel(trait,
                                                 mapStorageAccess,
                                                 navigator,
                                                 noteTakingNavigator,
                                                 identifierContext,
                                                 traitVisualRegistry,
                                                 floatingTenKey,
                                                 backupLog,
                                                 currentPosition,
                                                 parent,
                                                 loggerFactory);
        await vm.UpdateCurrentValue()
            .ConfigureAwait(false);
        vm._stopMoveNext = false;

        return vm;
    }

    /// <summary>
    ///     This method changes which plot the Editor is being shown for.  Called by
    ///     <see cref="CombineObservationsViewModel" />
    /// </summary>
    /// <param name="selectedPlot"></param>
    /// <param name="preventMoveNext"></param>
    /// <returns></returns>
    public async Task ChangePlot(PlotPosition selectedPlot, bool preventMoveNext = true)
    {
        CurrentPosition = selectedPlot;

        _stopMoveNext = preventMoveNext;

        await UpdateCurrentValue()
            .ConfigureAwait(false);
        _stopMoveNext = false;
        HasFocus = false;
    }

    public bool Focus()
    {
        // Returns false when no editor has been loaded yet.
        return Editor != null && Editor.Focus();
    }

    /// <summary>
    /// Always false, matching HasChanges.
    /// </summary>
    public bool HasChangeForPlot(PlotKey plotKey)
    {
        return false;
    }
    public event EventHandler<AsyncEventArgs>? MoveNext;
    /// <summary>
    ///     Raises the <see cref="MoveNext" /> event.  This is used to control
    ///     which <see cref="CombineObservationViewModel" /> gets focus next.
    /// </summary>
    /// <returns></returns>
    public async Task NotifyMoveNext()
    {
        // The value is recorded before the handlers run and the time after they finish.
        // TryMoveFocusNext compares both to skip a repeat within 500 ms.
        _lastMoveNextValue = Value;
        await MoveNext.InvokeAsync(this, new AsyncEventArgs())
            .ConfigureAwait(false);
        _lastMoveNext = DateTime.Now;
    }

    /// <summary>
    /// Writes only on a real change against _originalValue. For example, 5 to 5 skips, 5 to null
    /// deletes, and null to 7 saves. The backup log is written before the transaction.
    /// </summary>
    public async Task Save()
    {
        if ((Value != null && !Value.Equals(_originalValue)) ||
            (Value == null && _originalValue != null))
        {
            await LogToBackupLog(_currentTraitDataKey, StringValue)
                .ConfigureAwait(false);

            await _mapStorageAccess.Storage.DoInTransaction(async ct =>
            {
                // In range/row order, the plot row is saved first; a missing plot is created as
                // NotSampled.
                if (_navigator.NavigationOrder == NavigationOrder.RangeRow)
                {
                    var plot = await _mapStorageAccess.CachedStorage.GetPlot(_currentTraitDataKey.PlotKey)
                                       .ConfigureAwait(false) ?? new Plot(_currentTraitDataKey.PlotKey) { Status = PlotStatus.NotSampled };
                    await _mapStorageAccess.Storage.SavePlot(plot)
                        .ConfigureAwait(false);

                    var repetitiveId = Trait.Repetitive ? RepetitiveId.Today : RepetitiveId.None;
                    int? sequenceNumber = await _mapStorageAccess.Storage.GetSequenceNumber(plot.Key,
                                                                       NavigationOrder.RangeRow,
                                                                       repetitiveId)
                                                                 .ConfigureAwait(false);

                    // The sequence number is set when none exists or it is zero or more. A
                    // negative stored number is left as it is.
                    if (!sequenceNumber.HasValue || sequenceNumber.Value >= 0)
                    {
                        await _mapStorageAccess.Storage.SetSequenceNumber(plot.Key,
                                                                          NavigationOrder.RangeRow,
                                                                          repetitiveId)
                            .ConfigureAwait(false);
                    }
                }

                await SaveTraitData(_currentTraitDataKey, Value)
                    .ConfigureAwait(false);
                // Updating inside the transaction makes the next Save a no-op until Value changes
                // again.
                _originalValue = Value;
            }, CancellationToken.None)
                .ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Holds off auto-advance until a plot change or the Enter path clears the flag.
    /// </summary>
    public void WaitForChange()
    {
        _stopMoveNext = true;
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        // Detaches the events from the constructor and LoadEditor so static and storage publishers
        // no longer reference this instance.
        CustomTraitColorsSettingsViewModel.ColorPaletteChanged -= OnColorPaletteChanged;
        _mapStorageAccess.TraitSaved -= OnTraitSaved;
        _mapStorageAccess.TraitDataChanged -= WhenTraitDataChanges;
        if (Editor != null)
        {
            Editor.GotFocus -= OnEditorGotFocused;
            Editor.LostFocus -= OnEditorLostFocus;
        }
    }

    #endregion //Public/Protected Methods
    #region Private Methods

    /// <summary>
    /// Moves the focus handlers from the previous editor to the new one, so only one editor drives
    /// this row. A null argument just detaches.
    /// </summary>
    [RelayCommand]
    private void LoadEditor(FocusableEditor? obj)
    {
        if (Editor != null)
        {
            Editor.GotFocus -= OnEditorGotFocused;
            Editor.LostFocus -= OnEditorLostFocus;
        }

        Editor = obj;
        if (Editor != null)
        {
            Editor.GotFocus += OnEditorGotFocused;
            Editor.LostFocus += OnEditorLostFocus;
        }
    }

    /// <summary>
    /// Writes one backup-log entry for a trait value. On any exception it logs the error and posts
    /// a notification whose Retry action calls this method again with the original value.
    /// </summary>
    private async Task LogToBackupLog(TraitDataKey traitData, [LocalizableAttribute(false)] string value)
    {
        try
        {
            if (value == null)
            {
                value = string.Empty;
            }

            // The list only decides whether LogTraitData is called; that call receives the key and
            // the value, not the list.
            IList<string>? logEntry = null;

            // Identifier maps read the position from identifier data stored under "RangeRow"; if
            // none is found, nothing is logged.
            if (_mapStorageAccess.MapContext.MapType == MapType.Identifier)
            {
                var identifierData = await _mapStorageAccess.CachedStorage
                                                            .GetIdentifierData(new IdentifierDataKey("RangeRow",
                                                                                 new PlotKey(traitData.PlotKey.PlotRange, traitData.PlotKey.PlotRow)))
                                                            .ConfigureAwait(false);

                // ReSharper disable once CanSimplifyNullCheck
                if (identifierData != null)
                {
                    var rangeRow = identifierData.Value.ToString();
                    logEntry = new List<string>
                               {
                                   DateTime.Now.ToShortDateString(),
                                   DateTime.Now.ToLongTimeString(),
                                   PhysicalToDisplayConverter.GetRangeFromFourRowString(rangeRow!),
                                   PhysicalToDisplayConverter.GetRowFromFourRowString(rangeRow!),
                                   Trait.Name,
                                   value
                               };
                }
            }
            else
            {
                // Other maps convert the physical range and row into display coordinates.
                var position = _mapStorageAccess.PlotDisplayConverter
                                                .CalculateDisplayPosition(new PlotPosition(traitData.PlotKey.PlotRange,
                                                                              traitData.PlotKey.PlotRow));

                logEntry = new List<string>
                           {
                               DateTime.Now.ToShortDateString(),
                               DateTime.Now.ToLongTimeString(),
                               position.Range.ToString(CultureInfo.InvariantCulture),
                               position.Row.ToString(CultureInfo.InvariantCulture),
                               Trait.Name,
                               value
                           };
            }

            if (logEntry != null)
            {
                // The value parameter is sent, not the current StringValue.
                await _backupLog.LogTraitData(_mapStorageAccess,
                                               _identifierContext,
                                               traitData,
                                               value)
                                .ConfigureAwait(false);
            }
        }
        catch (Exception ex)
        {
            // The original value is kept for the retry. "[NULL]" replaces an empty value only in
            // the error text.
            var retryValue = value;
            if (string.IsNullOrEmpty(value))
            {
                value = "[NULL]";
            }

            Logger.LogError(ex, "Failed to log trait ({Trait}, {Value}) to backup log", Trait.Name, value);
            var msg = string.Format(Properties.Resource.FailedLogTrait_BackupLog, Trait.DisplayName, value);
            UserNotificationPost.SendError(msg,
                                                 Properties.Resource.BackupLogError,
                                                 NotificationAction.ForAction(async () => await LogToBackupLog(traitData, retryValue)
                                                                                              .ConfigureAwait(false),
                                                                              Properties.Resource.MessageBtnRetry,
                                                                              true),
                                                 NotificationAction.NoOp(Properties.Resource.MessageBtn_Ignore));
        }
    }

    /// <summary>
    /// Clearing the cache makes the next Icon read build an icon with the new palette.
    /// </summary>
    private void OnColorPaletteChanged(object sender, EventArgs e)
    {
        _icon = null;
        OnPropertyChanged(nameof(Icon));
    }

    /// <summary>
    ///     Called whenever the <i>inner</i> editor gains focus.  This method simply calls
    ///     <see cref="OnGotFocus" />.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnEditorGotFocused(object? sender, EventArgs e)
    {
        OnGotFocus();
    }

    /// <summary>
    ///     Called whenever the <i>inner</i> editor loses focus.  This method simply calls
    ///     <see cref="OnLostFocus" />.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnEditorLostFocus(object? sender, EventArgs e)
    {
        // The save runs fire-and-forget so the event handler does not block on storage.
        OnLostFocus()
            .SafeFireAndForget();
    }

    /// <summary>
    /// Marks this cell current for note taking in range/row order and seeds the ten-key dates for
    /// date traits, using today when the row is empty. Selecting all text lets typing replace the
    /// value.
    /// </summary>
    [RelayCommand]
    private void OnGotFocus()
    {
        if (_navigator.NavigationOrder == NavigationOrder.RangeRow)
        {
            _noteTakingNavigator.SetCurrent(_currentTraitDataKey);
        }

        if (Trait.DataType == DataType.DateTime)
        {
            _floatingTenKey.ViewModel
                           .UpdateDates(_value != null
                                            ? Convert.ToDateTime(_value, CultureInfo.CurrentCulture)
                                            : DateTime.Now);
        }

        Editor?.SelectAll();
        HasFocus = true;
    }

    /// <summary>
    /// Tab and Down advance if not yet handled. Return, or PageDown and Right on a date trait, run
    /// the Enter path. Up on a date trait may move to the previous row; other keys on a date trait
    /// go to the date key handler. Any other key does nothing.
    /// </summary>
    [RelayCommand]
    private async Task OnKeyDown(KeyPressArgs keyEvent)
    {
        if (keyEvent.Key is Key.Tab or Key.Down)
        {
            if (!keyEvent.Handled)
            {
                keyEvent.Handled = true;

                await TryMoveFocusNext()!
                    .ConfigureAwait(false);
            }
        }
        else
        {
            var isEnter = false;
            // Return skips the branches below and falls through to the Enter handling with isEnter
            // false.
            if (keyEvent.Key == Key.Return)
            {
            }
            else if (Trait.DataType == DataType.DateTime)
            {
                if (keyEvent.Key is Key.PageDown or Key.Right or Key.Down)
                {
                    isEnter = true;
                }
                else
                {
                    if (keyEvent.Key == Key.Up)
                    {
                        OnPreviewKeyDown(keyEvent);
                        if (keyEvent.Handled)
                        {
                            return;
                        }
                    }

                    DateTimeTraitData.HandleDateTimeKeyPress(keyEvent, _floatingTenKey);

                    return;
                }
            }
            else if (!isEnter)
            {
                return;
            }

            Logger.LogDebug("ENTER pressed");
            if (keyEvent.Handled)
            {
                Logger.LogDebug("ENTER already handled");
                return;
            }

            // Blocks the Value setter from starting a second advance while the value is filled in
            // below.
            _stopMoveNext = true; //make sure we don't re-enter
            // An empty row is filled from the trait default. For dates, Return takes the ten-key's
            // selected date and PageDown or Right keep Value.
            if (string.IsNullOrWhiteSpace(StringValue))
            {
                OnPropertyChanging(nameof(StringValue));

                object? valAsObj;
                switch (Trait.DataType)
                {
                    case DataType.Integer:
                        valAsObj = TraitEditViewModel.ConvertDefaultValue<int?>(Trait.DataType, Trait.DefaultValue);
                        break;

                    case DataType.Numeric:
                        valAsObj = TraitEditViewModel.ConvertDefaultValue<double?>(Trait.DataType, Trait.DefaultValue);
                        break;

                    case DataType.DateTime:
                        valAsObj = isEnter
                            ? Value
                            : _floatingTenKey.ViewModel.SelectedDate;

                        break;

                    case DataType.ASCII:
                        valAsObj = Trait.DefaultValue as string;
                        break;

                    default:
                        throw new ArgumentOutOfRangeException();
                }

                Value = valAsObj;
                OnPropertyChanged(nameof(StringValue));
            }
            else if (Trait.DataType == DataType.DateTime)
            {
                OnPropertyChanging(nameof(StringValue));
                Value = _floatingTenKey.ViewModel.SelectedDate;
                OnPropertyChanged(nameof(StringValue));
            }

            // The flag is cleared before the explicit advance, because TryMoveFocusNext returns
            // early while it is set.
            _stopMoveNext = false;
            await TryMoveFocusNext()!
                .ConfigureAwait(false);
        }
    }

    /// <summary>
    ///     This method saves the value whenever the <i>outer</i> editor loses focus and then notifies the parent.
    /// </summary>
    [RelayCommand]
    private async Task OnLostFocus()
    {
        HasFocus = false;

        await Save()
            .ConfigureAwait(false);

        // The parent is told only after the save has completed.
        _parent.OnLostFocus(this);
    }

    [RelayCommand]
    private void OnPreviewKeyDown(KeyPressArgs keyPressArgs)
    {
        if (keyPressArgs.Handled)
        {
            return;
        }

        // Tab and Down are marked handled so the editor does not process them, and then the row
        // advances in the background.
        if (keyPressArgs.Key == Key.Tab ||
            keyPressArgs.Key == Key.Down)
        {
            keyPressArgs.Handled = true;

            TryMoveFocusNext()!
                .SafeFireAndForget();
        }

        if (keyPressArgs.Key == Key.Up)
        {
            // The first row (index 0), or a row missing from the list (-1), leaves Up unhandled.
            int j = _parent.CombineObservations.IndexOf(this);
            if (j > 0)
            {
                keyPressArgs.Handled = true;
                _parent.CombineObservations[j - 1]
                       .Focus();
            }
        }
    }

    /// <summary>
    ///     This method updates the inner editor based on any <see cref="Trait" /> that may have changed with its value.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private async void OnTraitSaved(object? sender, TraitSavedEventArgs e)
    {
        if (Trait == null || !Trait.Equals(e.Trait))
        {
            return;
        }

        await e.HandleAsync(async () =>
               {
                   await UpdateCurrentValue()
                       .ConfigureAwait(false);
               })
               .ConfigureAwait(false);
    }

    /// <summary>
    /// Saves a value of the type the trait expects; anything else deletes the stored entry. For
    /// example, a null, or an int on a Numeric trait, deletes, and so does an empty string on an
    /// ASCII trait.
    /// </summary>
    private async Task SaveTraitData(TraitDataKey key, Object? value)
    {
        switch (Trait.DataType)
        {
            case DataType.Integer:
                if (value is int intValue)
                {
                    await _mapStorageAccess.Storage.SavePlotData(intValue, key)
                                           .ConfigureAwait(false);
                }
                else
                {
                    await _mapStorageAccess.Storage.DeletePlotData(key)
                                           .ConfigureAwait(false);
                }

                break;

            case DataType.Numeric:
                if (value is double doubleValue)
                {
                    await _mapStorageAccess.Storage.SavePlotData(doubleValue, key)
                                           .ConfigureAwait(false);
                }
                else
                {
                    await _mapStorageAccess.Storage.DeletePlotData(key)
                                           .ConfigureAwait(false);
                }

                break;

            case DataType.DateTime:
                if (value is DateTime dateTime)
                {
                    await _mapStorageAccess.Storage.SavePlotData(dateTime, key)
                                           .ConfigureAwait(false);
                }
                else
                {
                    await _mapStorageAccess.Storage.DeletePlotData(key)
                                           .ConfigureAwait(false);
                }

                break;

            case DataType.ASCII:
                if (value is string strValue &&
                    !string.IsNullOrEmpty(strValue))
                {
                    await _mapStorageAccess.Storage.SavePlotData(strValue, key)
                                           .ConfigureAwait(false);
                }
                else
                {
                    await _mapStorageAccess.Storage.DeletePlotData(key)
                                           .ConfigureAwait(false);
                }

                break;

            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    ///     Processes the <see cref="E:PreviewTextInput" />
    /// </summary>
    /// <param name="e"></param>
    [RelayCommand]
    private void TextPreview(TextCompositionEventArgs e)
    {
        if (Trait.DataType == DataType.Integer)
        {
            if (!int.TryParse(e.Text, out _))
            {
                e.Handled = true;
            }
        }

        if (Trait.DataType != DataType.Numeric)
        {
            return;
        }

        if (string.IsNullOrWhiteSpace(e.Text))
        {
            e.Handled = true;
        }
        else if (!double.TryParse(e.Text,
                                  NumberStyles.Float,
                                  CultureInfo.CurrentCulture,
                                  out _))
        {
            string sep = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            // A lone separator is accepted only while the current text has none.
            if ((e.Text == sep))
            {
                if (!string.IsNullOrEmpty(StringValue) &&
                    StringValue.Contains(sep))
                {
                    e.Handled = true; //no more than one separator
                }
            }
            else if (e.Text.EndsWith(sep))
            {
                //we want to work out if the decimal point is anywhere
                //else in the string and if so ignore the entry
                string asDouble = e.Text.Replace(sep, string.Empty);

                // Every separator is stripped. More than one removed means a repeated separator;
                // for example, "1.2." becomes "12", and 2 + 1 is not 4, so it is blocked.
                if ((asDouble.Length + sep.Length) != e.Text.Length)
                {
                    e.Handled = true; //more than one separator
                }

                if (!double.TryParse(asDouble,
                                     NumberStyles.Float,
                                     CultureInfo.CurrentCulture,
                                     out _))
                {
                    e.Handled = true;
                }
            }
            else
            {
                e.Handled = true;
            }
        }
    }

    /// <summary>
    /// Advances only when allowed and not a repeat. The value is saved before MoveNext is raised,
    /// so the next row sees stored data.
    /// </summary>
    private async Task TryMoveFocusNext()
    {
        ILogger? logger = Logger;
        if (_stopMoveNext)
        {
            return;
        }

        // A repeat is Value being the same object recorded by NotifyMoveNext, with less than 500
        // ms since that advance finished.
        if (Value == _lastMoveNextValue &&
            (DateTime.Now - _lastMoveNext).TotalMilliseconds < 500d)
        {
            logger.LogWarning("Preventing auto advance because the event was just raised for the same value");
            return;
        }

        logger.LogDebug("Saving {Trait} with value {StringValue} and advancing next",
                         Trait.Name,
                         StringValue);

        await Save()
            .ConfigureAwait(false);
        await NotifyMoveNext()
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Reloads the value for CurrentPosition from cached storage. Repetitive traits read today's
    /// entry.
    /// </summary>
    private async Task UpdateCurrentValue()
    {
        // Clearing the cache makes StringValue rebuild its text from the new Value.
        _stringValue = null;
        var repetitiveId = Trait.Repetitive ? RepetitiveId.Today : RepetitiveId.None;
        _currentTraitDataKey = new TraitDataKey(Trait.Name,
                                                repetitiveId,
                                                new PlotKey(CurrentPosition));

        var traitData = await _mapStorageAccess.CachedStorage.GetPlotData(_currentTraitDataKey)
                                               .ConfigureAwait(false);
        if (_currentTraitDataKey != null && traitData?.Value != null)
        {
            // _originalValue is assigned before Value, so a later Save sees no change for the
            // loaded value.
            Value = _originalValue = Trait.DataType switch
                                     {
                                         DataType.Integer  => (int?)traitData.Value,
                                         DataType.Numeric  => (double?)traitData.Value,
                                         DataType.DateTime => (DateTime?)traitData.Value,
                                         DataType.ASCII    => traitData.Value,
                                         _                 => throw new ArgumentOutOfRangeException()
                                     };
        }
        else
        {
            _originalValue = null;
            Value = null;
        }

        // These notifications refresh bindings that do not change through the Value setter.
        OnPropertyChanged(nameof(Trait));
        OnPropertyChanged(nameof(Name));
        OnPropertyChanged(nameof(MaxTraitLength));
        OnPropertyChanged(nameof(StringValue));
    }

    /// <summary>
    /// Reloads when the changed key is the current key or names the same trait. A change to this
    /// trait at another plot also reloads.
    /// </summary>
    private async void WhenTraitDataChanges(object? sender, PlotDataChangedEventArgs<TraitDataKey> e)
    {
        if (e.DataKey != _currentTraitDataKey && e.DataKey.TraitName != Trait.Name)
        {
            return;
        }

        await e.HandleAsync(async () =>
               {
                   await UpdateCurrentValue()
                       .ConfigureAwait(false);
               })
               .ConfigureAwait(false);
    }
    #endregion Private Methods
}
