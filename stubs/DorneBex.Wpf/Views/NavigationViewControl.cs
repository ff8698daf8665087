// Stands in for DorneBex.Wpf.Views.NavigationViewControl of the maker's WPF library: shows a view host's screens and attaches its presenter to a view model that drives one.
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using DorneBex.Mvvm;

namespace DorneBex.Wpf.Views
{
    public class NavigationViewControl : ContentControl
    {
        private static readonly ConditionalWeakTable<IViewPresenterAttachable, IViewPresenter> Attached = new();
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

        /// <summary>
        /// The view model in the DataContext drives this control's presenter, unless it already drives another control's
        /// (a DataContext inherited from an outer view); the one it replaces lets go of this presenter.
        /// </summary>
        private void WhenDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (ReferenceEquals(e.OldValue, e.NewValue)) return;
            if (e.OldValue is IViewPresenterAttachable previous && Attached.TryGetValue(previous, out var held) && ReferenceEquals(held, Presenter))
            {
                Attached.Remove(previous);
                previous.AttachViewPresenter(null!);
            }
            if (e.NewValue is IViewPresenterAttachable attachable && !Attached.TryGetValue(attachable, out _))
            {
                Attached.Add(attachable, Presenter);
                attachable.AttachViewPresenter(Presenter);
            }
        }
    }
}
