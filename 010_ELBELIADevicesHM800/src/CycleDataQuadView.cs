/*
 * Shows cycle data in a ScrollViewer, keeps the view scrolled to the newest entries and keeps the
 * outer grids aligned with the scrolled content. Whenever the view model raises any
 * PropertyChanged while a vertical scrollbar is shown, the ScrollViewer is scrolled to its end.
 * TopGrid and BottomGrid get a right margin equal to the scrollbar's width. That margin is
 * recomputed when the control resizes and when the scrollbar appears or disappears, so their
 * columns stay in line with the content. The IView members forward to the inherited UserControl
 * properties and events.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using GalaSoft.MvvmLight.Command;

using ELBELIA.Alta.Properties;

using ELBELIA.Devices.HM800;

using ELBELIA.Alta.Views;

using Mvvm.Overlay;
using Mvvm.Overlay.Lightboxes;
using Mvvm.Overlay.Notification;

namespace ELBELIA.Devices.HM800
{
    /// <summary>
    /// Interaction logic for CycleDataQuadView.xaml
    /// </summary>
    public partial class CycleDataQuadView : UserControl, IView
    {
        public CycleDataQuadView()
        {
            // Subscribed before InitializeComponent, so a DataContext assigned while the XAML
            // loads is seen as well.
            DataContextChanged += OnDataContextChanged;

            InitializeComponent();

            // Changes to the ScrollViewer's computed scrollbar visibility are watched through a
            // DependencyPropertyDescriptor.
            var scrollbarVisibilityDp = System.ComponentModel.DependencyPropertyDescriptor.FromProperty(ScrollViewer.ComputedVerticalScrollBarVisibilityProperty,
                typeof(ScrollViewer));

            System.EventHandler onScrollbarVisibilityChanged = (s, e) =>
            {
                InvalidateColumnOffsets();
            };
            Loaded += (s, e) =>
            {
                // Removing before adding keeps a single registration if Loaded is raised more than
                // once; Unloaded takes it off again.
                scrollbarVisibilityDp.RemoveValueChanged(ScrollViewer, onScrollbarVisibilityChanged);
                scrollbarVisibilityDp.AddValueChanged(ScrollViewer, onScrollbarVisibilityChanged);
            };
            Unloaded += (s, e) => scrollbarVisibilityDp.RemoveValueChanged(ScrollViewer, onScrollbarVisibilityChanged);
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
            // Only data contexts implementing INotifyPropertyChanged are watched; others are
            // ignored.
            if (DataContext is INotifyPropertyChanged) {
                var viewModel = DataContext as INotifyPropertyChanged;
                viewModel.PropertyChanged += OnViewModelPropertyChanged;
            }
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e) {
            // Without a scrollbar all content is already visible, so no scrolling is requested.
            if (ScrollViewer.ComputedVerticalScrollBarVisibility != Visibility.Visible) { return; }

            // ScrollToEnd is posted through BeginInvokeOnUI instead of being called inside the
            // PropertyChanged handler.
            Application.Current.BeginInvokeOnUI(() =>
            {
                ScrollViewer.ScrollToEnd();
            });
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            // A resize can change the viewport width, so the grid offsets are recomputed.
            InvalidateColumnOffsets();
        }

        private void InvalidateColumnOffsets()
        {
            if (ScrollViewer.ComputedVerticalScrollBarVisibility == Visibility.Visible)
            {
                // ActualWidth minus ViewportWidth is the width taken by the vertical scrollbar;
                // for example, 400 - 383 gives a 17-unit right margin, applied to both grids so
                // their columns match.
                BottomGrid.Margin = new Thickness(0, 0, ScrollViewer.ActualWidth - ScrollViewer.ViewportWidth, 0);
                TopGrid.Margin = new Thickness(0, 0, ScrollViewer.ActualWidth - ScrollViewer.ViewportWidth, 0);
            }
            else
            {
                // With no scrollbar the margins return to zero.
                BottomGrid.Margin = new Thickness(0);
                TopGrid.Margin = new Thickness(0);
            }
        }

        /// <summary>
        /// Forwards straight to FrameworkElement.DataContext, like the other IView members below.
        /// </summary>
        object IView.DataContext
        {
            get { return this.DataContext; }
            set { this.DataContext = value; }
        }

        event DependencyPropertyChangedEventHandler IView.DataContextChanged
        {
            add { DataContextChanged += value; }
            remove { DataContextChanged -= value; }
        }

        object IView.Tag
        {
            get { return this.Tag; }
            set { this.Tag = value; }
        }
        /// <summary>
        /// Read-only because layout supplies the actual size.
        /// </summary>
        double IView.ActualWidth => ActualWidth;

        double IView.ActualHeight => ActualHeight;

        double IView.MinWidth {
            get {
                return MinWidth;
            }

            set {
                MinWidth = value;
            }
        }

        double IView.MaxWidth {
            get {
                return MaxWidth;
            }

            set {
                MaxWidth = value;
            }
        }

        double IView.MinHeight {
            get {
                return MinHeight;
            }

            set {
                MinHeight = value;
            }
        }

        double IView.MaxHeight {
            get {
                return MaxHeight;
            }

            set {
                MaxHeight = value;
            }
        }

        bool IView.IsFocused {
            get {
                return IsFocused;
            }
        }

        bool IView.IsVisible {
            get {
                return IsVisible;
            }
        }

        Visibility IView.Visibility {
            get {
                return Visibility;
            }

            set {
                Visibility = value;
            }
        }

        HorizontalAlignment IView.HorizontalAlignment {
            get {
                return HorizontalAlignment;
            }

            set {
                HorizontalAlignment = value;
            }
        }

        VerticalAlignment IView.VerticalAlignment {
            get {
                return VerticalAlignment;
            }

            set {
                VerticalAlignment = value;
            }
        }

        Thickness IView.Margin {
            get {
                return Margin;
            }

            set {
                Margin = value;
            }
        }

        event MouseButtonEventHandler IView.MouseDown {
            add {
                MouseDown += value;
            }

            remove {
                MouseDown -= value;
            }
        }

        event MouseButtonEventHandler IView.MouseUp
        {
            add
            {
                MouseUp += value;
            }

            remove
            {
                MouseUp -= value;
            }
        }

        event DependencyPropertyChangedEventHandler IView.IsVisibleChanged {
            add {
                IsVisibleChanged += value;
            }

            remove {
                IsVisibleChanged -= value;
            }
        }
    }
}
