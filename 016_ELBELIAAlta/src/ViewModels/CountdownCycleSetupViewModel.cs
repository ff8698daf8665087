/*
 * Edits the countdown or cycle settings by mirroring one CountdownCycleData record into pairs of
 * opposite booleans: mode, style and position. The generated change hooks keep each pair opposite,
 * and the three size flags drive FloatingButtonSize. Values are loaded from ISettings when
 * constructed, on the settings-changed event, on cancel, and from NotificationMessage broadcasts.
 * Saving builds a new record from the flags and stores it through ISettings. It then hides the
 * screen. _saving blocks the changed event from reloading fields in the middle of a save.
 */
using AsyncAwaitBestPractices;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using ELBELIA.Alta.Messaging;
using ELBELIA.Alta.Plugins;
using ELBELIA.Alta.Properties;
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.Notification;
using DorneBex.Mvvm.ViewModel;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

namespace ELBELIA.Alta.ViewModels;

[Injectable(InjectAs.Transient)]
public sealed partial class CountdownCycleSetupViewModel : ScreenViewModel<CountdownCycleSetupMessage>
{
    /// <summary>
    /// Resource labels that are assigned to ModeName whenever the matching mode flag turns on.
    /// </summary>
    public static readonly string CountdownMode = Resource.CountdownMode;
    public static readonly string CycleMode = Resource.CycleMode;

    private readonly IPluginAccessor _pluginAccessor;

    private readonly ISettings _settings;

    // Used to prevent updating properties while saving
    private bool _saving = false;

    public CountdownCycleSetupViewModel(IPluginAccessor pluginAccessor, ISettings settings)
    {
        _settings = settings ?? throw new ArgumentNullException(nameof(settings));
        _pluginAccessor = pluginAccessor ?? throw new ArgumentNullException(nameof(pluginAccessor));

        // This stored record is the baseline: it supplies CountdownDisplay and the fallback
        // countdown time when the text does not parse.
        CountdownCycleDataSettings = settings.CountdownCycleData;
        InitializeProperties(CountdownCycleDataSettings);

        // Pushed data refreshes the fields only; CountdownCycleDataSettings keeps the earlier
        // record.
        WeakReferenceMessenger.Default.RegisterSafe<NotificationMessage<CountdownCycleData>>(this, HandleCountdownCycleData);
        _settings.CountdownCycleDataChanged += OnSettingsChanged;
    }

    [ObservableProperty]
    private bool _canSelectCountdown;

    [ObservableProperty]
    private bool _countdownChecked;

    public CountdownCycleData CountdownCycleDataSettings { get; private set; }

    [ObservableProperty]
    private string _countdownTime;

    [ObservableProperty]
    private bool _cycleChecked;

    [ObservableProperty]
    private bool _fixedStyleChecked;

    [ObservableProperty]
    private bool _floatStyleChecked;

    /// <summary>
    /// Plain property without change notification, set from the size flags.
    /// </summary>
    public ButtonSize FloatingButtonSize { get; set; }

    [ObservableProperty]
    private bool _largeSizeChecked;

    [ObservableProperty]
    private bool _leftPositionChecked;

    [ObservableProperty]
    private bool _mediumSizeChecked;

    [ObservableProperty]
    private string _modeName;

    [ObservableProperty]
    private bool _rightPositionChecked;

    [ObservableProperty]
    private bool _smallSizeChecked;

    /// <summary>
    /// Builds a record from the current fields without saving it or checking the 60 limit; text
    /// such as "abc" or "70000" fails ushort parsing and falls back to the stored time.
    /// </summary>
    public CountdownCycleData GetCurrentSettings()
    {
        if (!ushort.TryParse(CountdownTime, out ushort countdownTime))
        {
            countdownTime = CountdownCycleDataSettings.CountdownTime;
        }

        return new CountdownCycleData(CountdownChecked, CountdownCycleDataSettings.CountdownDisplay,
          FixedStyleChecked, FloatingButtonSize, RightPositionChecked, countdownTime);
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        _settings.CountdownCycleDataChanged -= OnSettingsChanged;
    }

    [RelayCommand]
    private Task CancelChanges()
    {
        // Edits are discarded by reloading the fields from the saved settings.
        CountdownCycleDataSettings = _settings.CountdownCycleData;
        InitializeProperties(CountdownCycleDataSettings);
        return Message.TryHide();
    }

    /// <summary>
    /// Enables the save command. Every pair must differ, and in countdown mode the time must parse
    /// as a ushort of at most 60. For example, "45" passes, while "61" and "" fail.
    /// </summary>
    private bool CanSaveCountdownSettings()
    {
        // Both are not allowed to be the same way
        if ((CountdownChecked == CycleChecked) || (FixedStyleChecked == FloatStyleChecked) || LeftPositionChecked == RightPositionChecked)
        {
            return false;
        }

        if (CycleChecked)
        {
            // Cycle time is a static value and doesn't need checked
            return true;
        }
        else
        {
            return ushort.TryParse(CountdownTime, out ushort countdownTime) && countdownTime <= 60;
        }
    }

