using System;
using System.Windows;
using System.Windows.Controls;
using ELBELIA.Alta.ViewModels;
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using DorneBex.Wpf;

namespace ELBELIA.Alta.Views
{
    /// <summary>
    /// Interaction logic for CycleButton.xaml
    /// </summary>
    [AutoView(typeof(CycleButtonStateMachine))]
    public partial class CycleButton : IView<CycleButtonStateMachine>, IWinView<CycleButtonStateMachine>, IWinView
    {
        /// <summary>
        /// Holds the view-model passed to BindViewModel. ViewModel prefers this field and reads
        /// DataContext only while it is null, so a DataContext assigned elsewhere is not seen once
        /// a view-model has been bound here.
        /// </summary>
        private CycleButtonStateMachine _boundViewModel;

        /// <summary>
        /// Instantiates an instance of the <see cref="CycleButton"/> class.
        /// </summary>
        public CycleButton() : base()
        {
            // Loads the XAML content, including CycleButtonControl, before any member below is
            // used.
            this.InitializeComponent();
        }

        #region WinView Mappings

        /// <summary>
        /// Every IWinView member below forwards to the inherited element member of the same name,
        /// so code holding only the interface reads and writes the control's real layout state.
        /// </summary>
        double IWinView.ActualHeight => base.ActualHeight;

        double IWinView.ActualWidth => base.ActualWidth;

        double IWinView.Height
        {
            get => base.Height;
            set => base.Height = value;
        }

        HorizontalAlignment IWinView.HorizontalAlignment
        {
            get => base.HorizontalAlignment;
            set => base.HorizontalAlignment = value;
        }

        bool IWinView.IsFocused => base.IsFocused;

        bool IWinView.IsVisible => base.IsVisible;

        Thickness IWinView.Margin
        {
            get => base.Margin;
            set => base.Margin = value;
        }

        double IWinView.MaxHeight
        {
            get => base.MaxHeight;
            set => base.MaxHeight = value;
        }

        double IWinView.MaxWidth
        {
            get => base.MaxWidth;
            set => base.MaxWidth = value;
        }

        double IWinView.MinHeight
        {
            get => base.MinHeight;
            set => base.MinHeight = value;
        }

        double IWinView.MinWidth
        {
            get => base.MinWidth;
            set => base.MinWidth = value;
        }

        Object IWinView.Tag
        {
            get => base.Tag;
            set => base.Tag = value;
        }

        VerticalAlignment IWinView.VerticalAlignment
        {
            get => base.VerticalAlignment;
            set => base.VerticalAlignment = value;
        }

        Visibility IWinView.Visibility
        {
            get => base.Visibility;
            set => base.Visibility = value;
        }

        double IWinView.Width
        {
            get => base.Width;
            set => base.Width = value;
        }

        bool IWinView.IsLoaded => base.IsLoaded;

        /// <summary>
        /// Add and remove go straight to the element's own event. Unsubscribing through the
        /// interface therefore needs the same delegate instance that was added.
        /// </summary>
        event DependencyPropertyChangedEventHandler IWinView.DataContextChanged
        {
            add => base.DataContextChanged += value;
            remove => base.DataContextChanged -= value;
        }

        event DependencyPropertyChangedEventHandler IWinView.IsVisibleChanged
        {
            add => base.IsVisibleChanged += value;
            remove => base.IsVisibleChanged -= value;
        }

        event System.Windows.Input.MouseButtonEventHandler IWinView.MouseDown
        {
            add => base.MouseDown += value;
            remove => base.MouseDown -= value;
        }

        event System.Windows.Input.MouseButtonEventHandler IWinView.MouseUp
        {
            add => base.MouseUp += value;
            remove => base.MouseUp -= value;
        }

        event RoutedEventHandler IWinView.Loaded
        {
            add => base.Loaded += value;
            remove => base.Loaded -= value;
        }

        #endregion

        #region IView<CycleButtonStateMachine> Implementation

        /// <summary>
        /// The view-model that is bound to this view.
        /// </summary>
        public CycleButtonStateMachine ViewModel => _boundViewModel ?? SafeCastDataContext();

