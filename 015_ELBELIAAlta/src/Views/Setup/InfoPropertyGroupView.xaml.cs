/*
 * Shows a group of information properties and exposes the element through IView. Each IView member
 * is a thin forwarder to the element's own member of the same name, so nothing here holds state of
 * its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace ELBELIA.Alta.Views.Setup
{
    public partial class InfoPropertyGroupView : IView
    {
        public InfoPropertyGroupView()
        {
            // Builds the visual content; it runs before any forwarded property can be read.
            InitializeComponent();
        }
        #region Implementation of IView

        /// <summary>
        /// Setting DataContext through IView sets the element's real data context, so bindings
        /// inside the view resolve against the new value.
        /// </summary>
        object IView.DataContext
        {
            get => DataContext;
            set => DataContext = value;
        }

        /// <summary>
        /// Attaching here subscribes directly to the element's event, so removing the same delegate
        /// through IView detaches it.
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

        double IView.ActualWidth => ActualWidth;

        /// <summary>
        /// Only a getter, since the height comes from layout and is zero before the first layout
        /// pass.
        /// </summary>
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

        /// <summary>
        /// Read-only, because focus is decided by the element's input handling and not by callers.
        /// </summary>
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
        /// The same delegate is passed through on add and remove, so unsubscribing through IView
        /// removes exactly what was attached.
        /// </summary>
        event DependencyPropertyChangedEventHandler IView.IsVisibleChanged
        {
            add => IsVisibleChanged += value;
            remove => IsVisibleChanged -= value;
        }

        #endregion
    }
}