    [RelayCommand]
    private async Task Close()
    {
        await CancelChanges();
        await Message.TryHide();
    }

    private void HandleCountdownCycleData(object recipient, NotificationMessage<CountdownCycleData> message)
    {
        // The record is not stored, so later fallbacks still use the earlier
        // CountdownCycleDataSettings.
        InitializeProperties(message.Content);
    }

    private void InitializeProperties(CountdownCycleData settings)
    {
        CountdownChecked = settings.InCountdownMode;
        CycleChecked = !settings.InCountdownMode;
        FixedStyleChecked = settings.IsFixedStyle;
        FloatStyleChecked = !settings.IsFixedStyle;
        LeftPositionChecked = !settings.InRightPosition;
        RightPositionChecked = settings.InRightPosition;
        FloatingButtonSize = settings.FloatingSize;
        // Only the matching flag is set true; the other two size flags keep whatever value they
        // had.
        switch (FloatingButtonSize)
        {
            case ButtonSize.Small:
                SmallSizeChecked = true;
                break;

            case ButtonSize.Medium:
                MediumSizeChecked = true;
                break;

            case ButtonSize.Large:
                LargeSizeChecked = true;
                break;
        }
        // Invariant culture, so the text round-trips through the ushort.TryParse calls.
        CountdownTime = settings.CountdownTime.ToString(System.Globalization.CultureInfo.InvariantCulture);
        // Countdown is allowed when no plot collector is active, or when the active one supports
        // it.
        CanSelectCountdown = _pluginAccessor.Plugins.PlotCollectors.ActivePlotCollectorInterface is null || _pluginAccessor.Plugins.PlotCollectors.ActivePlotCollectorInterface.SupportsCountdown;

        if (!CanSelectCountdown)
        {
            if (CountdownChecked)
            {
                // Clearing the flag turns CycleChecked on through its hook. Saving then stores
                // cycle mode straight away and bypasses the CanExecute check.
                CountdownChecked = false;
                SaveCountdownSettings();
            }
        }
    }

    private void OnSettingsChanged(object? sender, EventArgs e)
    {
        if (!_saving)
        {
            CountdownCycleDataSettings = _settings.CountdownCycleData;
            InitializeProperties(CountdownCycleDataSettings);
        }
    }

    [RelayCommand(CanExecute = nameof(CanSaveCountdownSettings))]
    private void SaveCountdownSettings()
    {
        _saving = true;

        if (!ushort.TryParse(CountdownTime, out ushort countdownTime))
        {
            countdownTime = CountdownCycleDataSettings.CountdownTime;
        }

        CountdownCycleDataSettings = new CountdownCycleData(CountdownChecked, CountdownCycleDataSettings.CountdownDisplay,
          FixedStyleChecked, FloatingButtonSize, RightPositionChecked, countdownTime);

        _settings.SaveCountdownCycleData(CountdownCycleDataSettings);
        // Raised by hand because the property's private setter sends no notification.
        OnPropertyChanged(nameof(CountdownCycleDataSettings));

        _saving = false;

        // The hide is not awaited; SafeFireAndForget keeps the failure of the task from going
        // unobserved.
        Message.TryHide().SafeFireAndForget();
    }

    /// <summary>
    /// Generated setters only call the hooks when the value changes, so each pair settles after one
    /// round. For example, CountdownChecked true sets CycleChecked false, whose hook sets
    /// CountdownChecked true again, which is unchanged and stops.
    /// </summary>
    partial void OnCountdownCheckedChanged(bool value)
    {
        if (value)
        {
            ModeName = CountdownMode;
        }
        CycleChecked = !value;
    }

    partial void OnCycleCheckedChanged(bool value)
    {
        if (value)
        {
            ModeName = CycleMode;
        }
        CountdownChecked = !value;
    }

    partial void OnFixedStyleCheckedChanged(bool value)
    {
        FloatStyleChecked = !value;
    }

    partial void OnFloatStyleCheckedChanged(bool value)
    {
        FixedStyleChecked = !value;
    }

    /// <summary>
    /// Only turning a size on changes FloatingButtonSize; clearing a size flag leaves it as it was.
    /// </summary>
    partial void OnLargeSizeCheckedChanged(bool value)
    {
        if (value)
        {
            FloatingButtonSize = ButtonSize.Large;
        }
    }

    partial void OnLeftPositionCheckedChanged(bool value)
    {
        RightPositionChecked = !value;
    }

    partial void OnMediumSizeCheckedChanged(bool value)
    {
        if (value)
        {
            FloatingButtonSize = ButtonSize.Medium;
        }
    }

    partial void OnRightPositionCheckedChanged(bool value)
    {
        LeftPositionChecked = !value;
    }

    partial void OnSmallSizeCheckedChanged(bool value)
    {
        if (value)
        {
            FloatingButtonSize = ButtonSize.Small;
        }
    }
}
