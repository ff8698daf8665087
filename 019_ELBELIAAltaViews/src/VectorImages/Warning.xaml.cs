/*
 * Warning icon control that flips its IsToggled dependency property on every mouse-up and starts
 * with a yellow foreground and a black border. It implements IView explicitly, each member
 * forwarding to the inherited WPF property or event of the same name. Code holding an IView
 * therefore reads and changes this control's real state.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ELBELIA.Alta.Views.VectorImages
{
    public partial class Warning : UserControl, IView
    {
        /// <summary>
        /// Defaults to false. Because it is a dependency property, bindings see each toggle.
        /// </summary>
        public static DependencyProperty IsToggledProperty = DependencyProperty.Register("IsToggled", typeof(bool), typeof(Warning), new PropertyMetadata(false));

        public Warning()
        {
            InitializeComponent();

            // A release of any mouse button flips the state, so two clicks return it to false.
            MouseUp += OnMouseUp;
            // These are local values, which take precedence over style setters. Attributes set on
            // an instance in markup are applied after the constructor and still replace them.
            Foreground = Brushes.Yellow;
            BorderBrush = Brushes.Black;
        }

        public bool IsToggled
        {
            get => (bool) GetValue(IsToggledProperty);
            set => SetValue(IsToggledProperty, value);
        }

        void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            IsToggled = !IsToggled;
        }

        /// <summary>
        /// Explicit implementations are reachable only through an IView reference and add no state
        /// of their own.
        /// </summary>
        object IView.DataContext
        {
            get => DataContext;
            set => DataContext = value;
        }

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

        event MouseButtonEventHandler IView.MouseDown
        {
            add => MouseDown += value;
            remove => MouseDown -= value;
        }
        /// <summary>
        /// Handlers added here join the same MouseUp event as OnMouseUp, so they run alongside the
        /// toggle.
        /// </summary>
        event MouseButtonEventHandler IView.MouseUp
        {
            add => MouseUp += value;
            remove => MouseUp -= value;
        }
        event DependencyPropertyChangedEventHandler IView.IsVisibleChanged
        {
            add => IsVisibleChanged += value;
            remove => IsVisibleChanged -= value;
        }
    }
}
