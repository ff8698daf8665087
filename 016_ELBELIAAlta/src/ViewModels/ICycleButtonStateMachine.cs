using System.ComponentModel;
using System.Windows.Input;

namespace ELBELIA.Alta.ViewModels;

/// <summary>
/// The harvest screen's cycle button as the harvest buttons see it.
/// </summary>
public interface ICycleButtonStateMachine : INotifyPropertyChanged, GalaSoft.MvvmLight.ICleanup, IDisposable
{
    // The old view models fetch it through 019's locator, which hands out ICleanup; disposal ends it.
    void GalaSoft.MvvmLight.ICleanup.Cleanup() { }

    event EventHandler<AsyncEventArgs>? StartButtonClicked;

    event EventHandler<AsyncEventArgs>? OnCycleButtonClicked;

    CycleButtonState ButtonState { get; }

    bool IsVisible { get; }

    bool IsCycling { get; }

    bool IsCountingDown { get; }

    bool IsPlotStarted { get; }

    bool IsStartVisible { get; set; }

    ICommand ShowCountdownCycleSetupCommand { get; }

    ICommand ClickButtonCommand { get; }

    void PlaceCycleLock(object locker);

    void ReleaseCycleLock(object locker);
}
