/*
 * Hosts the map trait editor lightbox and adds a text-input filter that lets only culture-specific
 * decimal numbers into a text box. OnDecimalTextInput finds the target text box from the sender
 * and accepts any composed text that parses as a double on its own. Otherwise it applies the
 * decimal-separator rules and marks the event handled to reject the characters. The remaining
 * members implement IView explicitly by forwarding each property and event to the one the control
 * inherits, so interface callers see the live control state.
 */
namespace ELBELIA.Alta.Views
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    ///     Interaction logic for the map trait editor lightbox view.
    /// </summary>
    public partial class MapTraitEditorLightbox : UserControl, IView
    {
        #region Constructs
        /// <summary>
        /// Initializes a new instance of the <see cref="MapTraitEditorLightbox"/> class.
        /// </summary>
        public MapTraitEditorLightbox()
        {
            // Builds the control tree from its XAML; named elements are unavailable until it
            // returns.
            InitializeComponent();
        }
        #endregion

        #region Implementation of IView
        /// <summary>
        /// Called when on decimal text input.
        /// </summary>
        /// <remarks>
        /// Restrict what can be entered to control to just numeric
        /// decimal values entered in the current culture that are valid.
        /// </remarks>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        public void OnDecimalTextInput(object sender, TextCompositionEventArgs e)
        {
            // The sender is either the text box itself or a content control wrapping one. For any
            // other sender, or a wrapper whose content is not a text box, the input passes through
            // unfiltered.
            TextBox textBox = sender as TextBox;
            if (textBox == null)
            {
                ContentControl control = sender as ContentControl;
                if (control != null)
                {
                    textBox = control.Content as TextBox;
                }

                if (textBox == null)
                {
                    return;
                }
            }

            // Only whether parsing succeeds matters here; the parsed value itself is discarded.
            double  result;
            // Only the newly composed text is tested, not the box contents it would produce.
            // Typing 7 passes, while a lone minus sign or a letter fails here and falls into the
            // separator checks below.
            if (double.TryParse(e.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out result) == false)
            {
                var separator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
                if (e.Text == separator)
                {
                    // A lone separator is accepted only when the box holds no separator yet,
                    // whatever the caret position or selection; a second one is rejected.
                    if (string.IsNullOrEmpty(textBox.Text) || !textBox.Text.Contains(separator))
                    {
                        return;
                    }

                    e.Handled = true;
                }
                else if (e.Text.EndsWith(separator))
                {
                    // Removing every separator and comparing lengths detects more than one
                    // separator. For 1.2. with a dot separator, the stripped text 12 plus one
                    // separator gives 3, not 4, so the input is rejected.
                    string subText = e.Text.Replace(separator, string.Empty);
                    if (subText.Length + separator.Length != e.Text.Length)
                    {
                        e.Handled = true;
                    }

                    // The characters before the trailing separator must still parse by themselves,
                    // so text such as a. is rejected.
                    if (double.TryParse(subText, NumberStyles.Float, CultureInfo.CurrentCulture, out result) == false)
                    {
                        e.Handled = true;
                    }                                      
                }
                else
                {
                    // Anything that neither parses nor ends in the separator is rejected.
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// As an explicit interface member, this.DataContext binds to the inherited property, so
        /// this forwards rather than calling itself.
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
        /// Handlers added or removed here attach directly to the control's IsVisibleChanged event,
        /// so removal needs the same delegate instance that was used when adding.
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
