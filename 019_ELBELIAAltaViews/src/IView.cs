using System.Windows;
using System.Windows.Input;

namespace ELBELIA.Alta.Views
{
    /// <summary>
    /// The WPF surface of a view that screen logic may touch. Any FrameworkElement satisfies it;
    /// ViewWrapper adapts one that does not declare it.
    /// </summary>
    public interface IView
    {
        object DataContext { get; set; }
        event DependencyPropertyChangedEventHandler DataContextChanged;
        object Tag { get; set; }
        double ActualWidth { get; }
        double ActualHeight { get; }
        double MinWidth { get; set; }
        double MaxWidth { get; set; }
        double MinHeight { get; set; }
        double MaxHeight { get; set; }
        bool IsFocused { get; }
        bool IsVisible { get; }
        Visibility Visibility { get; set; }
        HorizontalAlignment HorizontalAlignment { get; set; }
        VerticalAlignment VerticalAlignment { get; set; }
        Thickness Margin { get; set; }
        event MouseButtonEventHandler MouseDown;
        event MouseButtonEventHandler MouseUp;
        event DependencyPropertyChangedEventHandler IsVisibleChanged;
    }
}
