using System.ComponentModel;
using System.Windows.Input;

namespace ELBELIA.Alta.ViewModels;

/// <summary>
/// The harvest screen's cycle button as the harvest buttons see it.
/// </summary>
public interface ICycleButtonStateMachine : INotifyPropertyChanged
{
    event EventHandler<AsyncEventArgs>? StartButtonClicked;

    event EventHandler<AsyncEventArgs>? OnCycleButtonClicked;

    CycleButtonState ButtonState { get; }

    bool IsVisible { get; }

    bool IsCycling { get; }

    bool IsCountingDown { get; }

    bool IsPlotStarted { get; }

    bool IsStartVisible { get; }

    ICommand ShowCountdownCycleSetupCommand { get; }

    ICommand ClickButtonCommand { get; }

    void PlaceCycleLock(object locker);

    void ReleaseCycleLock(object locker);
}
