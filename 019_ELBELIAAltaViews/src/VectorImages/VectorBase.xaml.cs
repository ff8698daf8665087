/*
 * Vector control that exposes StrokeThickness (default 0) and Data, a Geometry that defaults to
 * null, as dependency properties so markup can bind or style them. Both CLR properties only
 * forward to GetValue and SetValue.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ELBELIA.Alta.Views.VectorImages
{
    public partial class VectorBase : UserControl
    {
        public VectorBase()
        {
            InitializeComponent();
        }

        public static DependencyProperty StrokeThicknessProperty = DependencyProperty.Register("StrokeThickness", typeof(double), typeof(VectorBase), new PropertyMetadata(default(double)));

        public double StrokeThickness
        {
            get => (double) GetValue(StrokeThicknessProperty);
            set => SetValue(StrokeThicknessProperty, value);
        }

        /// <summary>
        /// The registered name must stay "Data" to match the wrapper, since XAML and bindings find
        /// the property by its registered name.
        /// </summary>
        public static DependencyProperty DataProperty = DependencyProperty.Register("Data", typeof(Geometry), typeof(VectorBase), new PropertyMetadata(default(Geometry)));

        public Geometry Data
        {
            get => (Geometry) GetValue(DataProperty);
            set => SetValue(DataProperty, value);
        }
    }
}
