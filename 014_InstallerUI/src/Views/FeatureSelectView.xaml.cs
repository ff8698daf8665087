/*
 * Shows the feature selection screen; setting ViewModel stores a FeatureSelectViewModel in a
 * dependency property and also makes it the DataContext, so the markup binds to it.
 */
using System.Windows;
using ELBELIA.Alta.Views;
using InstallerUI.ViewModels;

namespace InstallerUI.Views
{
    /// <summary>
    /// Interaction logic for FeatureSelectView.xaml
    /// </summary>
    public partial class FeatureSelectView : IView
    {
        public static readonly DependencyProperty ViewModelProperty =
           DependencyProperty.Register("ViewModel",
               typeof(FeatureSelectViewModel),
               typeof(FeatureSelectView),
               new PropertyMetadata(null));

        public FeatureSelectView()
        {
            InitializeComponent();
        }

        public FeatureSelectViewModel ViewModel
        {
            get { return (FeatureSelectViewModel)GetValue(ViewModelProperty); }
            set
            {
                SetValue(ViewModelProperty, value);
                // DataContext follows only assignments made through this setter, not bindings or
                // SetValue calls on ViewModelProperty.
                DataContext = value;
            }
        }
    }
}
