using System.Reactive.Subjects;

namespace ELBELIA.Alta.ViewModels;

/// <summary>
/// What the maker's generator writes for the [ReactiveProperty] fields: each one's values as an observable.
/// </summary>
public partial class ManagePluginsViewModel
{
    private readonly BehaviorSubject<bool> _busySubject = new(false);

    /// <summary>
    /// Busy, now and as it changes.
    /// </summary>
    public IObservable<bool> BusyObservable => _busySubject;

    partial void OnBusyChanged(bool value) => _busySubject.OnNext(value);
}
