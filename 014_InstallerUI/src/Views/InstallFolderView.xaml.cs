/*
 * Shows the install folder screen; setting ViewModel stores an InstallFolderViewModel in a
 * dependency property and also assigns it as DataContext for the XAML bindings.
 */
using System.Windows;
using ELBELIA.Alta.Views;
using InstallerUI.ViewModels;

namespace InstallerUI.Views
{
    /// <summary>
    /// Interaction logic for InstallFolderView.xaml
    /// </summary>
    public partial class InstallFolderView : IView
    {
        public static readonly DependencyProperty ViewModelProperty =
           DependencyProperty.Register("ViewModel",
               typeof(InstallFolderViewModel),
               typeof(InstallFolderView),
               new PropertyMetadata(null));

        public InstallFolderView()
        {
            InitializeComponent();
        }

        public InstallFolderViewModel ViewModel
        {
            get { return (InstallFolderViewModel)GetValue(ViewModelProperty); }
            set
            {
                SetValue(ViewModelProperty, value);
                // Only this setter updates DataContext; assigning ViewModelProperty through a
                // binding or SetValue skips this step.
                DataContext = value;
            }
        }
    }
}
