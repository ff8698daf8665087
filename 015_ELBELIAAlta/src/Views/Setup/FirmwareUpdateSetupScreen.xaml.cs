/*
 * Presents a setup screen and exposes it through the IView interface. Every IView member forwards
 * to the element's own property or event of the same name, so a value set through IView is the
 * same as one set on the element directly.
 */
using System.Windows;
using System.Windows.Controls;

namespace ELBELIA.Alta.Views.Setup
{
    public partial class FirmwareUpdateSetupScreen : IView
    {
        public FirmwareUpdateSetupScreen()
        {
            // Builds the element's visual content once per instance, before any IView member can
            // be reached.
            InitializeComponent();
        }

        #region Implementation of IView

        /// <summary>
        /// Explicit implementation, so this member is reached only through an IView reference and
        /// the element's public members stay unchanged.
        /// </summary>
        object IView.DataContext
        {
            get => DataContext;
            set => DataContext = value;
        }

        /// <summary>
        /// Add and remove forward the same delegate, so a handler attached through IView can be
        /// detached through IView or on the element.
        /// </summary>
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

        /// <summary>
        /// Read-only because layout produces the value; it is zero until the element has been
        /// measured and arranged.
        /// </summary>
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

        /// <summary>
        /// Forwards to the element's own visibility notification, so IView callers see the same
        /// changes as direct subscribers.
        /// </summary>
        event DependencyPropertyChangedEventHandler IView.IsVisibleChanged
        {
            add => IsVisibleChanged += value;
            remove => IsVisibleChanged -= value;
        }

        #endregion

    }
}
