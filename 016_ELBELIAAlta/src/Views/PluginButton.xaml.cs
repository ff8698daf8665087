/*
 * Defines the dependency properties of a control that shows a plugin, and keeps two pairs of them
 * in step through one shared change callback. Setting ViewModel copies the new value into
 * DataContext, so bindings in the markup resolve against the plugin view model. Setting
 * PressedBorderBrush to a solid colour derives a semi-transparent PressedFill tint from it.
 * Registered defaults do not run a change callback, so PressedFill keeps its own default until
 * PressedBorderBrush is actually set.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ELBELIA.Alta.ViewModels;
using DorneBex.Wpf;

namespace ELBELIA.Alta.Views
{
  public partial class PluginButton
  {
    /// <summary>
    /// Registered with the shared callback, so each change is mirrored into DataContext, and a null
    /// view model clears DataContext too.
    /// </summary>
    public static readonly DependencyProperty ViewModelProperty
      = DependencyProperty.Register(nameof(ViewModel), typeof(PluginViewModel), typeof(PluginButton),
                                   new PropertyMetadata(default, PropertyChangedCallback));

    /// <summary>
    /// This default lives in metadata and never reaches the callback, so no fill is derived from
    /// it.
    /// </summary>
    public static readonly DependencyProperty PressedBorderBrushProperty
      = DependencyProperty.Register(nameof(PressedBorderBrush), typeof(Brush), typeof(PluginButton),
                                   new PropertyMetadata(new SolidColorBrush(ColorExtensions.GetColorFromHexString("#D7DF23")),
                                                        PropertyChangedCallback));

    public static readonly DependencyProperty CommandProperty
      = DependencyProperty.Register(nameof(Command), typeof(ICommand), typeof(PluginButton));

    public static readonly DependencyProperty ImageHeightProperty
      = DependencyProperty.Register(nameof(ImageHeight), typeof(GridLength), typeof(PluginButton),
                                   new PropertyMetadata(new GridLength(1, GridUnitType.Star)));

    public static readonly DependencyProperty MaxImageHeightProperty
      = DependencyProperty.Register(nameof(MaxImageHeight), typeof(int), typeof(PluginButton),
                                   new PropertyMetadata(int.MaxValue));

    /// <summary>
    /// Replaced through SetValue by OnPressedBorderBrushChanged whenever a solid border brush is
    /// assigned.
    /// </summary>
    public static readonly DependencyProperty PressedFillProperty
      = DependencyProperty.Register(nameof(PressedFill), typeof(Brush), typeof(PluginButton),
                                   new PropertyMetadata(new SolidColorBrush(ColorExtensions.GetColorFromHexString("#AFF5FFE0"))));

    public PluginButton() { InitializeComponent(); }

    public ICommand Command
    {
      get => (ICommand)GetValue(CommandProperty);
      set => SetValue(CommandProperty, value);
    }

    public GridLength ImageHeight
    {
      get => (GridLength)GetValue(ImageHeightProperty);
      set => SetValue(ImageHeightProperty, value);
    }

    public int MaxImageHeight
    {
      get => (int)GetValue(MaxImageHeightProperty);
      set => SetValue(MaxImageHeightProperty, value);
    }

    public Brush PressedBorderBrush
    {
      get => (Brush)GetValue(PressedBorderBrushProperty);
      set => SetValue(PressedBorderBrushProperty, value);
    }

    public Brush PressedFill
    {
      get => (Brush)GetValue(PressedFillProperty);
      set => SetValue(PressedFillProperty, value);
    }

    public PluginViewModel ViewModel
    {
      get => (PluginViewModel)GetValue(ViewModelProperty);
      set => SetValue(ViewModelProperty, value);
    }

    /// <summary>
    /// Shared by two properties. It tests args.Property to see which one changed, and the two tests
    /// are independent.
    /// </summary>
    private static void PropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
    {
      var control = (PluginButton)dependencyObject;

      if (args.Property == PressedBorderBrushProperty)
        control.OnPressedBorderBrushChanged(args.NewValue as Brush);

      if (args.Property == ViewModelProperty)
        control.SetValue(DataContextProperty, args.NewValue);
    }

    /// <summary>
    /// A null or non-solid brush falls through and leaves PressedFill unchanged.
    /// </summary>
    private void OnPressedBorderBrushChanged(Brush newValue)
    {
      if (newValue is SolidColorBrush brush)
      {
        // Each channel is scaled up and capped at 255, and the byte cast truncates: R=200 gives
        // 227.9, stored as 227. B=40 gives 256, capped to 255.
        var r = brush.Color.R * 1.1395348f;
        if (r > 255) r = 255;

        var g = brush.Color.G * 1.1434977f;
        if (g > 255) g = 255;

        var b = brush.Color.B * 6.4f;
        if (b > 255) b = 255;

        var tint = new Color { A = 200, R = (byte)r, G = (byte)g, B = (byte)b };
        var fill  = PressedFill as SolidColorBrush;
        // Comparing colours first avoids replacing the fill with an equal brush, which would raise
        // another property change.
        if (fill is null || fill.Color != tint)
          SetValue(PressedFillProperty, new SolidColorBrush(tint));
      }
    }
  }
}
