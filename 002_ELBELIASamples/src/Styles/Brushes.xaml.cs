using System.Windows;

namespace ELBELIA.Samples.Styles
{
    /// <summary>
    /// Interaction logic for Brushes.xaml
    /// </summary>
    public partial class Brushes : ResourceDictionary
    {
        /// <summary>
        /// Loads the resource dictionary from its XAML.
        /// </summary>
        public Brushes()
        {
            InitializeComponent();
        }
    }
}
