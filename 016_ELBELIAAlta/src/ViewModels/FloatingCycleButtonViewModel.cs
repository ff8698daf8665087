using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using ELBELIA.Alta.Messaging;
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.Notification;
using DorneBex.Mvvm.ViewModel;
using Microsoft.Extensions.Logging;

namespace ELBELIA.Alta.ViewModels;

/// <summary>
/// The floating window's cycle button: the harvest's one cycle button state machine, sized by the
/// countdown cycle settings; Enter pressed in the window is broadcast like the main window's.
/// </summary>
[Injectable(InjectAs.Transient)]
public partial class FloatingCycleButtonViewModel : ViewModelBase
{
    private readonly ISettings _settings;

    [ObservableProperty]
    private int _fontSize;

    [ObservableProperty]
    private int _height;

    [ObservableProperty]
    private int _width;

    public FloatingCycleButtonViewModel(IViewModelLocator locator, ISettings settings, ILogger<FloatingCycleButtonViewModel> logger)
        : base(logger)
    {
        ArgumentNullException.ThrowIfNull(locator);
        _settings = settings ?? throw new ArgumentNullException(nameof(settings));

        // The state machine is the Harvest context's shared one, whatever context this view
        // model lives in.
        CycleMachine = locator.GetViewModel<CycleButtonStateMachine>(MelbevoViewContext.Harvest);
        _settings.CountdownCycleDataChanged += WhenSettingsChange;

        Update();
    }

    public CycleButtonStateMachine CycleMachine { get; }

    [RelayCommand]
    private void PreviewKeyUp(KeyEventArgs args)
    {
        if (args.Key == Key.Return)
        {
            WeakReferenceMessenger.Default.Send(new NotificationMessage<string>(string.Empty, "EnterPressed"));
        }
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        _settings.CountdownCycleDataChanged -= WhenSettingsChange;
    }

    private void Update()
    {
        var countdownCycleData = _settings.CountdownCycleData;
        // The fixed-style font size stays only for a size other than Small, Medium or Large.
        if (countdownCycleData.IsFixedStyle)
        {
            FontSize = 40;
        }

        switch (countdownCycleData.FloatingSize)
        {
            case ButtonSize.Small:
                Height = Width = 120;
                FontSize = 34;
                break;
            case ButtonSize.Medium:
                Height = Width = 200;
                FontSize = 52;
                break;
            case ButtonSize.Large:
                Height = Width = 250;
                FontSize = 90;
                break;
            default:
                Height = Width = 150;
                break;
        }
    }

    private void WhenSettingsChange(object? sender, EventArgs e)
        => Update();
}
