/*
 * Code-behind for a gradient button whose label text and corner radius are dependency properties,
 * so XAML can bind, style or animate them.
 */
using System.Windows;

namespace ELBELIA.Alta.Views;

public partial class LargeGradientButton
{
    public string Text
    {
        // Text defaults to null, so this cast yields null until a value is set.
        get { return (string)GetValue( TextProperty ); }
        set { SetValue( TextProperty, value ); }
    }

    // Using a DependencyProperty as the backing store for TextProperty.  This enables animation, styling, binding, etc...
    public static readonly DependencyProperty TextProperty =
        DependencyProperty.Register( "Text", typeof( string ), typeof( LargeGradientButton ),
            new PropertyMetadata( null ) );

    /// <summary>
    /// Defaults to a uniform radius of 8 on every corner and can be set from XAML or through
    /// SetValue.
    /// </summary>
    public static readonly DependencyProperty CornerRadiusProperty =
        DependencyProperty.Register( "CornerRadius", typeof( CornerRadius ), typeof( LargeGradientButton ),
            new PropertyMetadata( new CornerRadius( 8 ) ) );

    public LargeGradientButton()
    {
        InitializeComponent();
    }
}
