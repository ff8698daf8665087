/*
 * Edits the countdown cycle settings as five bindable choices: it loads them from ISettings,
 * tracks which ones differ from the stored data, and writes them back on Save. Each property
 * change runs a partial hook. The hook compares the new value with the stored CountdownCycleData
 * and sets or clears one bit in _dirtyFlags through SetDirty, which also keeps the parent list's
 * dirty-child set in step. The settings change event reloads the choices, and Dispose detaches
 * that handler. Validation attributes feed HasErrors, which is exposed as IsInvalid.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ELBELIA.Alta.Messaging;
using ELBELIA.Alta.Setup;
using DorneBex.Core;
using DorneBex.Mvvm.ViewModel;
using DorneBex.Mvvm.ViewModel.Validation;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

namespace ELBELIA.Alta.ViewModels.Setup;

[Injectable(InjectAs.Transient)]
public partial class HarvestCycleSetupViewModel : ViewModelBase, IPreferenceSetupItem
{
    private readonly ISettings _settings;
    /// <summary>
    /// One bit per edited choice that differs from the stored data; IsDirty is true while any bit
    /// is set.
    /// </summary>
    private HarvestCycleDirtyFlags _dirtyFlags;

    /// <summary>
    /// Inclusive bounds for CountdownTime, applied by the validation attributes on that field.
    /// </summary>
    public const ushort CountdownTimeMinimum = 1;
    public const ushort CountdownTimeMaximum = 60;

    public HarvestCycleSetupViewModel(ISettings settings)
    {
        _settings = settings ?? throw new ArgumentNullException(nameof(settings));
        // Reload whenever the settings raise their change event; Dispose removes this handler.
        _settings.CountdownCycleDataChanged += WhenCountdownCycleDataChanges;

        // Parent is still null here, so the change hooks fired by this load only adjust
        // _dirtyFlags.
        RefreshProperties();
    }

    #region Public Properties

    [NotifyDataErrorInfo]
    [NotifyPropertyChangedFor(nameof(IsInvalid))]
    [EnumDefined]
    [ObservableProperty]
    private CycleButtonMode _selectedButtonMode;

    [NotifyDataErrorInfo]
    [NotifyPropertyChangedFor(nameof(IsInvalid))]
    [EnumDefined]
    [ObservableProperty]
    private CountdownDisplay _selectedCountdownDisplay;

    [NotifyDataErrorInfo]
    [NotifyPropertyChangedFor(nameof(IsInvalid))]
    [EnumDefined]
    [ObservableProperty]
    private CycleButtonStyle _selectedButtonStyle;

    [NotifyDataErrorInfo]
    [NotifyPropertyChangedFor(nameof(IsInvalid))]
    [EnumDefined]
    [ObservableProperty]
    private CycleButtonPosition _selectedButtonPosition;

    /// <summary>
    /// A value outside 1 to 60 is still stored but raises a validation error, which turns IsInvalid
    /// true.
    /// </summary>
    [NotifyDataErrorInfo]
    [NotifyPropertyChangedFor(nameof(IsInvalid))]
    [GreaterThanOrEqualTo(CountdownTimeMinimum)]
    [LessThanOrEqualTo(CountdownTimeMaximum)]
    [ObservableProperty]
    private ushort _countdownTime;

    public IPersistableSetupList? Parent { get; private set; }
    ISettingPanelItem? IParentedSettingPanelItem.Parent => Parent as ISettingPanelItem;

    public bool IsDirty => _dirtyFlags != HarvestCycleDirtyFlags.None;
    public bool IsInvalid => HasErrors;

    #endregion Public Properties

    #region Public Methods

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        if (disposing)
        {
            // Without this the settings object keeps a reference to this view model through the
            // handler.
            _settings.CountdownCycleDataChanged -= WhenCountdownCycleDataChanges;
        }
    }

    public void OnCreate(IPersistableSetupList parent) => Parent = parent;

    public Task Save()
    {
        // Only write when some choice differs; the flags are cleared either way.
        if (IsDirty)
        {
            var cycleData = _settings.CountdownCycleData;
            // The enum choices map back to the stored booleans, e.g. Fixed gives IsFixedStyle true
            // and Floating gives false.
            cycleData.InCountdownMode = SelectedButtonMode == CycleButtonMode.Countdown;
            cycleData.CountdownDisplay = SelectedCountdownDisplay;
            cycleData.IsFixedStyle = SelectedButtonStyle == CycleButtonStyle.Fixed;
            cycleData.InRightPosition = SelectedButtonPosition == CycleButtonPosition.Right;
            cycleData.CountdownTime = CountdownTime;

            _settings.SaveCountdownCycleData(cycleData);
        }

        SetDirty(HarvestCycleDirtyFlags.None);
        return Task.CompletedTask;
    }

    public void Undo()
    {
        // Setting a property to the value it already holds raises no change hook, so a bit can
        // stay set; the explicit reset clears all flags and removes this item from the parent's
        // dirty set.
        RefreshProperties();
        SetDirty(HarvestCycleDirtyFlags.None);
    }

    #endregion Public Methods

    #region Private Methods

    private void WhenCountdownCycleDataChanges(object? sender, EventArgs e) => RefreshProperties();

    private void RefreshProperties()
    {
        SelectedButtonMode = _settings.CountdownCycleData.InCountdownMode ? CycleButtonMode.Countdown : CycleButtonMode.Cycle;
        SelectedCountdownDisplay = _settings.CountdownCycleData.CountdownDisplay;
        SelectedButtonStyle = _settings.CountdownCycleData.IsFixedStyle ? CycleButtonStyle.Fixed : CycleButtonStyle.Floating;
        SelectedButtonPosition = _settings.CountdownCycleData.InRightPosition ? CycleButtonPosition.Right : CycleButtonPosition.Left;
        CountdownTime = _settings.CountdownCycleData.CountdownTime;
    }

    [SuppressMessage("Major Code Smell", "S3358:Ternary operators should not be nested", Justification = "As clear as it is")]
    private void SetDirty(HarvestCycleDirtyFlags flag, bool isDirty = false)
    {
        // None clears every bit; otherwise the bit is added or removed. Example: flags 0, mode
        // edited (bit 1) gives 1, time edited (bit 16) gives 17, mode set back gives 16, so
        // IsDirty stays true.
        _dirtyFlags = flag is HarvestCycleDirtyFlags.None
            ? HarvestCycleDirtyFlags.None
            : isDirty
                ? _dirtyFlags | flag
                : _dirtyFlags & ~flag;

        if (Parent is not null)
        {
            if (IsDirty)
            {
                Parent.AddDirtyChild(this);
            }
            else
            {
                Parent.RemoveDirtyChild(this);
            }
        }

        // Used b/c IsDirty is really a calculated property rather than an actual backing store variable
        OnPropertyChanged(nameof(IsDirty));
    }

    /// <summary>
    /// Each hook compares against the stored data, not the previous value, so returning a choice to
    /// its saved value clears its bit.
    /// </summary>
    partial void OnSelectedButtonModeChanged(CycleButtonMode value) => SetDirty(HarvestCycleDirtyFlags.ButtonModeDirty, (value == CycleButtonMode.Countdown) != _settings.CountdownCycleData.InCountdownMode);

    partial void OnSelectedCountdownDisplayChanged(CountdownDisplay value) => SetDirty(HarvestCycleDirtyFlags.CountdownDisplayDirty, value != _settings.CountdownCycleData.CountdownDisplay);

    partial void OnSelectedButtonStyleChanged(CycleButtonStyle value) => SetDirty(HarvestCycleDirtyFlags.ButtonStyleDirty, (value == CycleButtonStyle.Fixed) != _settings.CountdownCycleData.IsFixedStyle);

    partial void OnSelectedButtonPositionChanged(CycleButtonPosition value) => SetDirty(HarvestCycleDirtyFlags.ButtonPositionDirty, (value == CycleButtonPosition.Right) != _settings.CountdownCycleData.InRightPosition);

    partial void OnCountdownTimeChanged(ushort value) => SetDirty(HarvestCycleDirtyFlags.CountdownTimeDirty, value != _settings.CountdownCycleData.CountdownTime);

    #endregion Private Methods

    #region Private Classes

    [Flags]
    private enum HarvestCycleDirtyFlags
    {
        None = 0,
        ButtonModeDirty = 1 << 0,
        CountdownDisplayDirty = 1 << 1,
        ButtonStyleDirty = 1 << 2,
        ButtonPositionDirty = 1 << 3,
        CountdownTimeDirty = 1 << 4,
    }

    #endregion Private Classes
}
