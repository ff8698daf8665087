/*
 * Exposes a WPF control through IView with explicit members, each forwarding to the inherited
 * property or event of the same name. The interface adds no behaviour, so reading or writing
 * through it is the same as using the control directly.
 */
using System.Windows;
using System.Windows.Controls;

namespace ELBELIA.Alta.Views
{
    public partial class TraitSelectionLightbox : IView {
        public TraitSelectionLightbox()
        {
            this.InitializeComponent();
        }

        #region Implementation of IView

        /// <summary>
        /// Assigning a different object raises DataContextChanged, which subscribers added through
        /// the interface receive.
        /// </summary>
        object IView.DataContext
        {
            get { return this.DataContext; }
            set { this.DataContext = value; }
        }

        event DependencyPropertyChangedEventHandler IView.DataContextChanged
        {
            add { this.DataContextChanged += value; }
            remove { this.DataContextChanged -= value; }
        }

        object IView.Tag
        {
            get { return this.Tag; }
            set { this.Tag = value; }
        }

        /// <summary>
        /// Read-only layout results; both are zero until the control is measured and arranged.
        /// </summary>
        double IView.ActualWidth
        {
            get { return this.ActualWidth; }
        }

        double IView.ActualHeight
        {
            get { return this.ActualHeight; }
        }

        /// <summary>
        /// Limits are stored as given, and WPF throws for invalid ones, such as a negative or
        /// infinite minimum.
        /// </summary>
        double IView.MinWidth
        {
            get { return this.MinWidth; }
            set { this.MinWidth = value; }
        }

        double IView.MaxWidth
        {
            get { return this.MaxWidth; }
            set { this.MaxWidth = value; }
        }

        double IView.MinHeight
        {
            get { return this.MinHeight; }
            set { this.MinHeight = value; }
        }

        double IView.MaxHeight
        {
            get { return this.MaxHeight; }
            set { this.MaxHeight = value; }
        }

        /// <summary>
        /// Reports focus on this element itself; a focused child does not make it true.
        /// </summary>
        bool IView.IsFocused
        {
            get { return this.IsFocused; }
        }

        bool IView.IsVisible
        {
            get { return this.IsVisible; }
        }

        /// <summary>
        /// Changing Visibility updates IsVisible, which also depends on the parents being visible,
        /// and raises IsVisibleChanged.
        /// </summary>
        Visibility IView.Visibility
        {
            get { return this.Visibility; }
            set { this.Visibility = value; }
        }

        System.Windows.HorizontalAlignment IView.HorizontalAlignment
        {
            get { return this.HorizontalAlignment; }
            set { this.HorizontalAlignment = value; }
        }

        System.Windows.VerticalAlignment IView.VerticalAlignment
        {
            get { return this.VerticalAlignment; }
            set { this.VerticalAlignment = value; }
        }

        System.Windows.Thickness IView.Margin
        {
            get { return this.Margin; }
            set { this.Margin = value; }
        }

        /// <summary>
        /// Handlers attach to the control's own routed events, so they also see presses bubbling up
        /// from child elements unless a child marks them handled.
        /// </summary>
        event System.Windows.Input.MouseButtonEventHandler IView.MouseDown {
            add { this.MouseDown += value; }
            remove { this.MouseDown -= value; }
        }

        event System.Windows.Input.MouseButtonEventHandler IView.MouseUp {
            add { this.MouseUp += value; }
            remove { this.MouseUp -= value; }
        }

        event DependencyPropertyChangedEventHandler IView.IsVisibleChanged {
            add { this.IsVisibleChanged += value; }
            remove { this.IsVisibleChanged -= value; }
        }

        #endregion
    }
}
