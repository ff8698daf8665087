/*
 * A XAML-backed control that implements IView explicitly. Each member forwards to the inherited
 * framework-element member of the same name, so code holding only an IView can read layout state,
 * change sizing, alignment, margin, visibility, data context and tag, and subscribe to mouse and
 * visibility events on the real element.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;

namespace ELBELIA.Alta.Views.Controls
{
    /// <summary>
    ///     Interaction logic for ToolboxLaunchButton.xaml
    /// </summary>
    public partial class ToolboxLaunchButton : IView
    {
        /// <summary>
        /// Loads the markup defined in the XAML part of this partial class; it must run before the
        /// element is used.
        /// </summary>
        public ToolboxLaunchButton()
        {
            this.InitializeComponent();
        }

        #region IView Members

        #region Implementation of FrameworkElement

        /// <summary>
        /// Explicit implementation: these members are reachable only through an IView reference,
        /// while the element's own members remain unchanged for everyone else.
        /// </summary>
        object IView.DataContext
        {
            get { return DataContext; }
            set { DataContext = value; }
        }

        /// <summary>
        /// Handlers are attached to the element's own event, so a handler added through IView can
        /// be removed through either the interface or the element.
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
        /// Read-only because layout computes it; it stays 0 until the first layout pass.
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

        /// <summary>
        /// Read-only; WPF also reports false when an ancestor is hidden or the element is not in a
        /// displayed tree.
        /// </summary>
        bool IView.IsVisible
        {
            get { return IsVisible; }
        }

        /// <summary>
        /// Setting Hidden keeps the layout space while Collapsed gives it up; either makes
        /// IsVisible false.
        /// </summary>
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
        /// Forwards to the element's routed mouse events, so handlers receive events bubbling up
        /// from child elements too.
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

        #endregion
    }
}
