/*
 * Code-behind for the progress view, exposing its InstallProgressViewModel as a dependency
 * property named ViewModel.
 */
using ELBELIA.Alta.Views;
using InstallerUI.ViewModels;
using System.Windows;
using System.Windows.Controls;
using InstallerUI.Messaging;

namespace InstallerUI.Views
{
    /// <summary>
    /// Interaction logic for InstallProgressView.xaml
    /// </summary>
    public partial class InstallProgressView : UserControl, IView
    {
        public InstallProgressView()
        {
            InitializeComponent();
        }

        #region MVVM Support

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel",
            typeof(InstallProgressViewModel), typeof(InstallProgressView), new PropertyMetadata(default(InstallProgressViewModel)));
        
        public InstallProgressViewModel ViewModel
        {
            get { return (InstallProgressViewModel)GetValue(ViewModelProperty);}
            // Assigning through this setter also makes the view model the DataContext, so XAML
            // bindings resolve against it. A binding or style that sets ViewModelProperty directly
            // bypasses this setter and leaves DataContext unchanged.
            set
            {
                SetValue(ViewModelProperty, value);
                DataContext = value;
            }
        }

        
        #endregion
    }
}
