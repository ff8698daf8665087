/*
 * Shows top and bottom fade overlays over scrolling content while more content lies in that
 * direction, and exposes the element through IView. ListBoxLoaded finds ScrollViewers inside a
 * ListBox, subscribes ScrollViewerScrollChanged to each and sets the starting state. After that,
 * each scroll change calls ToggleGradients, which reads the offsets and shows or hides BottomFade
 * and TopFade.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ELBELIA.Alta.Views.Setup
{
    public partial class MoistureCurveSetupScreen : IView
    {
        public MoistureCurveSetupScreen()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A sender that is not a ScrollViewer becomes null, and ToggleGradients then does nothing.
        /// </summary>
        private void ScrollViewerScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            ToggleGradients(sender as ScrollViewer);
        }

        private void ToggleGradients(ScrollViewer sViewer)
        {
            if (sViewer != null)
            {
                // With ScrollableHeight 300, offset 300 hides BottomFade and offset 150 shows it;
                // content that fits gives 0 and 0, so it stays hidden. Since double.Epsilon is the
                // smallest positive double, this is an exact match.
                BottomFade.Visibility = Math.Abs(sViewer.VerticalOffset - sViewer.ScrollableHeight) < double.Epsilon ? Visibility.Hidden : Visibility.Visible;
                // Offsets below 1 count as the top: 0.4 hides TopFade and 1 shows it.
                TopFade.Visibility = sViewer.VerticalOffset < 1 ? Visibility.Hidden : Visibility.Visible;
            }
        }

        private void ScrollViewerLoaded(object sender, RoutedEventArgs e)
        {
            ToggleGradients(sender as ScrollViewer);
        }

        private void ListBoxLoaded(object sender, RoutedEventArgs e)
        {
            // BottomFade and TopFade are single elements, so if several ScrollViewers are found,
            // the one that reports last decides their state.
            foreach (ScrollViewer scrollViewer in VisualChildHelper.FindVisualChildren<ScrollViewer>(sender as ListBox))
            {
                scrollViewer.ScrollChanged += ScrollViewerScrollChanged;
                // Sets the fades for the starting offsets instead of waiting for the first scroll
                // change.
                ScrollViewerLoaded(scrollViewer,e);
            }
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
