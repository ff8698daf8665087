/*
 * Hosts the invite-users-to-project screen as a WPF user control and keeps one view model attached
 * to it, both in a field and as the DataContext. BindViewModel first detaches the view's handlers
 * from the current view model. It then stores the new view model and subscribes to its Disposed
 * and PropertyChanged events, doing the stores on the dispatcher thread. The ViewModel property
 * reads the stored field first and falls back to casting DataContext, so a view model assigned
 * from XAML or by a parent is still found. The explicit interface members route the framework's
 * view contract to these methods and to the control's own layout properties and events.
 */
using DorneBex.Core;

namespace ELBELIA.Alta.Views;

/// <summary>
/// The view to display InviteUsersToProject
/// </summary>
[AutoView( typeof( ViewModels.InviteUsersToProjectViewModel ) )]
public partial class InviteUsersToProjectView : System.Windows.Controls.UserControl, DorneBex.Mvvm.IView<ViewModels.InviteUsersToProjectViewModel>, DorneBex.Wpf.IWinView< ViewModels.InviteUsersToProjectViewModel >
{

    #region Fields
    /// <summary>
    /// Written only by BindViewModel; it stays null when DataContext is assigned some other way,
    /// which is when the getter falls back to the cast.
    /// </summary>
    private ViewModels.InviteUsersToProjectViewModel _boundViewModel;
    #endregion

    #region Constructors

    /// <summary>
    /// C'tor
    /// </summary>
    public InviteUsersToProjectView()
    {
        InitializeComponent();
    }
    #endregion

    #region Methods
    /// <summary>
    /// Gets the current data context
    /// </summary>
    public ViewModels.InviteUsersToProjectViewModel ViewModel
    {
        get
        {
            // The result is null when nothing was bound and DataContext is null or holds an object
            // of another type.
            return _boundViewModel ?? SafeCastDataContext();
        }
    }
    /// <summary>
    /// Callers using the non-generic IView contract get the same instance as the typed property.
    /// </summary>
    DorneBex.Mvvm.ViewModel.IViewModel? DorneBex.Mvvm.IView.ViewModel => ViewModel;
    /// <summary>
    /// Binds the BaseViewModel to this view. Force's the bindings to update if they
    /// have already been active.
    /// </summary>
    public void BindViewModel( ViewModels.InviteUsersToProjectViewModel? viewModel )
    {
        // unsubscribe from the current view model, if there is one.
        if ( ViewModel != null )
        {
            // The old view model may have come from DataContext rather than BindViewModel, and
            // removing a handler that was never added is a no-op.
            ViewModel.Disposed -= WhenViewModelDisposed;
            ViewModel.PropertyChanged -= WhenViewModelPropertyChanged;
        }

        // DataContext is a dependency property that may only be set on the thread owning the
        // control, so calls from other threads are marshalled; Invoke is synchronous, so the new
        // view model is in place when BindViewModel returns.
        if ( Dispatcher.CheckAccess() )
        {
            _boundViewModel = viewModel;
            // Passing null clears both the field and DataContext and subscribes to nothing;
            // rebinding the same instance leaves exactly one handler of each kind because the old
            // ones were removed above.
            DataContext = viewModel;

            // subscribe to the new view model
            if ( viewModel != null )
            {
                viewModel.Disposed += WhenViewModelDisposed;
                viewModel.PropertyChanged += WhenViewModelPropertyChanged;
            }
        }
        else
        {
            // The same three steps as the branch above, run on the control's dispatcher.
            Dispatcher.Invoke( () =>
            {
                _boundViewModel = viewModel;
                DataContext = viewModel;

                // subscribe to the new view model
                if ( viewModel != null )
                {
                    viewModel.Disposed += WhenViewModelDisposed;
                    viewModel.PropertyChanged += WhenViewModelPropertyChanged;
                }
            } );
        }
    }

    private ViewModels.InviteUsersToProjectViewModel? SafeCastDataContext()
    {
        // Reading DataContext also needs the owning thread, so a read from any other thread is
        // marshalled synchronously.
        return Dispatcher.CheckAccess()
            ? DataContext as ViewModels.InviteUsersToProjectViewModel
            : Dispatcher.Invoke( () => DataContext as ViewModels.InviteUsersToProjectViewModel );
    }
    void DorneBex.Mvvm.IView.BindViewModel( DorneBex.Mvvm.ViewModel.IViewModel? viewModel )
    {
        // The hard cast throws InvalidCastException for a view model of any other type; null
        // passes through and unbinds the view.
        BindViewModel( (ViewModels.InviteUsersToProjectViewModel?) viewModel );
    }