        /// <summary>
        /// The view-model that is bound to this view.
        /// </summary>
        IViewModel DorneBex.Mvvm.IView.ViewModel => ViewModel;

        /// <summary>
        /// Bind a compatible view-model to this view.
        /// </summary>
        public void BindViewModel(CycleButtonStateMachine viewModel)
        {
            // Unsubscribe from current ViewModel events, if any.
            if (ViewModel != null)
            {
                // Runs before the new view-model is stored, so the previous one stops calling into
                // this view. Because ViewModel falls back to DataContext, a view-model that was
                // only set as DataContext is detached here too.
                ViewModel.Disposed -= this.WhenViewModelDisposed;
                ViewModel.PropertyChanged -= this.WhenViewModelPropertyChanged;
            }

            // Get WPF out of our way.
            if (this.Dispatcher.CheckAccess())
            {
                // You're in the UI thread - awesome.
                _boundViewModel = viewModel;
                // DataContext is a dependency property and can only be set on the dispatcher
                // thread. The field and DataContext are set together so both sources name the same
                // view-model. A null argument clears the binding and subscribes to nothing.
                this.DataContext = viewModel;
                if (viewModel != null)
                {
                    viewModel.Disposed += this.WhenViewModelDisposed;
                    viewModel.PropertyChanged += this.WhenViewModelPropertyChanged;
                }
            }
            else
            {
                // Call the previous method in the context of the UI thread. Consume the causality.
                Dispatcher.Invoke(() =>
                {
                    // Dispatcher.Invoke blocks the calling thread until this body has run on the
                    // UI thread, so the binding is complete when BindViewModel returns.
                    _boundViewModel = viewModel;
                    this.DataContext = viewModel;
                    if (viewModel != null)
                    {
                        viewModel.Disposed += this.WhenViewModelDisposed;
                        viewModel.PropertyChanged += this.WhenViewModelPropertyChanged;
                    }
                });
            }
        }

        /// <summary>
        /// Safely cast <see cref="DataContext"/> of this view into its correct type.
        /// </summary>
        /// <returns>The <see cref="CycleButtonStateMachine"/> if possible, or <see langword="null"/>.</returns>
        private CycleButtonStateMachine SafeCastDataContext()
        {
            // DataContext can only be read on the dispatcher thread. Off it, the read is
            // marshalled and the caller waits for the result.
            if (this.Dispatcher.CheckAccess())
            {
                // You're in the UI thread - awesome.
                return this.DataContext as CycleButtonStateMachine;
            }
            else
            {
                // Call the previous method in the context of the UI thread. Consume the causality.
                return Dispatcher.Invoke(() => { return this.DataContext as CycleButtonStateMachine; });
            }
        }

        /// <summary>
        /// Bind a compatible view-model to this view.
        /// </summary>
        void DorneBex.Mvvm.IView.BindViewModel(IViewModel viewModel)
        {
            // A view-model of another type throws InvalidCastException here. Null passes through
            // and unbinds the view.
            BindViewModel((CycleButtonStateMachine)viewModel);
        }

        /// <summary>
        /// Invoked when this view's <see cref="DorneBex.Mvvm.IView.ViewModel" /> is disposed.
        /// </summary>
        private void WhenViewModelDisposed(object sender, EventArgs e)
        {
            // Ignores Disposed raised by anything that is not this view's view-model type.
            if (!(sender is CycleButtonStateMachine viewModel))
            {
                return;
            }

            // Only the Disposed handler is removed. The field, DataContext and the PropertyChanged
            // subscription stay as they were.
            viewModel.Disposed -= this.WhenViewModelDisposed;
        }

        /// <summary>
        /// Invoked when a property value changes on this view's <see cref="DorneBex.Mvvm.IView.ViewModel" />.
        /// </summary>
        private void WhenViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (!(sender is CycleButtonStateMachine viewModel))
            {
                return;
            }

            // No property names are handled yet, so every change falls to default and returns.
            // View-specific reactions go in cases here.
            switch (e.PropertyName)
            {
                default:
                    return;
            }
        }

        #endregion
    }
}
