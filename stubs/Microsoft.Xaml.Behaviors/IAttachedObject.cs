// Stands in for Microsoft.Xaml.Behaviors.IAttachedObject (Microsoft.Xaml.Behaviors.Wpf): an object that attaches to one element.
using System.Windows;

namespace Microsoft.Xaml.Behaviors;

public interface IAttachedObject
{
    DependencyObject? AssociatedObject { get; }

    void Attach(DependencyObject dependencyObject);

    void Detach();
}
