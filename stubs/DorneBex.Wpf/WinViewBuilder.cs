// Stands in for DorneBex.Wpf.WinViewBuilder of the maker's WPF library: binds a view model to a view built in code and disposes it when the view unloads.
using System;
using System.Threading.Tasks;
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

        /// <summary>
        /// Binds <paramref name="viewModel"/> to <paramref name="view"/>; the view model is disposed once the view is unloaded.
        /// Returns the bound view and the view's lifecycle: a task that completes when the view has unloaded and its view model is disposed.
        /// </summary>
        public Task<(IView view, Task task)> InitializeViewWithLifecycle(FrameworkElement view, IViewModel viewModel)
        {
            if (view == null) throw new ArgumentNullException(nameof(view));
            if (view is IView boundView) boundView.BindViewModel(viewModel);
            else view.DataContext = viewModel;

            var lifecycle = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);

            void WhenUnloaded(object sender, RoutedEventArgs e)
            {
                view.Unloaded -= WhenUnloaded;
                viewModel?.Dispose();
                lifecycle.TrySetResult();
            }

            view.Unloaded += WhenUnloaded;
            return Task.FromResult<(IView, Task)>((view as IView, lifecycle.Task));
        }
    }
}
