/*
 * Hosts the export toolbox markup as a user control and exposes it through IView. Each explicit
 * interface member forwards to the same-named property or event that the control inherits from
 * WPF. Code holding an IView therefore reads and writes the live control state, so a value set
 * through the interface and one set directly on the control are the same value. Nothing is cached
 * or stored here beyond what the base control already holds.
 */
namespace ELBELIA.Alta.Views
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    ///     Interaction logic for the export toolbox view.
    /// </summary>
    public partial class ExportToolbox : UserControl, IView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExportToolbox"/> class.
        /// </summary>
        public ExportToolbox()
        {
            // Loads the compiled XAML for this control and connects its named elements; any code
            // that touches those elements must run after this call returns.
            this.InitializeComponent();
        }

        #region Implementation of IView
        /// <summary>
        /// Inside an explicit interface member, this.DataContext resolves to the inherited
        /// FrameworkElement property rather than back to this member, so these accessors forward
        /// instead of recursing.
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
        /// Handlers added through IView are attached to the control's own DataContextChanged event,
        /// so a later removal, through either route, works only with the same delegate instance.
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
        /// Read-only because WPF computes it during layout; it reads zero until the control has
        /// been measured and arranged.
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

        /// <summary>
        /// Layout keeps the rendered width between MinWidth and MaxWidth, so setting either one
        /// changes sizing on the next layout pass.
        /// </summary>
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

        /// <summary>
        /// Reports whether the control is actually displayed. It can be false while Visibility is
        /// Visible, for example when an ancestor is hidden.
        /// </summary>
        bool IView.IsVisible
        {
            get
            {
                return this.IsVisible;
            }
        }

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
