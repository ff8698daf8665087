/*
 * Vector icon control exposing StrokeThickness as a dependency property, default 0, so markup can
 * set, bind or style it. The CLR property only forwards to GetValue and SetValue.
 */
using System.Windows;
using System.Windows.Controls;

namespace ELBELIA.Alta.Views.VectorImages
{
    public partial class Weight : UserControl
    {
        public Weight()
        {
            InitializeComponent();
        }

        public static DependencyProperty StrokeThicknessProperty = DependencyProperty.Register("StrokeThickness", typeof(double), typeof(Weight), new PropertyMetadata(default(double)));

        public double StrokeThickness
        {
            get => (double) GetValue(StrokeThicknessProperty);
            set => SetValue(StrokeThicknessProperty, value);
        }
    }
}
