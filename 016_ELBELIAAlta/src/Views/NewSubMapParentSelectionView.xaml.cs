/*
 * Code-behind for a WPF user control that displays a NewSubMapParentSelectionViewModel and serves
 * it through the IView and IWinView interfaces. Binding goes through BindViewModel, which first
 * unhooks the Disposed and PropertyChanged handlers from whatever ViewModel currently returns,
 * then sets _boundViewModel and DataContext and hooks the new instance, all on the dispatcher
 * thread. Reads of ViewModel return the stored field, or else DataContext cast to the expected
 * type. The IWinView region passes each layout property and event through to the control itself.
 */
using System.Windows.Controls;
using DorneBex.Core;

namespace ELBELIA.Alta.Views;

using DorneBex.Mvvm;
using ViewModels.Maps;
using DorneBex.Wpf;


/// <summary>
/// Interaction logic for NewSubMapParentSelectionView.xaml
/// </summary>
[AutoView(typeof(NewSubMapParentSelectionViewModel))]
public partial class NewSubMapParentSelectionView : UserControl, IView<NewSubMapParentSelectionViewModel>, IWinView<NewSubMapParentSelectionViewModel>
{
    /// <summary>
    /// Holds the last instance passed to BindViewModel; null means ViewModel is answered from
    /// DataContext instead.
    /// </summary>
    private NewSubMapParentSelectionViewModel? _boundViewModel;

    public NewSubMapParentSelectionView()
    {
        InitializeComponent();
    }

    #region IView<NewSubMapParentSelectionViewModel>

    /// <summary>
    /// A view model assigned through DataContext without BindViewModel is still returned here, via
    /// SafeCastDataContext.
    /// </summary>
    public NewSubMapParentSelectionViewModel? ViewModel =>
        _boundViewModel ?? SafeCastDataContext();

    DorneBex.Mvvm.ViewModel.IViewModel? DorneBex.Mvvm.IView.ViewModel => ViewModel;

    public void BindViewModel(NewSubMapParentSelectionViewModel? viewModel)
    {
        // Remove handlers for old binding.
        if (ViewModel is not null)
        {
            // The unhooking runs on the calling thread before any marshaling, and each read of
            // ViewModel here may itself dispatch to the UI thread when the field is null.
            ViewModel.Disposed -= WhenViewModelDisposed;
            ViewModel.PropertyChanged -= WhenViewModelPropertyChanged;
        }

        // Setting DataContext from a thread other than the control's would throw, so the same
        // three steps are repeated inside Dispatcher.Invoke for that case.
        if (Dispatcher.CheckAccess())
        {
            _boundViewModel = viewModel;
            DataContext = viewModel;
            if (viewModel is not null)
            {
                // Add handlers for new binding.
                viewModel.Disposed += WhenViewModelDisposed;
                viewModel.PropertyChanged += WhenViewModelPropertyChanged;

            }
        }
        else
        {
            // Invoke is synchronous: the new instance is bound and its handlers attached before
            // BindViewModel returns to a background caller.
            Dispatcher.Invoke(() =>
            {
                _boundViewModel = viewModel;

                DataContext = viewModel;

                if (viewModel is not null)
                {
                    // Add handlers for new binding.
                    viewModel.Disposed += WhenViewModelDisposed;
                    viewModel.PropertyChanged += WhenViewModelPropertyChanged;

                }
            });
        }
    }

    /// <summary>
    /// Safely gets the DataContext as <see cref="NewSubMapParentSelectionViewModel"/>.
    /// View ViewModel properties for actual type when safe.
    /// </summary>
    private NewSubMapParentSelectionViewModel? SafeCastDataContext()
    {
        // CheckAccess avoids a needless dispatch when already on the UI thread; the `as` cast
        // returns null rather than throwing when DataContext holds a different type.
        if (Dispatcher.CheckAccess())
        {
            return DataContext as NewSubMapParentSelectionViewModel;
        }

        return Dispatcher.Invoke(() => DataContext as NewSubMapParentSelectionViewModel);
    }

    /// <summary>
    /// Casting an IViewModel of any other type throws InvalidCastException; a null argument unbinds
    /// the view.
    /// </summary>
    void DorneBex.Mvvm.IView.BindViewModel(DorneBex.Mvvm.ViewModel.IViewModel? viewModel)
    {
        BindViewModel((NewSubMapParentSelectionViewModel?)viewModel);
    }

    /// <summary>
    /// Removes just this Disposed handler; the PropertyChanged subscription and the stored
    /// references are left as they are.
    /// </summary>
    private void WhenViewModelDisposed(object? sender, EventArgs e)
    {
        if (sender is not NewSubMapParentSelectionViewModel vm) return;
        vm.Disposed -= WhenViewModelDisposed;
    }


    private void WhenViewModelPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (sender is not NewSubMapParentSelectionViewModel vm) return;
    }

    #endregion

    #region IWinView

    /// <summary>
    /// These explicit implementations forward to the UserControl's inherited members of the same
    /// name, so reads and writes through IWinView act on the live control.
    /// </summary>
    double IWinView.ActualHeight => ActualHeight;

    double IWinView.ActualWidth => ActualWidth;

    double IWinView.Height
    {
        get => Height;
        set => Height = value;
    }

    System.Windows.HorizontalAlignment IWinView.HorizontalAlignment
    {
        get => HorizontalAlignment;
        set => HorizontalAlignment = value;
    }

    bool IWinView.IsFocused => IsFocused;

    bool IWinView.IsVisible => IsVisible;

    System.Windows.Thickness IWinView.Margin
    {
        get => Margin;
        set => Margin = value;
    }

    double IWinView.MaxHeight
    {
        get => MaxHeight;
        set => MaxHeight = value;
    }

    double IWinView.MaxWidth
    {
        get => MaxWidth;
        set => MaxWidth = value;
    }

    double IWinView.MinHeight
    {
        get => MinHeight;
        set => MinHeight = value;
    }

    double IWinView.MinWidth
    {
        get => MinWidth;
        set => MinWidth = value;
    }

    object? IWinView.Tag
    {
        get => Tag;
        set => Tag = value;
    }

    System.Windows.VerticalAlignment IWinView.VerticalAlignment
    {
        get => VerticalAlignment;
        set => VerticalAlignment = value;
    }

    System.Windows.Visibility IWinView.Visibility
    {
        get => Visibility;
        set => Visibility = value;
    }

    double IWinView.Width
    {
        get => Width;
        set => Width = value;
    }

    bool IWinView.IsLoaded => IsLoaded;

    /// <summary>
    /// Handlers added here are subscribed to the control's own event, so they fire as for any
    /// direct subscriber.
    /// </summary>
    event System.Windows.DependencyPropertyChangedEventHandler IWinView.DataContextChanged
    {
        add => DataContextChanged += value;
        remove => DataContextChanged -= value;
    }

    event System.Windows.DependencyPropertyChangedEventHandler IWinView.IsVisibleChanged
    {
        add => IsVisibleChanged += value;
        remove => IsVisibleChanged -= value;
    }

    event System.Windows.Input.MouseButtonEventHandler IWinView.MouseDown
    {
        add => MouseDown += value;
        remove => MouseDown -= value;
    }

    event System.Windows.Input.MouseButtonEventHandler IWinView.MouseUp
    {
        add => MouseUp += value;
        remove => MouseUp -= value;
    }

    event System.Windows.RoutedEventHandler IWinView.Loaded
    {
        add => Loaded += value;
        remove => Loaded -= value;
    }
    #endregion
}
