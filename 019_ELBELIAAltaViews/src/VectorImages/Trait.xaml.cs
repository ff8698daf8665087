/*
 * Vector icon control whose only code-behind state is StrokeThickness, a dependency property that
 * defaults to 0 and can be bound or styled from markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace ELBELIA.Alta.Views.VectorImages
{
    public partial class Trait : UserControl
    {
        public Trait()
        {
            InitializeComponent();
        }

        public static DependencyProperty StrokeThicknessProperty = DependencyProperty.Register("StrokeThickness", typeof(double), typeof(Trait), new PropertyMetadata(default(double)));

        public double StrokeThickness
        {
            get => (double) GetValue(StrokeThicknessProperty);
            set => SetValue(StrokeThicknessProperty, value);
        }
    }
}
