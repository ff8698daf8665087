/*
 * A WPF pixel-shader effect: the shader reads the element from sampler register 0 and a tiled
 * noise image from register 1, and the Ratio property feeds shader constant register 0. The
 * constructor loads the shader, builds the noise brush and assigns it to RandomInput, then pushes
 * all three property values to the shader so it starts with them.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;

namespace ELBELIA.PluginManager.Styles
{
  public class NoiseEffect : ShaderEffect
  {
    public static readonly DependencyProperty InputProperty = RegisterPixelShaderSamplerProperty("Input",
      typeof(NoiseEffect), 0);

    public static readonly DependencyProperty RandomInputProperty = RegisterPixelShaderSamplerProperty(
      "RandomInput", typeof(NoiseEffect), 1);

    public static readonly DependencyProperty RatioProperty = DependencyProperty.Register("Ratio",
      typeof(double), typeof(NoiseEffect), new UIPropertyMetadata(0.5,
        PixelShaderConstantCallback(0)));

    public NoiseEffect()
    {
      var shader = new PixelShader();
      shader.UriSource = new Uri("/ScriptUpdateUtility;component/Noise.ps",UriKind.Relative);
      PixelShader = shader;

      var bitmapImage = new BitmapImage();
      bitmapImage.BeginInit();
      bitmapImage.UriSource =
        new Uri("pack://application:,,,/Images/noise.png");
      bitmapImage.EndInit();

      // With an absolute 600 by 600 viewport, the noise image repeats every 600 units instead of
      // stretching to the element's size.
      var brush = new ImageBrush(bitmapImage) {TileMode = TileMode.Tile, Viewport = new Rect(0d, 0d, 600.0d, 600.0d), ViewportUnits = BrushMappingMode.Absolute};
      
      RandomInput = brush;
      // Pushes the current values, including defaults that never raised a change callback, into
      // the shader.
      UpdateShaderValue(InputProperty);
      UpdateShaderValue(RandomInputProperty);
      UpdateShaderValue(RatioProperty);
    }

    public Brush Input
    {
      get => (Brush)GetValue(InputProperty);

      set => SetValue(InputProperty, value);
    }

    public Brush RandomInput
    {
      get => (Brush)GetValue(RandomInputProperty);

      set => SetValue(RandomInputProperty, value);
    }

    public double Ratio
    {
      get => (double)GetValue(RatioProperty);

      set => SetValue(RatioProperty, value);
    }
  }
}
