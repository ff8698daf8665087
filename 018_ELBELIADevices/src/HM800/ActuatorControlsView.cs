/*
 * Makes the control usable through the IView interface by implementing each IView member
 * explicitly and forwarding it to the inherited WPF UserControl member of the same name. No state
 * is stored here, so every read, write or handler subscription lands on the control itself. The
 * class is partial, and its other part supplies the constructor that loads the XAML. Because the
 * members are explicit, they can be reached only through an IView reference, while code that holds
 * the concrete type sees the ordinary UserControl members.
 */
namespace ELBELIA.Devices.HM800
{
    using ELBELIA.Alta.Views;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    
    /// <summary>
    /// ActuatorControlsView
    /// </summary>
    public partial class ActuatorControlsView : System.Windows.Controls.UserControl, ELBELIA.Alta.Views.IView{
        
        /// <summary>
        /// Forwards to the control's own DataContext, so a value set through IView is what the XAML
        /// bindings resolve against, and WPF raises DataContextChanged when the value differs.
        /// </summary>
        object ELBELIA.Alta.Views.IView.DataContext {
            get {
                return this.DataContext;
            }
            set {
                this.DataContext = value;
            }
        }
        
        /// <summary>
        /// Handlers added through IView go straight onto the control's DataContextChanged event, so
        /// an equal delegate removes them whether it is passed through the interface or through the
        /// control.
        /// </summary>
        event System.Windows.DependencyPropertyChangedEventHandler ELBELIA.Alta.Views.IView.DataContextChanged {
            add {
                this.DataContextChanged += value;
            }
            remove {
                this.DataContextChanged -= value;
            }
        }

        object ELBELIA.Alta.Views.IView.Tag {
            get {
                return this.Tag;
            }

            set {
                this.Tag = value;
            }
        }

        /// <summary>
        /// ActualWidth and ActualHeight are exposed read-only because WPF computes them during
        /// layout; the Min and Max sizes below are the settable limits that layout respects.
        /// </summary>
        double ELBELIA.Alta.Views.IView.ActualWidth {
            get {
                return this.ActualWidth;
            }
        }

        double ELBELIA.Alta.Views.IView.ActualHeight {
            get {
                return this.ActualHeight;
            }
        }

        double ELBELIA.Alta.Views.IView.MinWidth {
            get {
                return this.MinWidth;
            }

            set {
                this.MinWidth = value;
            }
        }

        double ELBELIA.Alta.Views.IView.MaxWidth {
            get {
                return this.MaxWidth;
            }

            set {
                this.MaxWidth = value;
            }
        }

        double ELBELIA.Alta.Views.IView.MinHeight {
            get {
                return this.MinHeight;
            }

            set {
                this.MinHeight = value;
            }
        }

        double ELBELIA.Alta.Views.IView.MaxHeight {
            get {
                return this.MaxHeight;
            }

            set {
                this.MaxHeight = value;
            }
        }

        /// <summary>
        /// IsFocused and IsVisible are also read-only here; IsVisible reflects the control's
        /// effective visibility in the visual tree, not only its own Visibility value.
        /// </summary>
        bool ELBELIA.Alta.Views.IView.IsFocused {
            get {
                return this.IsFocused;
            }
        }

        bool ELBELIA.Alta.Views.IView.IsVisible {
            get {
                return this.IsVisible;
            }
        }

        System.Windows.Visibility ELBELIA.Alta.Views.IView.Visibility {
            get {
                return this.Visibility;
            }

            set {
                this.Visibility = value;
            }
        }

        System.Windows.HorizontalAlignment ELBELIA.Alta.Views.IView.HorizontalAlignment {
            get {
                return this.HorizontalAlignment;
            }

            set {
                this.HorizontalAlignment = value;
            }
        }

        System.Windows.VerticalAlignment ELBELIA.Alta.Views.IView.VerticalAlignment {
            get {
                return this.VerticalAlignment;
            }

            set {
                this.VerticalAlignment = value;
            }
        }

        System.Windows.Thickness ELBELIA.Alta.Views.IView.Margin {
            get {
                return this.Margin;
            }

            set {
                this.Margin = value;
            }
        }

        /// <summary>
        /// Mouse handlers attach to the control's MouseDown and MouseUp routed events, so they also
        /// see presses on child elements whose events bubble up unhandled.
        /// </summary>
        event System.Windows.Input.MouseButtonEventHandler ELBELIA.Alta.Views.IView.MouseDown {
            add {
                this.MouseDown += value;
            }

            remove {
                this.MouseDown -= value;
            }
        }

        event System.Windows.Input.MouseButtonEventHandler ELBELIA.Alta.Views.IView.MouseUp {
            add {
                this.MouseUp += value;
            }

            remove {
                this.MouseUp -= value;
            }
        }

        event System.Windows.DependencyPropertyChangedEventHandler ELBELIA.Alta.Views.IView.IsVisibleChanged {
            add {
                this.IsVisibleChanged += value;
            }

            remove {
                this.IsVisibleChanged -= value;
            }
        }
    }
}
