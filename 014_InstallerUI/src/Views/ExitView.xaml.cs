/*
 * Shows the exit screen; setting ViewModel stores an ExitViewModel in a dependency property and
 * also assigns it as DataContext for the XAML bindings.
 */
using System.Windows;
using ELBELIA.Alta.Views;
using InstallerUI.ViewModels;

namespace InstallerUI.Views
{
    /// <summary>
    /// Interaction logic for ExitView.xaml
    /// </summary>
    public partial class ExitView : IView
    {
        /// <summary>
        /// Registered with a null default, so ViewModel reads null until one is assigned.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty =
           DependencyProperty.Register("ViewModel",
               typeof(ExitViewModel),
               typeof(ExitView),
               new PropertyMetadata(null));

        public ExitView()
        {
            InitializeComponent();
        }

        public ExitViewModel ViewModel
        {
            get { return (ExitViewModel)GetValue(ViewModelProperty); }
            set
            {
                SetValue(ViewModelProperty, value);
                DataContext = value;
            }
        }
    }
}
