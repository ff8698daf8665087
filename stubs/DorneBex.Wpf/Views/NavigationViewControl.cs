// Stands in for DorneBex.Wpf.Views.NavigationViewControl of the maker's WPF library: shows a view host's screens and attaches its presenter to a view model that drives one.
using System.Windows;
using System.Windows.Controls;
using DorneBex.Mvvm;

namespace DorneBex.Wpf.Views
{
    public class NavigationViewControl : ContentControl
    {
        private readonly ContentControl _content = new();
        private readonly ContentControl _dialog = new();
        private readonly ContentControl _notification = new();

        public NavigationViewControl()
        {
            var layers = new Grid();
            layers.Children.Add(_content);
            layers.Children.Add(_dialog);
            layers.Children.Add(_notification);
            Content = layers;
            Presenter = new ViewPresenter(_content, _dialog, _notification);
            DataContextChanged += WhenDataContextChanged;
        }

        public IViewPresenter Presenter { get; }

        private void WhenDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is IViewPresenterAttachable attachable) attachable.AttachViewPresenter(Presenter);
        }
    }
}
