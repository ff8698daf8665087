/*
 * Wraps the import toolbox markup in a user control and implements IView explicitly by passing
 * every interface property and event through to the matching member inherited from the WPF
 * control. Reads and writes through the interface touch the control's real dependency properties
 * and events, with no copy kept here. This lets callers that only know IView position, size, show,
 * hide and listen to this view like any other.
 */
namespace ELBELIA.Alta.Views
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    ///     Interaction logic for the import toolbox view.
    /// </summary>
    public partial class ImportToolbox : UserControl, IView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ImportToolbox"/> class.
        /// </summary>
        public ImportToolbox()
        {
            // Builds the element tree from this control's XAML; named elements are still unset
            // until this call has finished.
            this.InitializeComponent();
        }

        #region Implementation of IView
        /// <summary>
        /// Because the member is explicit, this.DataContext refers to the inherited
        /// FrameworkElement property, so the getter and setter forward to it and do not call
        /// themselves.
        /// </summary>
        object IView.DataContext
        {
            get
            {
                return this.DataContext;
            }

            set
            {
                this.DataContext = value;
            }
        }

        /// <summary>
        /// Subscriptions made through IView land on the control's own DataContextChanged event, so
        /// unsubscribing requires passing the same delegate instance that was added.
        /// </summary>
        event DependencyPropertyChangedEventHandler IView.DataContextChanged
        {
            add
            {
                this.DataContextChanged += value;
            }

            remove
            {
                this.DataContextChanged -= value;
            }
        }

        object IView.Tag
        {
            get
            {
                return this.Tag;
            }

            set
            {
                this.Tag = value;
            }
        }

        /// <summary>
        /// The layout system fills this in after measuring and arranging the control, so before the
        /// first layout pass it reads zero.
        /// </summary>
        double IView.ActualWidth
        {
            get
            {
                return this.ActualWidth;
            }
        }

        double IView.ActualHeight
        {
            get
            {
                return this.ActualHeight;
            }
        }

        double IView.MinWidth
        {
            get
            {
                return this.MinWidth;
            }

            set
            {
                this.MinWidth = value;
            }
        }

        double IView.MaxWidth
        {
            get
            {
                return this.MaxWidth;
            }

            set
            {
                this.MaxWidth = value;
            }
        }

        double IView.MinHeight
        {
            get
            {
                return this.MinHeight;
            }

            set
            {
                this.MinHeight = value;
            }
        }

        double IView.MaxHeight
        {
            get
            {
                return this.MaxHeight;
            }

            set
            {
                this.MaxHeight = value;
            }
        }

        bool IView.IsFocused
        {
            get
            {
                return this.IsFocused;
            }
        }

        bool IView.IsVisible
        {
            get
            {
                return this.IsVisible;
            }
        }

        /// <summary>
        /// Collapsed removes the control from layout while Hidden keeps its space; IsVisible is
        /// then derived from this value together with the visibility of the ancestors.
        /// </summary>
        Visibility IView.Visibility
        {
            get
            {
                return this.Visibility;
            }

            set
            {
                this.Visibility = value;
            }
        }

        HorizontalAlignment IView.HorizontalAlignment
        {
            get
            {
                return this.HorizontalAlignment;
            }

            set
            {
                this.HorizontalAlignment = value;
            }
        }

        VerticalAlignment IView.VerticalAlignment
        {
            get
            {
                return this.VerticalAlignment;
            }

            set
            {
                this.VerticalAlignment = value;
            }
        }

        Thickness IView.Margin
        {
            get
            {
                return this.Margin;
            }

            set
            {
                this.Margin = value;
            }
        }

        event MouseButtonEventHandler IView.MouseDown
        {
            add
            {
                this.MouseDown += value;
            }

            remove
            {
                this.MouseDown -= value;
            }
        }

        event MouseButtonEventHandler IView.MouseUp
        {
            add
            {
                this.MouseUp += value;
            }

            remove
            {
                this.MouseUp -= value;
            }
        }

        /// <summary>
        /// Raised when the computed IsVisible value flips, including when the change comes from an
        /// ancestor's visibility rather than from this control's own.
        /// </summary>
        event DependencyPropertyChangedEventHandler IView.IsVisibleChanged
        {
            add
            {
                this.IsVisibleChanged += value;
            }

            remove
            {
                this.IsVisibleChanged -= value;
            }
        }
        #endregion
    }
}
