using System.Windows;
using System.Windows.Controls;

namespace ELBELIA.Alta.Views.VectorImages
{
    /// <summary>
    /// Interaction logic for TestWeight.xaml
    /// </summary>
    public partial class TestWeight : UserControl
    {
        // Using a DependencyProperty as the backing store for StrokeThickness.  This enables animation, styling, binding, etc...
        public static DependencyProperty StrokeThicknessProperty =
            DependencyProperty.Register("StrokeThickness", typeof(double), typeof(TestWeight), new PropertyMetadata((double)0));

        public TestWeight()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Defaults to 0 until set. Bindings, styles and animations call SetValue directly and skip
        /// this wrapper, so logic added here will not always run.
        /// </summary>
        public double StrokeThickness
        {
            get
            {
                return (double)this.GetValue(StrokeThicknessProperty);
            }

            set
            {
                this.SetValue(StrokeThicknessProperty, value);
            }
        }
    }
}
