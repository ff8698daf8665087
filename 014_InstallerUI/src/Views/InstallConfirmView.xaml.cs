/*
 * Shows the install confirmation screen; the ViewModel property holds an
 * InstallConfirmationViewModel in a dependency property and, when set, also becomes the
 * DataContext the markup binds to.
 */
using System.Windows;
using ELBELIA.Alta.Views;
using InstallerUI.ViewModels;

namespace InstallerUI.Views
{
    /// <summary>
    /// Interaction logic for InstallConfirmView.xaml
    /// </summary>
    public partial class InstallConfirmView : IView
    {
        /// <summary>
        /// The null default means ViewModel reads null until a view model is assigned through the
        /// setter below.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty =
           DependencyProperty.Register("ViewModel",
               typeof(InstallConfirmationViewModel),
               typeof(InstallConfirmView),
               new PropertyMetadata(null));

        public InstallConfirmView()
        {
            InitializeComponent();
        }

        public InstallConfirmationViewModel ViewModel
        {
            get { return (InstallConfirmationViewModel)GetValue(ViewModelProperty); }
            set
            {
                SetValue(ViewModelProperty, value);
                DataContext = value;
            }
        }
    }
}
