/*
 * Code-behind for the designer view, which implements IView by forwarding each member to the
 * UserControl's own inherited property or event. Code that holds only an IView can therefore read
 * and set the control's DataContext, Tag, size limits, alignment, margin and visibility, and can
 * subscribe to its mouse, visibility and DataContext changes. None of the members keeps state of
 * its own. The constructor loads the XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ELBELIA.Alta.Views;

namespace ELBELIA.ConditionalActionPlugin.Views
{
    /// <summary>
    /// Interaction logic for ConditionalActionDesignerView.xaml
    /// </summary>
    public partial class ConditionalActionDesignerView : UserControl, IView
    {
        #region Properties
 
        /// <summary>
        /// Explicit implementation: these members are reached only through an IView reference and
        /// leave the normal UserControl members as they are.
        /// </summary>
        object IView.DataContext
        {
            get { return DataContext; }
            set { DataContext = value; }
        }

        /// <summary>
        /// The add and remove accessors pass handlers straight to the control's own event, so a
        /// handler attached through IView is raised by WPF with the control's usual sender and
        /// arguments.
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

        /// <summary>
        /// Read-only because these values come from layout, and they stay 0 until the control has
        /// been measured and arranged.
        /// </summary>
        double IView.ActualWidth
        {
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
        /// Attaches to the routed MouseDown event itself, so a handler does not run for a press
        /// that something earlier on the route has marked handled.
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
        /// InitializeComponent loads the XAML, and named elements from the markup exist only after
        /// it has run.
        /// </summary>
        public ConditionalActionDesignerView()
        {
            InitializeComponent();
        }
        #endregion
    }
}
