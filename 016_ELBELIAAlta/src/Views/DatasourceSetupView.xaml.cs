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
    /// Interaction logic for DatasourceSetupView.xaml
    /// </summary>
    [AutoView(typeof(DatasourceSetupViewModel))]
    public partial class DatasourceSetupView : IView<DatasourceSetupViewModel>, IWinView<DatasourceSetupViewModel>, IWinView
    {
        /// <summary>
        /// Set only by BindViewModel. While it is non-null, ViewModel returns it and ignores
        /// DataContext.
        /// </summary>
        private DatasourceSetupViewModel _boundViewModel;

        /// <summary>
        /// Instantiates an instance of the <see cref="DatasourceSetupView"/> class.
        /// </summary>
        public DatasourceSetupView() : base()
        {
            // Builds the XAML-defined content, so it must run before the view is shown or bound.
            this.InitializeComponent();
        }

        #region WinView Mappings

        /// <summary>
        /// These explicit members satisfy IWinView by passing straight through to the inherited
        /// framework element members. There is no extra state or logic in between.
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
        /// The interface event is wired to the element's own event. Removal needs the same delegate
        /// instance that was added.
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

        #region IView<DatasourceSetupViewModel> Implementation

        /// <summary>
        /// The view-model that is bound to this view.
        /// </summary>
        public DatasourceSetupViewModel ViewModel => _boundViewModel ?? SafeCastDataContext();

        /// <summary>
        /// The view-model that is bound to this view.
        /// </summary>
        IViewModel DorneBex.Mvvm.IView.ViewModel => ViewModel;

        /// <summary>
        /// Bind a compatible view-model to this view.
        /// </summary>
        public void BindViewModel(DatasourceSetupViewModel viewModel)
        {
            // Unsubscribe from current ViewModel events, if any.
            if (ViewModel != null)
            {
                // Detaches from whichever view-model is current before replacing it, so a replaced
                // view-model cannot raise events into this view. That includes one known only
                // through DataContext.
                ViewModel.Disposed -= this.WhenViewModelDisposed;
                ViewModel.PropertyChanged -= this.WhenViewModelPropertyChanged;
            }

            // Get WPF out of our way.
            if (this.Dispatcher.CheckAccess())
            {
                // You're in the UI thread - awesome.
                _boundViewModel = viewModel;
                // Must run on the dispatcher thread because DataContext is a dependency property.
                // Keeping the field and DataContext in step keeps ViewModel consistent. Null
                // unbinds without subscribing.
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
                    // Same steps as the UI-thread branch. Invoke is synchronous, so the caller
                    // does not continue until the view-model is bound.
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
        /// <returns>The <see cref="DatasourceSetupViewModel"/> if possible, or <see langword="null"/>.</returns>
        private DatasourceSetupViewModel SafeCastDataContext()
        {
            // Reading DataContext requires the dispatcher thread. Background callers are
            // marshalled and wait for the value.
            if (this.Dispatcher.CheckAccess())
            {
                // You're in the UI thread - awesome.
                return this.DataContext as DatasourceSetupViewModel;
            }
            else
            {
                // Call the previous method in the context of the UI thread. Consume the causality.
                return Dispatcher.Invoke(() => { return this.DataContext as DatasourceSetupViewModel; });
            }
        }

        /// <summary>
        /// Bind a compatible view-model to this view.
        /// </summary>
        void DorneBex.Mvvm.IView.BindViewModel(IViewModel viewModel)
        {
            // Throws InvalidCastException for any other view-model type. A null value unbinds.
            BindViewModel((DatasourceSetupViewModel)viewModel);
        }

        /// <summary>
        /// Invoked when this view's <see cref="DorneBex.Mvvm.IView.ViewModel" /> is disposed.
        /// </summary>
        private void WhenViewModelDisposed(object sender, EventArgs e)
        {
            // Disposed from any other type is ignored.
            if (!(sender is DatasourceSetupViewModel viewModel))
            {
                return;
            }

            // Drops only the Disposed subscription. The view-model stays bound and its
            // PropertyChanged handler stays attached.
            viewModel.Disposed -= this.WhenViewModelDisposed;
        }

        /// <summary>
        /// Invoked when a property value changes on this view's <see cref="DorneBex.Mvvm.IView.ViewModel" />.
        /// </summary>
        private void WhenViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (!(sender is DatasourceSetupViewModel viewModel))
            {
                return;
            }

            // No cases exist yet, so every property change returns without effect. Add
            // per-property handling here.
            switch (e.PropertyName)
            {
                default:
                    return;
            }
        }

        #endregion
    }
}
