/*
 * Defines a button control with a bindable CornerRadius and a fixed dark gray border colour that
 * is applied when the control is constructed.
 */
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Media;
using Application = System.Windows.Application;
using CornerRadius = System.Windows.CornerRadius;
using DependencyProperty = System.Windows.DependencyProperty;
using DependencyPropertyChangedEventArgs = System.Windows.DependencyPropertyChangedEventArgs;
using PropertyMetadata = System.Windows.PropertyMetadata;
using UserControl = System.Windows.Controls.UserControl;

namespace ELBELIA.ServiceApp.Views.Controls
{
    /// <summary>
    /// Interaction logic for GrayButton.xaml
    /// </summary>
    public partial class GrayButton
    {
        /// <summary>
        /// Defaults to a CornerRadius of zero on all four corners.
        /// </summary>
        public static DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(GrayButton), new PropertyMetadata(new CornerRadius()));

        public CornerRadius CornerRadius
        {
            get
            {
                return (CornerRadius)GetValue(CornerRadiusProperty);
            }
            set
            {
                SetValue(CornerRadiusProperty, value);
            }
        }

        [Localizable(false)]
        public GrayButton()
        {
            InitializeComponent();

            // ConvertFromString returns an object, so the result is null-checked and cast before
            // the brush is built; assigned after InitializeComponent, it becomes a local value,
            // which outranks style setters.
            var c = ColorConverter.ConvertFromString("#464748");
            if (c is not null)
            {
                BorderBrush = new SolidColorBrush((Color)c);
            }
        }
    }
}
