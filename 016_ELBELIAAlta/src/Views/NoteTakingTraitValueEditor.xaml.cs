/*
 * Code-behind for the editor of a single trait value, bound to a NoteTakingTraitValueViewModel and
 * usable as an INoteTakingEditor. Focus requests from SetFocus or a mouse-up go to the view
 * model's SetFocus, and the view model's GotFocus event is passed on as EditorGotFocus with this
 * control as sender. BindViewModel keeps the subscriptions in step: OnViewModelUnbound runs for
 * the outgoing view model before the field changes, OnViewModelBound for the incoming one after.
 * Disposal of a view model also unhooks GotFocus.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ELBELIA.Alta.NoteTaking;
using ELBELIA.Alta.ViewModels.NoteTaking;
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using DorneBex.Wpf;

namespace ELBELIA.Alta.Views;

[AutoView(typeof(NoteTakingTraitValueViewModel))]
public partial class NoteTakingTraitValueEditor : UserControl, INoteTakingEditor, IView<NoteTakingTraitValueViewModel>, IWinView<NoteTakingTraitValueViewModel>
{
    private NoteTakingTraitValueViewModel? _boundViewModel;

    public NoteTakingTraitValueEditor()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Raised with this editor as sender, so a listener can tell which editor in a group took
    /// focus.
    /// </summary>
    public event EventHandler? EditorGotFocus;

    /// <summary>
    /// Nothing happens when no view model is bound, because of the null-conditional call.
    /// </summary>
    public void SetFocus()
    {
        ViewModel?.SetFocus();
    }

    /// <summary>
    /// Routes a click to the view model's focus logic, the same path as SetFocus.
    /// </summary>
    private void OnMouseUp(object sender, MouseButtonEventArgs e)
    {
        ViewModel?.SetFocus();
    }

    /// <summary>
    /// Passes the original event arguments through unchanged.
    /// </summary>
    private void OnViewModelGotFocus(object? sender, EventArgs e)
    {
        EditorGotFocus?.Invoke(this, e);
    }

    /// <summary>
    /// Returns the bound instance first, otherwise DataContext cast to the view-model type, or null
    /// when it is something else.
    /// </summary>
    public NoteTakingTraitValueViewModel ViewModel =>
        _boundViewModel ?? SafeCastDataContext();

    IViewModel DorneBex.Mvvm.IView.ViewModel => ViewModel;

    public void BindViewModel(NoteTakingTraitValueViewModel? viewModel)
    {
        // Runs before _boundViewModel is replaced, so ViewModel still refers to the outgoing
        // instance and its GotFocus handler is removed as well.
        if (ViewModel is not null)
        {
            ViewModel.Disposed -= WhenViewModelDisposed;
            ViewModel.PropertyChanged -= WhenViewModelPropertyChanged;
            OnViewModelUnbound(ViewModel);
        }

        // DataContext may only be set on the dispatcher thread; other callers wait on the
        // synchronous Invoke below.
        if (Dispatcher.CheckAccess())
        {
            _boundViewModel = viewModel;
            DataContext = viewModel;
            if (viewModel is not null)
            {
                viewModel.Disposed += WhenViewModelDisposed;
                viewModel.PropertyChanged += WhenViewModelPropertyChanged;
                // At this point _boundViewModel already holds viewModel, so the ViewModel read
                // inside OnViewModelBound reaches this same instance.
                OnViewModelBound(viewModel);
            }
        }
        else
        {
            Dispatcher.Invoke(() =>
            {
                _boundViewModel = viewModel;
                DataContext = viewModel;
                if (viewModel is not null)
                {
                    viewModel.Disposed += WhenViewModelDisposed;
                    viewModel.PropertyChanged += WhenViewModelPropertyChanged;
                    OnViewModelBound(viewModel);
                }
            });
        }
    }

    /// <summary>
    /// Same thread rule as setting DataContext; Invoke returns the cast result to the calling
    /// thread.
    /// </summary>
    private NoteTakingTraitValueViewModel? SafeCastDataContext()
    {
        if (Dispatcher.CheckAccess())
            return DataContext as NoteTakingTraitValueViewModel;

        return Dispatcher.Invoke(() => DataContext as NoteTakingTraitValueViewModel);
    }

    /// <summary>
    /// Null passes through the cast and unbinds; a view model of another type throws
    /// InvalidCastException.
    /// </summary>
    void DorneBex.Mvvm.IView.BindViewModel(IViewModel viewModel) =>
        BindViewModel((NoteTakingTraitValueViewModel)viewModel);

    private void WhenViewModelDisposed(object? sender, EventArgs e)
    {
        if (sender is not NoteTakingTraitValueViewModel viewModel)
            return;

        viewModel.Disposed -= WhenViewModelDisposed;
        // Without this, a disposed view model would still reach EditorGotFocus through this
        // control's GotFocus handler.
        OnViewModelUnbound(viewModel);
    }

    private void WhenViewModelPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (sender is not NoteTakingTraitValueViewModel viewModel)
            return;
    }

    /// <summary>
    /// Called only after _boundViewModel is set, which is why subscribing through ViewModel reaches
    /// the argument.
    /// </summary>
    private void OnViewModelBound(NoteTakingTraitValueViewModel? viewModel)
    {
        if (viewModel is null)
            return;

        ViewModel.GotFocus += OnViewModelGotFocus;
    }

    /// <summary>
    /// Pairs with OnViewModelBound; removing a handler that was never added has no effect on a C#
    /// event.
    /// </summary>
    private void OnViewModelUnbound(NoteTakingTraitValueViewModel? viewModel)
    {
        if (viewModel is null)
            return;

        viewModel.GotFocus -= OnViewModelGotFocus;
    }

    #region IWinView Explicit Implementations

    /// <summary>
    /// Each explicit member forwards to the inherited WPF member, so callers holding IWinView size
    /// and show the control itself.
    /// </summary>
    double IWinView.ActualHeight => base.ActualHeight;
    double IWinView.ActualWidth => base.ActualWidth;
    double IWinView.Height { get => base.Height; set => base.Height = value; }
    HorizontalAlignment IWinView.HorizontalAlignment { get => base.HorizontalAlignment; set => base.HorizontalAlignment = value; }
    bool IWinView.IsFocused => base.IsFocused;
    bool IWinView.IsVisible => base.IsVisible;
    Thickness IWinView.Margin { get => base.Margin; set => base.Margin = value; }
    double IWinView.MaxHeight { get => base.MaxHeight; set => base.MaxHeight = value; }
    double IWinView.MaxWidth { get => base.MaxWidth; set => base.MaxWidth = value; }
    double IWinView.MinHeight { get => base.MinHeight; set => base.MinHeight = value; }
    double IWinView.MinWidth { get => base.MinWidth; set => base.MinWidth = value; }
    object IWinView.Tag { get => base.Tag; set => base.Tag = value; }
    VerticalAlignment IWinView.VerticalAlignment { get => base.VerticalAlignment; set => base.VerticalAlignment = value; }
    Visibility IWinView.Visibility { get => base.Visibility; set => base.Visibility = value; }
    double IWinView.Width { get => base.Width; set => base.Width = value; }
    bool IWinView.IsLoaded => base.IsLoaded;

    /// <summary>
    /// Handlers attached through IWinView land on the control's own events, including the MouseUp
    /// that OnMouseUp also handles.
    /// </summary>
    event DependencyPropertyChangedEventHandler IWinView.DataContextChanged { add => base.DataContextChanged += value; remove => base.DataContextChanged -= value; }
    event DependencyPropertyChangedEventHandler IWinView.IsVisibleChanged { add => base.IsVisibleChanged += value; remove => base.IsVisibleChanged -= value; }
    event MouseButtonEventHandler IWinView.MouseDown { add => base.MouseDown += value; remove => base.MouseDown -= value; }
    event MouseButtonEventHandler IWinView.MouseUp { add => base.MouseUp += value; remove => base.MouseUp -= value; }
    event RoutedEventHandler IWinView.Loaded { add => base.Loaded += value; remove => base.Loaded -= value; }

    #endregion IWinView Explicit Implementations
}
