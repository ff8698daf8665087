/*
 * WPF user control that adds a StrokeThickness dependency property with a default of 0, wrapped by
 * a CLR property so XAML, bindings and code can set it.
 */
using System.Windows;
using System.Windows.Controls;

namespace ELBELIA.Alta.Views.VectorImages
{
  public partial class About : UserControl
  {
    /// <summary>
    /// The cast to double matters: WPF rejects a default value whose type differs from the
    /// registered type, and a bare 0 would box as int.
    /// </summary>
    public static DependencyProperty StrokeThicknessProperty = DependencyProperty.Register("StrokeThickness",
      typeof (double), typeof (About), new PropertyMetadata((double) 0));

    public About()
    {
      InitializeComponent();
    }

    public double StrokeThickness
    {
      get { return (double) GetValue(StrokeThicknessProperty); }
      set { SetValue(StrokeThicknessProperty, value); }
    }
  }
}
