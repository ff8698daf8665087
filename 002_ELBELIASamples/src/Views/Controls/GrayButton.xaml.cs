/*
 * A Button subclass that adds a CornerRadius dependency property, whose default is zero on every
 * corner. Once its XAML is loaded, it gives itself a fixed dark gray border brush parsed from a
 * hex string.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ELBELIA.Samples.Views.Controls
{
    /// <summary>
    /// Interaction logic for GrayButton.xaml
    /// </summary>
    public partial class GrayButton : Button
    {
        public static DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register( "CornerRadius", typeof( CornerRadius ), typeof( GrayButton ), new PropertyMetadata( default( CornerRadius ) ) );

        [Localizable( false )]
        public GrayButton()
        {
            InitializeComponent();

            // ConvertFromString returns object, so the result is null-checked and cast before the
            // brush is built; being set after InitializeComponent, BorderBrush becomes a local
            // value that outranks style setters.
            object color = ColorConverter.ConvertFromString( "#464748") ;

            if ( color != null )
            {
                BorderBrush = new SolidColorBrush( ( Color )color );
            }

        }

        public CornerRadius CornerRadius
        {
            get { return ( CornerRadius )GetValue( CornerRadiusProperty ); }
            set { SetValue( CornerRadiusProperty, value ); }
        }
    }
}
