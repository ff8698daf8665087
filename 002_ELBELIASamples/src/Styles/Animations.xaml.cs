using System.Windows;

namespace ELBELIA.Samples.Styles
{
    /// <summary>
    /// Interaction logic for Animations.xaml
    /// </summary>
    public partial class Animations : ResourceDictionary
    {
        /// <summary>
        /// Loads the resource dictionary from its XAML.
        /// </summary>
        public Animations()
        {
            InitializeComponent();
        }


    }
}
