// Stands in for DorneBex.Wpf.IWinView of the maker's WPF library: the WPF surface of a view.
using System.Windows;
using System.Windows.Input;

namespace DorneBex.Wpf
{
    public interface IWinView
    {
        double ActualHeight { get; }
        double ActualWidth { get; }
        double Height { get; set; }
        double Width { get; set; }
        double MinHeight { get; set; }
        double MinWidth { get; set; }
        double MaxHeight { get; set; }
        double MaxWidth { get; set; }
        HorizontalAlignment HorizontalAlignment { get; set; }
        VerticalAlignment VerticalAlignment { get; set; }
        Thickness Margin { get; set; }
        Visibility Visibility { get; set; }
        object Tag { get; set; }
        bool IsFocused { get; }
        bool IsVisible { get; }
        bool IsLoaded { get; }
        event DependencyPropertyChangedEventHandler DataContextChanged;
        event DependencyPropertyChangedEventHandler IsVisibleChanged;
        event MouseButtonEventHandler MouseDown;
        event MouseButtonEventHandler MouseUp;
        event RoutedEventHandler Loaded;
    }

    public interface IWinView<T> : IWinView, DorneBex.Mvvm.IView<T>
    {
    }
}
