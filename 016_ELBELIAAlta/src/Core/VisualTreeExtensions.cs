using System.Windows;
using System.Windows.Media;

namespace ELBELIA.Alta.Core;

/// <summary>
/// Walks the visual tree of WPF elements.
/// </summary>
public static class VisualTreeExtensions
{
    /// <summary>
    /// The nearest ancestor of the given type, or null when there is none.
    /// </summary>
    public static T? FindParent<T>(this DependencyObject child) where T : DependencyObject
    {
        DependencyObject? parent = VisualTreeHelper.GetParent(child);
        while (parent is not null and not T)
        {
            parent = VisualTreeHelper.GetParent(parent);
        }

        return parent as T;
    }
}
