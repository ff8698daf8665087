/*
 * A WPF radio button that exposes image and background properties for its style: separate checked
 * and unchecked images and brushes, plus image visibility, effect and height. The Checked and
 * Unchecked handlers copy the matching brush into CurrentBackground, which a template can bind to
 * show the state. On Initialized the image is collapsed when neither image is set. Every property
 * is registered with AffectsRender, so changing any of them triggers a redraw.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace ELBELIA.Alta.Views.Controls
{
    public class ImageRadioButton : RadioButton
    {
        public static readonly DependencyProperty CheckedImageProperty;
        public static readonly DependencyProperty UncheckedImageProperty;
        public static readonly DependencyProperty CurrentBackgroundProperty;
        public static readonly DependencyProperty CheckedBackgroundProperty;
        public static readonly DependencyProperty UncheckedBackgroundProperty;
        public static readonly DependencyProperty ImageVisibilityProperty;
        public static readonly DependencyProperty ImageEffectProperty;
        public static readonly DependencyProperty ImageHeightProperty;

        /// <summary>
        /// Registers all dependency properties once per type; the public static fields are assigned
        /// only here.
        /// </summary>
        static ImageRadioButton()
        {
            CheckedImageProperty = DependencyProperty.Register("CheckedImage", typeof (ImageSource),
                typeof (ImageRadioButton),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
            UncheckedImageProperty = DependencyProperty.Register("UncheckedImage", typeof (ImageSource),
                typeof (ImageRadioButton),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
            CurrentBackgroundProperty = DependencyProperty.Register("CurrentBackground", typeof (Brush),
                typeof (ImageRadioButton),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
            CheckedBackgroundProperty = DependencyProperty.Register("CheckedBackground", typeof (Brush),
                typeof (ImageRadioButton),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
            UncheckedBackgroundProperty = DependencyProperty.Register("UncheckedBackground", typeof (Brush),
                typeof (ImageRadioButton),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
            // Images start visible; Initialized may collapse them.
            ImageVisibilityProperty = DependencyProperty.Register("ImageVisibility", typeof (Visibility),
                typeof (ImageRadioButton),
                new FrameworkPropertyMetadata(Visibility.Visible, FrameworkPropertyMetadataOptions.AffectsRender));
            ImageEffectProperty = DependencyProperty.Register("ImageEffect", typeof (Effect), typeof (ImageRadioButton),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
            // The NaN default leaves the height unset, which WPF layout treats as automatic
            // sizing.
            ImageHeightProperty = DependencyProperty.Register("ImageHeight", typeof (double), typeof (ImageRadioButton),
                new FrameworkPropertyMetadata(double.NaN, FrameworkPropertyMetadataOptions.AffectsRender));

            // Makes WPF look up a default style keyed to this type instead of the plain
            // RadioButton style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof (ImageRadioButton),
                new FrameworkPropertyMetadata(typeof (ImageRadioButton)));
        }

        public ImageRadioButton()
        {
            Checked += ImageRadioButtonChecked;
            Unchecked += ImageRadioButtonUnchecked;
            // Initialized fires once, so images assigned later do not change ImageVisibility.
            Initialized += ImageRadioButtonInitialized;
        }

        private void ImageRadioButtonInitialized(object sender, EventArgs e)
        {
            // For example, only CheckedImage set gives Visible; both images null gives Collapsed.
            if (CheckedImage == null && UncheckedImage == null)
            {
                ImageVisibility = Visibility.Collapsed;
            }
            else
            {
                ImageVisibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// CurrentBackground changes only on these toggle events, so before the first toggle it
        /// stays null unless set directly.
        /// </summary>
        private void ImageRadioButtonUnchecked(object sender, RoutedEventArgs e)
        {
            CurrentBackground = UncheckedBackground;
        }

        /// <summary>
        /// Changing CheckedBackground while already checked does not update CurrentBackground until
        /// the next toggle.
        /// </summary>
        private void ImageRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            CurrentBackground = CheckedBackground;
        }

        public Brush CheckedBackground
        {
            get { return (Brush) GetValue(CheckedBackgroundProperty); }
            set { SetValue(CheckedBackgroundProperty, value); }
        }

        public Brush UncheckedBackground
        {
            get { return (Brush) GetValue(UncheckedBackgroundProperty); }
            set { SetValue(UncheckedBackgroundProperty, value); }
        }

        public Visibility ImageVisibility
        {
            get { return (Visibility) GetValue(ImageVisibilityProperty); }
            set { SetValue(ImageVisibilityProperty, value); }
        }

        public Effect ImageEffect
        {
            get { return (Effect) GetValue(ImageEffectProperty); }
            set { SetValue(ImageEffectProperty, value); }
        }

        public double ImageHeight
        {
            get { return (double) GetValue(ImageHeightProperty); }
            set { SetValue(ImageHeightProperty, value); }
        }

        public ImageSource CheckedImage
        {
            get { return (ImageSource) GetValue(CheckedImageProperty); }
            set { SetValue(CheckedImageProperty, value); }
        }

        public ImageSource UncheckedImage
        {
            get { return (ImageSource) GetValue(UncheckedImageProperty); }
            set { SetValue(UncheckedImageProperty, value); }
        }

        public Brush CurrentBackground
        {
            get { return (Brush) GetValue(CurrentBackgroundProperty); }
            set { SetValue(CurrentBackgroundProperty, value); }
        }
    }
}
