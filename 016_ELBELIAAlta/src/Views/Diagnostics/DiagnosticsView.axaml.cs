/*
 * Code-behind for a WPF user control whose ViewModel is set only through BindViewModel. There are
 * no event subscriptions and no fallback to DataContext.
 */
using System.Windows.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using ELBELIA.Alta.ViewModels.Diagnostics;
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;

namespace ELBELIA.Alta.Views.Diagnostics;

/// <summary>
/// Interaction logic for DiagnosticsView.xaml
/// </summary>
public partial class DiagnosticsView : UserControl, IView<DiagnosticsViewModel>, IView
{
    IViewModel? DorneBex.Mvvm.IView.ViewModel => ViewModel;

    public DiagnosticsView()
    {
        InitializeComponent();
    }

    public void BindViewModel(DiagnosticsViewModel viewModel)
    {
        // Invoke runs inline on the UI thread and marshals from other threads, waiting until both
        // assignments finish.
        Dispatcher.Invoke(() =>
        {
            ViewModel = viewModel;
            DataContext = viewModel;
        });
    }

    void DorneBex.Mvvm.IView.BindViewModel(IViewModel viewModel)
    {
        BindViewModel((DiagnosticsViewModel)viewModel);
    }

    public DiagnosticsViewModel? ViewModel { get; private set; }
}
