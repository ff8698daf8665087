// Stands in for the progress overlay view of the maker's WPF library: a caption, a status line and a progress bar bound to a ProgressViewModel.
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;

namespace DorneBex.Wpf.Views
{
    public class ProgressView : UserControl, IView<ProgressViewModel>
    {
        private readonly TextBlock _caption = new() { FontWeight = FontWeights.Bold };
        private readonly TextBlock _status = new();
        private readonly ProgressBar _bar = new() { Height = 8, Minimum = 0, Maximum = 1 };

        public ProgressView()
        {
            var panel = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, MinWidth = 300 };
            panel.Children.Add(_caption);
            panel.Children.Add(_status);
            panel.Children.Add(_bar);
            Content = panel;
        }

        public ProgressViewModel ViewModel { get; private set; } = null!;

        IViewModel? IView.ViewModel => ViewModel;

        public void BindViewModel(ProgressViewModel viewModel)
        {
            if (ViewModel != null) ViewModel.PropertyChanged -= WhenViewModelChanged;
            ViewModel = viewModel;
            DataContext = viewModel;
            if (viewModel != null) viewModel.PropertyChanged += WhenViewModelChanged;
            Refresh();
        }

        void IView.BindViewModel(IViewModel viewModel) => BindViewModel((ProgressViewModel)viewModel);

        private void WhenViewModelChanged(object? sender, PropertyChangedEventArgs e) => Dispatcher.BeginInvoke(Refresh);

        private void Refresh()
        {
            if (ViewModel == null) return;
            _caption.Text = ViewModel.Caption;
            _status.Text = ViewModel.Status;
            _bar.IsIndeterminate = ViewModel.Progress.IsIndeterminate;
            _bar.Value = ViewModel.Progress.Ratio ?? 0;
        }
    }
}
