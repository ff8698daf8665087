/*
 * Defines an element whose Title, Description, ImageSource, VerticalScrollBarVisibility and
 * MaxCardWidth are WPF dependency properties, so markup and bindings can set them and receive
 * change notification. Each CLR property only reads or writes its registered dependency property.
 * The IView members forward to the element's own properties and events.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace ELBELIA.Alta.Views.Setup
{
    public partial class SettingDescriptionView : IView
    {

        #region Dependency Properties

        /// <summary>
        /// The registered name must match the CLR wrapper's name, because XAML and bindings find
        /// the property by that string; the value stays null until something sets it.
        /// </summary>
        public static DependencyProperty DescriptionProperty =
            DependencyProperty.Register("Description", typeof(string), typeof(SettingDescriptionView), new PropertyMetadata(null));

        public static DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(SettingDescriptionView), new PropertyMetadata(null));

        public static DependencyProperty ImageSourceProperty =
            DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(SettingDescriptionView), new PropertyMetadata(null));

        /// <summary>
        /// Auto is the value read whenever nothing has set this property.
        /// </summary>
        public static DependencyProperty VerticalScrollBarVisibilityProperty =
            DependencyProperty.Register("VerticalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(SettingDescriptionView),
                new PropertyMetadata(ScrollBarVisibility.Auto));

        /// <summary>
        /// The default must be the int 500 and not 500.0, because WPF rejects a default whose type
        /// differs from the registered int type when the property is registered.
        /// </summary>
        public static readonly DependencyProperty MaxCardWidthProperty =
           DependencyProperty.Register("MaxCardWidth", typeof(int), typeof(SettingDescriptionView), new PropertyMetadata(500));

        #endregion

        public SettingDescriptionView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Bindings and markup set DescriptionProperty directly without calling this setter, so
        /// logic added here would not run for them.
        /// </summary>
        public string Description
        {
            get => (string)GetValue(DescriptionProperty);
            set => SetValue(DescriptionProperty, value);
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public ImageSource ImageSource
        {
            get => (ImageSource)GetValue(ImageSourceProperty);
            set => SetValue(ImageSourceProperty, value);
        }

        public ScrollBarVisibility VerticalScrollBarVisibility
        {
            // The cast is sound because SetValue rejects any value whose type does not match the
            // registered ScrollBarVisibility type.
            get => (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty);
            set => SetValue(VerticalScrollBarVisibilityProperty, value);
        }

        public int MaxCardWidth
        {
            get => (int)GetValue(MaxCardWidthProperty);
            set => SetValue(MaxCardWidthProperty, value);
        }

        #region Implementation of IView

        /// <summary>
        /// Explicit implementations are reached only through IView, and each forwards to the
        /// element's member of the same name.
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

        /// <summary>
        /// Read-only through IView because layout produces the value; it reads zero before the
        /// first layout pass.
        /// </summary>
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

        event System.Windows.Input.MouseButtonEventHandler IView.MouseDown
        {
            add => MouseDown += value;
            remove => MouseDown -= value;
        }

        event System.Windows.Input.MouseButtonEventHandler IView.MouseUp
        {
            add => MouseUp += value;
            remove => MouseUp -= value;
        }

        /// <summary>
        /// Forwards the same handler delegate, so detaching through IView removes what was attached
        /// through it.
        /// </summary>
        event DependencyPropertyChangedEventHandler IView.IsVisibleChanged
        {
            add => IsVisibleChanged += value;
            remove => IsVisibleChanged -= value;
        }

        #endregion
    }
}
