/*
 * Keeps the top and bottom grids of a scrolling cycle-data view aligned with its content, and
 * keeps that content scrolled to the end. Both grids get a right margin that matches the vertical
 * scroll bar whenever the size or the bar's visibility changes. Any property change on an
 * observable DataContext scrolls to the end, but only while the bar is visible.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using ELBELIA.Alta.Views;
using ELBELIA.Alta.Views.VectorImages;
using Thickness = System.Windows.Thickness;

namespace ELBELIA.Devices.HM800
{
    public partial class CycleDataQuadView : UserControl, IView
    {
        public CycleDataQuadView()
        {
            DataContextChanged += OnDataContextChanged;

            InitializeComponent();

            // The scroll bar can appear or vanish without the control resizing, so the column
            // offsets are updated whenever its computed visibility changes while the view is loaded.
            var scrollbarVisibilityDp = DependencyPropertyDescriptor.FromProperty(
                    ScrollViewer.ComputedVerticalScrollBarVisibilityProperty, typeof(ScrollViewer));
            System.EventHandler onScrollbarVisibilityChanged = (s, e) => { InvalidateColumnOffsets(); };
            Loaded += (s, e) =>
            {
                // Removing the handler before adding it means a view that is loaded again does not
                // stack a second handler.
                scrollbarVisibilityDp.RemoveValueChanged(ScrollViewer, onScrollbarVisibilityChanged);
                scrollbarVisibilityDp.AddValueChanged(ScrollViewer, onScrollbarVisibilityChanged);
            };
            // Unloading drops the subscription, which is registered again on the next Loaded.
            Unloaded += (s, e) => scrollbarVisibilityDp.RemoveValueChanged(ScrollViewer, onScrollbarVisibilityChanged);
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext is INotifyPropertyChanged obj)
            {
                obj.PropertyChanged += OnViewModelPropertyChanged;
            }
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Scrolling is needed only when the content overflows; any property name triggers it.
            if (ScrollViewer.ComputedVerticalScrollBarVisibility != Visibility.Visible) return;
            Application.Current.BeginInvokeOnUI(ScrollViewer.ScrollToEnd);
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            InvalidateColumnOffsets();
        }

        private void InvalidateColumnOffsets()
        {
            if (ScrollViewer.ComputedVerticalScrollBarVisibility == Visibility.Visible)
            {
                BottomGrid.Margin = new Thickness(0, 0,
                    ScrollViewer.ActualWidth - ScrollViewer.ViewportWidth, 0);
                // Both grids get the same offset, the scroll bar's width, so their columns line up
                // with the scrolled content.
                TopGrid.Margin = new Thickness(0, 0,
                    ScrollViewer.ActualWidth - ScrollViewer.ViewportWidth, 0);
            }
            else
            {
                BottomGrid.Margin = new Thickness(0);
                TopGrid.Margin = new Thickness(0);
            }
        }
    }
}
