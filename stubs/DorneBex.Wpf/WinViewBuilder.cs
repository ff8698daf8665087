// Stands in for DorneBex.Wpf.WinViewBuilder of the maker's WPF library: binds a view model to a view built in code and disposes it when the view unloads.
using System;
using System.Windows;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;

namespace DorneBex.Wpf
{
    public sealed class WinViewBuilder
    {
        public WinViewBuilder(IViewFactory viewFactory, IViewModelLocator viewModelLocator)
        {
            ViewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
            ViewModelLocator = viewModelLocator ?? throw new ArgumentNullException(nameof(viewModelLocator));
        }

        public IViewFactory ViewFactory { get; }

        public IViewModelLocator ViewModelLocator { get; }

        /// <summary>Binds <paramref name="viewModel"/> to <paramref name="view"/>; the view model is disposed once the view is unloaded.</summary>
        public void InitializeViewWithLifecycle(FrameworkElement view, IViewModel viewModel)
        {
            if (view == null) throw new ArgumentNullException(nameof(view));
            if (view is IView boundView) boundView.BindViewModel(viewModel);
            else view.DataContext = viewModel;

            void WhenUnloaded(object sender, RoutedEventArgs e)
            {
                view.Unloaded -= WhenUnloaded;
                viewModel?.Dispose();
            }

            view.Unloaded += WhenUnloaded;
        }
    }
}
