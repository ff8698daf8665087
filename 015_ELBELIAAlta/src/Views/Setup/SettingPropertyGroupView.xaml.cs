/*
 * Shows fade overlays at the top and bottom of scrolling content according to the scroll position,
 * and exposes the element through IView. ScrollViewerLoaded sets the starting state and
 * ScrollViewerScrollChanged updates it. Both pass their sender to ToggleGradients, which shows or
 * hides BottomFade and TopFade. Nothing in this class subscribes these handlers, so they only run
 * when something outside these members attaches them.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ELBELIA.Alta.Views.Setup
{
    public partial class SettingPropertyGroupView : IView
    {
        public SettingPropertyGroupView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ScrollChanged also fires when the content or viewport size changes, so the fades follow
        /// resizing as well as scrolling.
        /// </summary>
        private void ScrollViewerScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            ToggleGradients(sender as ScrollViewer);
        }

        private void ToggleGradients(ScrollViewer sViewer)
        {
            if (sViewer != null)
            {
                // An exact match of offset and ScrollableHeight marks the bottom: with
                // ScrollableHeight 120, offset 120 hides BottomFade and 119.5 shows it.
                BottomFade.Visibility = Math.Abs(sViewer.VerticalOffset - sViewer.ScrollableHeight) < double.Epsilon ? Visibility.Hidden : Visibility.Visible;
                // TopFade stays hidden for offsets under 1, such as 0 or 0.8, and appears from 1
                // on.
                TopFade.Visibility = sViewer.VerticalOffset < 1 ? Visibility.Hidden : Visibility.Visible;
            }
        }

        /// <summary>
        /// Sets the fades once the viewer has loaded, before any scroll change; a null or
        /// non-ScrollViewer sender changes nothing.
        /// </summary>
        private void ScrollViewerLoaded(object sender, RoutedEventArgs e)
        {
            ToggleGradients(sender as ScrollViewer);
        }

        #region Implementation of IView

        object IView.DataContext
        {
            get => DataContext;
            set => DataContext = value;
        }

        event DependencyPropertyChangedEventHandler IView.DataContextChanged
        {
            add => DataContextChanged += value;
            remove => DataContextChanged -= value;
        }

        /// <summary>
        /// IView members are explicit, so they are reached only through an IView reference and
        /// forward to the element's own members.
        /// </summary>
        object IView.Tag
        {
            get => Tag;
            set => Tag = value;
        }

        double IView.ActualWidth => ActualWidth;

        double IView.ActualHeight => ActualHeight;

        double IView.MinWidth
        {
            get => MinWidth;
            set => MinWidth = value;
        }

        double IView.MaxWidth
        {
            get => MaxWidth;
            set => MaxWidth = value;
        }

        double IView.MinHeight
        {
            get => MinHeight;
            set => MinHeight = value;
        }

        double IView.MaxHeight
        {
            get => MaxHeight;
            set => MaxHeight = value;
        }

        bool IView.IsFocused => IsFocused;

        bool IView.IsVisible => IsVisible;

        Visibility IView.Visibility
        {
            get => Visibility;
            set => Visibility = value;
        }

        HorizontalAlignment IView.HorizontalAlignment
        {
            get => HorizontalAlignment;
            set => HorizontalAlignment = value;
        }

        VerticalAlignment IView.VerticalAlignment
        {
            get => VerticalAlignment;
            set => VerticalAlignment = value;
        }

        Thickness IView.Margin
        {
            get => Margin;
            set => Margin = value;
        }

        event System.Windows.Input.MouseButtonEventHandler IView.MouseDown
        {
            add => MouseDown += value;
            remove => MouseDown -= value;
        }

        event System.Windows.Input.MouseButtonEventHandler IView.MouseUp
        {
            add => MouseUp += value;
            remove => MouseUp -= value;
        }

        event DependencyPropertyChangedEventHandler IView.IsVisibleChanged
        {
            add => IsVisibleChanged += value;
            remove => IsVisibleChanged -= value;
        }

        #endregion
    }
}
