/*
 * Supplies the WPF user control for actuator controls and exposes it through the IView interface.
 * Each IView member is implemented explicitly and forwards to the control's own inherited property
 * or event of the same name, so code holding only an IView reads and writes the real control
 * state.
 */
using System.Windows.Controls;
using System.Windows.Input;
using ELBELIA.Alta.Views;

namespace ELBELIA.Devices.HM800
{
    /// <summary>
    /// Interaction logic for ActuatorControlsView.xaml
    /// </summary>
    public partial class ActuatorControlsView : UserControl, IView
    {
        public ActuatorControlsView()
        {
            InitializeComponent();
        }

        #region IView

        /// <summary>
        /// Setting DataContext through IView sets the control's own DataContext, so WPF bindings
        /// under this control resolve against the new object at once.
        /// </summary>
        object IView.DataContext { get { return DataContext; } set { DataContext = value; } }

        /// <summary>
        /// The event accessors pass handlers straight to the control's own event, so a handler
        /// added through IView can be removed through IView or through the control itself with the
        /// same delegate.
        /// </summary>
        event System.Windows.DependencyPropertyChangedEventHandler IView.DataContextChanged
        {
            add { DataContextChanged += value; }
            remove { DataContextChanged -= value; }
        }
        object IView.Tag { get { return Tag; } set { Tag = value; } }



        /// <summary>
        /// Size, focus and visibility state that WPF computes during layout is exposed read-only,
        /// while the Min and Max limits below can also be written.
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

        System.Windows.Visibility IView.Visibility
        {
            get { return Visibility; }
            set { Visibility = value; }
        }

        System.Windows.HorizontalAlignment IView.HorizontalAlignment
        {
            get { return HorizontalAlignment; }
            set { HorizontalAlignment = value; }
        }

        System.Windows.VerticalAlignment IView.VerticalAlignment
        {
            get { return VerticalAlignment; }
            set { VerticalAlignment = value; }
        }

        System.Windows.Thickness IView.Margin
        {
            get { return Margin; }
            set { Margin = value; }
        }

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

        event System.Windows.DependencyPropertyChangedEventHandler IView.IsVisibleChanged
        {
            add { IsVisibleChanged += value; }
            remove { IsVisibleChanged -= value; }
        }
        #endregion
    }
}
