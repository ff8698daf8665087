// Stands in for Microsoft.Xaml.Behaviors.BehaviorCollection (Microsoft.Xaml.Behaviors.Wpf): the behaviors of one element; each one added is attached to it, each one removed is detached.
using System.Collections.Specialized;
using System.Windows;

namespace Microsoft.Xaml.Behaviors;

public sealed class BehaviorCollection : FreezableCollection<Behavior>
{
    private readonly List<Behavior> _attached = [];

    internal BehaviorCollection()
    {
        ((INotifyCollectionChanged)this).CollectionChanged += OnCollectionChanged;
    }

    public DependencyObject? AssociatedObject { get; private set; }

    internal void Attach(DependencyObject dependencyObject)
    {
        if (ReferenceEquals(dependencyObject, AssociatedObject))
        {
            return;
        }

        if (AssociatedObject is not null)
        {
            throw new InvalidOperationException("A behavior collection can be attached to one element only.");
        }

        AssociatedObject = dependencyObject;
        Sync();
    }

    private void OnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e) => Sync();

    /// <summary>
    /// Detaches the behaviors no longer in the collection and attaches the new ones.
    /// </summary>
    private void Sync()
    {
        foreach (var removed in _attached.Where(b => !Contains(b)).ToList())
        {
            removed.Detach();
            _attached.Remove(removed);
        }

        if (AssociatedObject is null)
        {
            return;
        }

        foreach (var added in this.Where(b => !_attached.Contains(b)).ToList())
        {
            added.Attach(AssociatedObject);
            _attached.Add(added);
        }
    }

    protected override Freezable CreateInstanceCore() => new BehaviorCollection();
}
