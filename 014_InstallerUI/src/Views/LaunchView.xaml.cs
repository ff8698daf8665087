/*
 * Code-behind for the launch view, holding its LaunchViewModel in the ViewModel dependency
 * property.
 */
using System.Windows;
using System.Windows.Controls;
using ELBELIA.Alta.Views;
using InstallerUI.ViewModels;

namespace InstallerUI.Views
{
    /// <summary>
    /// Interaction logic for LaunchView.xaml
    /// </summary>
    public partial class LaunchView : UserControl, IView
    {
        public LaunchView()
        {
            InitializeComponent();
        }

        #region MVVM Support

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel",
            typeof(LaunchViewModel), typeof(LaunchView), new PropertyMetadata(default(LaunchViewModel)));
        
        public LaunchViewModel ViewModel
        {
            get { return (LaunchViewModel)GetValue(ViewModelProperty);}
            // Setting ViewModel from code also sets DataContext, but WPF bindings write the
            // dependency property without calling this setter, so they leave DataContext
            // unchanged.
            set
            {
                SetValue(ViewModelProperty, value);
                DataContext = value;
            }
        }

        
        #endregion
    }
}
