/*
 * A WPF button whose content can be generated from a ButtonIcons value. Setting Icon or
 * DisabledContent runs one shared dependency-property callback. An Icon change rebuilds Content,
 * DisabledContent and PressedFill through three icon converters. The button also exposes styling
 * properties with defaults and a computed ShowDisabledContent flag, which is announced through
 * INotifyPropertyChanged whenever Icon, DisabledContent or IsEnabled changes, so bindings can read
 * it again.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ELBELIA.Alta.Views.Converters;

namespace ELBELIA.Alta.Views.Controls
{
    public partial class IconButton : Button, INotifyPropertyChanged
    {
        /// <summary>
        /// Registered with the shared callback so that every change re-announces
        /// ShowDisabledContent.
        /// </summary>
        public static readonly DependencyProperty DisabledContentProperty =
            DependencyProperty.Register("DisabledContent", typeof (object), typeof (IconButton),
                new PropertyMetadata(null, PropertyChangedCallback));

        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register("CornerRadius", typeof (double), typeof (IconButton),
                new PropertyMetadata(5D));

        public static readonly DependencyProperty MouseOverOpacityProperty =
            DependencyProperty.Register("MouseOverOpacity", typeof (double), typeof (IconButton),
                new PropertyMetadata(0.9));

        /// <summary>
        /// The default brush is created once when the type initializes and is shared by all
        /// buttons, while OnIconPropertyChanged assigns a fresh one from DefaultPressedFill.
        /// </summary>
        public static readonly DependencyProperty PressedFillProperty =
            DependencyProperty.Register("PressedFill", typeof (Brush), typeof (IconButton),
                new PropertyMetadata(DefaultPressedFill));

        /// <summary>
        /// The colour is parsed from an ARGB hex string once, when the type initializes.
        /// </summary>
        public static readonly DependencyProperty PressedBorderBrushProperty =
            DependencyProperty.Register("PressedBorderBrush", typeof (Brush), typeof (IconButton),
                new PropertyMetadata(new SolidColorBrush((Color) ColorConverter.ConvertFromString("#9AB2F13D"))));

        /// <summary>
        /// The default is None, meaning no generated content; changes go through the shared
        /// callback.
        /// </summary>
        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register("Icon", typeof (ButtonIcons), typeof (IconButton),
                new PropertyMetadata(ButtonIcons.None, PropertyChangedCallback));

        public static readonly DependencyProperty MouseOverBorderBrushProperty =
            DependencyProperty.Register("MouseOverBorderBrush", typeof (Brush), typeof (IconButton),
                new PropertyMetadata(Brushes.WhiteSmoke));

        public static readonly DependencyProperty DisabledOpacityProperty =
            DependencyProperty.Register("DisabledOpacity", typeof (double), typeof (IconButton),
                new PropertyMetadata(0.6));

        /// <summary>
        /// One converter of each kind per button; they are used only by OnIconPropertyChanged.
        /// </summary>
        private readonly DisabledButtonIconConverter _disabledIconConverter = new DisabledButtonIconConverter();
        private readonly EnabledButtonIconConverter _enabledButtonIconConverter = new EnabledButtonIconConverter();
        private readonly IconToFillConverter _fillConverter = new IconToFillConverter();

        public IconButton()
        {
            this.InitializeComponent();
            // IsEnabled has no callback of its own here, so this handler keeps ShowDisabledContent
            // notifications in step with enabling and disabling.
            IsEnabledChanged += OnEnabledChanged;
        }

        /// <summary>
        /// Returns a new brush on every call, so a reset gives each button its own instance.
        /// </summary>
        private static RadialGradientBrush DefaultPressedFill
        {
            get
            {
                return new RadialGradientBrush(new GradientStopCollection
                {
                    new GradientStop(Colors.Honeydew, 0.1),
                    new GradientStop((Color) ColorConverter.ConvertFromString("#AFF0FFF0"), 0.7),
                    new GradientStop(Colors.Transparent, 1.0D)
                });
            }
        }

        public object DisabledContent
        {
            get { return GetValue(DisabledContentProperty); }
            set { SetValue(DisabledContentProperty, value); }
        }

        public double CornerRadius
        {
            get { return (double) GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        public double MouseOverOpacity
        {
            get { return (double) GetValue(MouseOverOpacityProperty); }
            set { SetValue(MouseOverOpacityProperty, value); }
        }

        public Brush PressedFill
        {
            get { return (Brush) GetValue(PressedFillProperty); }
            set { SetValue(PressedFillProperty, value); }
        }

        public Brush PressedBorderBrush
        {
            get { return (Brush) GetValue(PressedBorderBrushProperty); }
            set { SetValue(PressedBorderBrushProperty, value); }
        }

        public ButtonIcons Icon
        {
            get { return (ButtonIcons) GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        public Brush MouseOverBorderBrush
        {
            get { return (Brush) GetValue(MouseOverBorderBrushProperty); }
            set { SetValue(MouseOverBorderBrushProperty, value); }
        }

        public double DisabledOpacity
        {
            get { return (double) GetValue(DisabledOpacityProperty); }
            set { SetValue(DisabledOpacityProperty, value); }
        }

        /// <summary>
        /// True only when no Icon is set, the button is disabled and DisabledContent is non-null;
        /// for example Icon None, IsEnabled false and DisabledContent "Off" gives true.
        /// </summary>
        public bool ShowDisabledContent
        {
            get
            {
                if (Icon != ButtonIcons.None)
                {
                    return false;
                }
                return !IsEnabled && DisabledContent != null;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Dispatches on the property that changed; objects that are not an IconButton are ignored.
        /// </summary>
        private static void PropertyChangedCallback(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs args)
        {
            IconButton btn = dependencyObject as IconButton;
            if (btn != null)
            {
                if (args.Property == IconProperty)
                {
                    btn.OnIconPropertyChanged();
                }
                else if (args.Property == DisabledContentProperty)
                {
                    btn.NotifyShowDisabledContentChanged();
                }
            }
        }

        /// <summary>
        /// A ButtonIcons value placed directly in Content takes priority over Icon. After one pass
        /// Content holds a Viewbox, so later changes fall back to Icon.
        /// </summary>
        private void OnIconPropertyChanged()
        {
            ButtonIcons i;
            if (Content is ButtonIcons)
            {
                i = (ButtonIcons) Content;
            }
            else
            {
                i = Icon;
            }
            // Resets the generated content. Setting DisabledContent runs the callback, which
            // announces ShowDisabledContent when the value actually changes.
            if (i == ButtonIcons.None)
            {
                SetValue(ContentProperty, ContentProperty.DefaultMetadata.DefaultValue);
                SetValue(DisabledContentProperty, DisabledContentProperty.DefaultMetadata.DefaultValue);
                SetValue(PressedFillProperty, DefaultPressedFill);
                return;
            }
            // Each converter result is wrapped in a Viewbox so the icon scales to the button; a
            // null result leaves an empty Viewbox.
            SetValue(ContentProperty,
                new Viewbox
                {
                    Child = (UIElement) _enabledButtonIconConverter.Convert(i, null, null, null)
                }
            );
            SetValue(DisabledContentProperty,
                new Viewbox
                {
                    Child = (UIElement) _disabledIconConverter.Convert(i, null, null, null)
                }
            );
            SetValue(PressedFillProperty, _fillConverter.Convert(i, null, null, null));
            // Called explicitly because replacing DisabledContent alone may leave
            // ShowDisabledContent unchanged but stale to bindings.
            NotifyShowDisabledContentChanged();
        }

        private void OnEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            NotifyShowDisabledContentChanged();
        }

        private void NotifyShowDisabledContentChanged()
        {
            OnPropertyChanged("ShowDisabledContent");
        }

        /// <summary>
        /// The handler is copied to a local so that an unsubscribe between the null check and the
        /// call cannot leave a null delegate.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
