/*
 * Code-behind for the view of the list of conditional actions. Like the designer view, it exposes
 * the UserControl through IView with explicit members that each forward to the matching inherited
 * property or event. A caller typed as IView can bind data, set size limits, alignment, margin and
 * visibility, and listen for mouse and visibility events without knowing the concrete control. No
 * state is added beyond what UserControl already holds, and the constructor only loads the markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ELBELIA.Alta.Views;

namespace ELBELIA.ConditionalActionPlugin.Views
{
    /// <summary>
    /// Interaction logic for ConditionalActionsView.xaml
    /// </summary>
    public partial class ConditionalActionsView : UserControl, IView
    {
        #region Properties
        /// <summary>
        /// Setting DataContext here sets the control's own DataContext, which XAML bindings inside
        /// the view inherit.
        /// </summary>
        object IView.DataContext
        {
            get { return DataContext; }
            set { DataContext = value; }
        }

        /// <summary>
        /// Handlers registered through IView go onto the control's real event, so they fire on
        /// every DataContext change, including changes made directly on the control.
        /// </summary>
        event DependencyPropertyChangedEventHandler IView.DataContextChanged
        {
            add { DataContextChanged += value; }
            remove { DataContextChanged -= value; }
        }

        object IView.Tag
        {
            get { return Tag; }
            set { Tag = value; }
        }

        double IView.ActualWidth
        {
            // Reports the rendered size after layout, so it reads 0 before the first layout pass.
            get { return ActualWidth; }
        }

        double IView.ActualHeight
        {
            get { return ActualHeight; }
        }

        double IView.MinWidth
        {
            get { return MinWidth; }
            set { MinWidth = value; }
        }

        double IView.MaxWidth
        {
            get { return MaxWidth; }
            set { MaxWidth = value; }
        }

        double IView.MinHeight
        {
            get { return MinHeight; }
            set { MinHeight = value; }
        }

        double IView.MaxHeight
        {
            get { return MaxHeight; }
            set { MaxHeight = value; }
        }

        /// <summary>
        /// Only a getter, since focus is changed through WPF focus methods rather than by setting
        /// this property.
        /// </summary>
        bool IView.IsFocused
        {
            get { return IsFocused; }
        }

        bool IView.IsVisible
        {
            get { return IsVisible; }
        }

        Visibility IView.Visibility
        {
            get { return Visibility; }
            set { Visibility = value; }
        }

        HorizontalAlignment IView.HorizontalAlignment
        {
            get { return HorizontalAlignment; }
            set { HorizontalAlignment = value; }
        }

        VerticalAlignment IView.VerticalAlignment
        {
            get { return VerticalAlignment; }
            set { VerticalAlignment = value; }
        }

        Thickness IView.Margin
        {
            get { return Margin; }
            set { Margin = value; }
        }

        /// <summary>
        /// Forwards to the routed MouseDown event, so a press on a child element also reaches these
        /// handlers unless something on the route marks it handled first.
        /// </summary>
        event MouseButtonEventHandler IView.MouseDown
        {
            add { MouseDown += value; }
            remove { MouseDown -= value; }
        }

        event MouseButtonEventHandler IView.MouseUp
        {
            add { MouseUp += value; }
            remove { MouseUp -= value; }
        }

        event DependencyPropertyChangedEventHandler IView.IsVisibleChanged
        {
            add { IsVisibleChanged += value; }
            remove { IsVisibleChanged -= value; }
        }

        #endregion
        #region Constructor
        /// <summary>
        /// Builds the visual tree from the XAML before any IView member is used.
        /// </summary>
        public ConditionalActionsView()
        {
            InitializeComponent();
        }
        #endregion
    }
}