    private void WhenViewModelDisposed( object? sender, EventArgs? e )
    {
        if ( sender is not ViewModels.InviteUsersToProjectViewModel vm )
        {
            return;
        }

        // Only this handler is detached; the field, DataContext and the PropertyChanged
        // subscription keep the view model until BindViewModel runs again.
        vm.Disposed -= WhenViewModelDisposed;
    }

    private void WhenViewModelPropertyChanged( object? sender, System.ComponentModel.PropertyChangedEventArgs e )
    {
        // The pattern check filters out senders of another type; no property change is acted on
        // here.
        if ( sender is not ViewModels.InviteUsersToProjectViewModel vm )
        {
            return;
        }
    }
    #endregion

    #region Window Properties
    /// <summary>
    /// Each IWinView member in this region reads or writes the matching UserControl member through
    /// base, so code holding the interface changes this control's own layout and state.
    /// </summary>
    double DorneBex.Wpf.IWinView.ActualHeight => base.ActualHeight;

    double DorneBex.Wpf.IWinView.ActualWidth => base.ActualWidth;

    double DorneBex.Wpf.IWinView.Height
    {
        get => base.Height;
        set => base.Height = value;
    }

    System.Windows.HorizontalAlignment DorneBex.Wpf.IWinView.HorizontalAlignment
    {
        get => base.HorizontalAlignment;
        set => base.HorizontalAlignment = value;
    }

    bool DorneBex.Wpf.IWinView.IsFocused => base.IsFocused;

    bool DorneBex.Wpf.IWinView.IsVisible => base.IsVisible;

    System.Windows.Thickness DorneBex.Wpf.IWinView.Margin
    {
        get => base.Margin;
        set => base.Margin = value;
    }

    double DorneBex.Wpf.IWinView.MaxHeight
    {
        get => base.MaxHeight;
        set => base.MaxHeight = value;
    }

    double DorneBex.Wpf.IWinView.MaxWidth
    {
        get => base.MaxWidth;
        set => base.MaxWidth = value;
    }

    double DorneBex.Wpf.IWinView.MinHeight
    {
        get => base.MinHeight;
        set => base.MinHeight = value;
    }

    double DorneBex.Wpf.IWinView.MinWidth
    {
        get => base.MinWidth;
        set => base.MinWidth = value;
    }

    object? DorneBex.Wpf.IWinView.Tag
    {
        get => base.Tag;
        set => base.Tag = value;
    }

    System.Windows.VerticalAlignment DorneBex.Wpf.IWinView.VerticalAlignment
    {
        get => base.VerticalAlignment;
        set => base.VerticalAlignment = value;
    }

    System.Windows.Visibility DorneBex.Wpf.IWinView.Visibility
    {
        get => base.Visibility;
        set => base.Visibility = value;
    }

    double DorneBex.Wpf.IWinView.Width
    {
        get => base.Width;
        set => base.Width = value;
    }

    bool DorneBex.Wpf.IWinView.IsLoaded => base.IsLoaded;

    /// <summary>
    /// The event accessors pass handlers straight to the WPF events, so removing a handler through
    /// the interface or through the control detaches the same subscription.
    /// </summary>
    event System.Windows.DependencyPropertyChangedEventHandler? DorneBex.Wpf.IWinView.DataContextChanged
    {
        add { base.DataContextChanged += value; }
        remove { base.DataContextChanged -= value; }
    }

    event System.Windows.DependencyPropertyChangedEventHandler? DorneBex.Wpf.IWinView.IsVisibleChanged
    {
        add { base.IsVisibleChanged += value; }
        remove { base.IsVisibleChanged -= value; }
    }

    event System.Windows.Input.MouseButtonEventHandler? DorneBex.Wpf.IWinView.MouseDown
    {
        add { base.MouseDown += value; }
        remove { base.MouseDown -= value; }
    }

    event System.Windows.Input.MouseButtonEventHandler? DorneBex.Wpf.IWinView.MouseUp
    {
        add { base.MouseUp += value; }
        remove { base.MouseUp -= value; }
    }

    event System.Windows.RoutedEventHandler? DorneBex.Wpf.IWinView.Loaded
    {
        add { base.Loaded += value; }
        remove { base.Loaded -= value; }
    }
    #endregion Window Properties
}
