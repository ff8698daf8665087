using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ELBELIA.Alta.Views
{
    /// <summary>
    ///     Provides access to the HarvestSetupSelectionToolboxView class.
    /// </summary>
    public partial class HarvestSetupSelectionToolboxView : UserControl, IView
    {
        /// <summary>
        /// INITIALIZES A NEW INSTANCE OF THE <see cref="HarvestSetupSelectionToolboxView"/> class.
        /// </summary>
        public HarvestSetupSelectionToolboxView()
        {
            // InitializeComponent loads the XAML before any IView member is used.
            InitializeComponent();
        }

        #region Implementation of IView
        /// <summary>
        /// Gets and sets the DataContext.
        /// </summary>
        object IView.DataContext
        {
            // Reads and writes go straight to the WPF DataContext, so bindings in this view follow
            // whatever an IView consumer assigns.
            get
            {
                return DataContext;
            }

            set
            {
                DataContext = value;
            }
        }

        /// <summary>
        /// Occurs when [data context changed].
        /// </summary>
        event DependencyPropertyChangedEventHandler IView.DataContextChanged
        {
            // The event accessors forward to the control's event, so a handler added here also
            // fires for changes made directly in WPF.
            add
            {
                DataContextChanged += value;
            }

            remove
            {
                DataContextChanged -= value;
            }
        }

        /// <summary>
        /// Gets and sets the Tag.
        /// </summary>
        object IView.Tag
        {
            get
            {
                return Tag;
            }

            set
            {
                Tag = value;
            }
        }

        /// <summary>
        /// Gets ActualWidth.
        /// </summary>
        double IView.ActualWidth
        {
            // ActualWidth stays zero until layout has run.
            get
            {
                return ActualWidth;
            }
        }

        /// <summary>
        /// Gets ActualHeight.
        /// </summary>
        double IView.ActualHeight
        {
            // ActualHeight stays zero until layout has run.
            get
            {
                return ActualHeight;
            }
        }

        /// <summary>
        /// Gets and sets the MinWidth.
        /// </summary>
        double IView.MinWidth
        {
            // Size limits forward to the WPF properties. If MinWidth is larger than MaxWidth, WPF
            // gives MinWidth precedence.
            get
            {
                return MinWidth;
            }

            set
            {
                MinWidth = value;
            }
        }

        /// <summary>
        /// Gets and sets the MaxWidth.
        /// </summary>
        double IView.MaxWidth
        {
            get
            {
                return MaxWidth;
            }

            set
            {
                MaxWidth = value;
            }
        }

        /// <summary>
        /// Gets and sets the MinHeight
        /// </summary>
        double IView.MinHeight
        {
            get
            {
                return MinHeight;
            }

            set
            {
                MinHeight = value;
            }
        }

        /// <summary>
        /// Gets and sets the MaxHeight.
        /// </summary>
        double IView.MaxHeight
        {
            get
            {
                return MaxHeight;
            }

            set
            {
                MaxHeight = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the view has focus.
        /// </summary>
        bool IView.IsFocused
        {
            // True only when this control itself holds logical focus, not one of its children.
            get
            {
                return IsFocused;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the view is visible.
        /// </summary>
        bool IView.IsVisible
        {
            // IsVisible is computed by WPF and is false when any ancestor is hidden, even if
            // Visibility is Visible.
            get
            {
                return IsVisible;
            }
        }

        /// <summary>
        /// Gets and sets the view's Visibility.
        /// </summary>
        Visibility IView.Visibility
        {
            get
            {
                return Visibility;
            }

            set
            {
                Visibility = value;
            }
        }

        /// <summary>
        /// Gets and sets the view's horizontal alignment for the view.
        /// </summary>
        HorizontalAlignment IView.HorizontalAlignment
        {
            get
            {
                return HorizontalAlignment;
            }

            set
            {
                HorizontalAlignment = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the view's vertical alignment.
        /// </summary>
        VerticalAlignment IView.VerticalAlignment
        {
            get
            {
                return VerticalAlignment;
            }

            set
            {
                VerticalAlignment = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the view's margin.
        /// </summary>
        Thickness IView.Margin
        {
            get
            {
                return Margin;
            }

            set
            {
                Margin = value;
            }
        }
        
        /// <summary>
        /// Occurs when mouse button is pressed.
        /// </summary>
        event MouseButtonEventHandler IView.MouseDown
        {
            // Mouse handlers attach to the control's routed events, so clicks on child elements
            // also reach them unless a child marks them handled.
            add
            {
                MouseDown += value;
            }

            remove
            {
                MouseDown -= value;
            }
        }

        /// <summary>
        /// Occurs when mouse button is released.
        /// </summary>
        event MouseButtonEventHandler IView.MouseUp
        {
            add
            {
                MouseUp += value;
            }

            remove
            {
                MouseUp -= value;
            }
        }
        
        /// <summary>
        /// Occurs whenever the value of the IsVisible property changes.
        /// </summary>
        event DependencyPropertyChangedEventHandler IView.IsVisibleChanged
        {
            // Unsubscribe through remove with the same delegate to avoid keeping the view alive.
            add
            {
                IsVisibleChanged += value;
            }

            remove
            {
                IsVisibleChanged -= value;
            }
        }
        #endregion
    }
}
