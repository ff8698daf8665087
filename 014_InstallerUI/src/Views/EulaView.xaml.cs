/*
 * Shows the license agreement screen; assigning ViewModel stores an EulaViewModel in a dependency
 * property and makes it the DataContext that the XAML bindings use.
 */
using System.Windows;
using ELBELIA.Alta.Views;
using InstallerUI.ViewModels;

namespace InstallerUI.Views
{
    /// <summary>
    /// Interaction logic for EulaView.xaml
    /// </summary>
    public partial class EulaView : IView
    {
        public static readonly DependencyProperty ViewModelProperty =
           DependencyProperty.Register("ViewModel",
               typeof(EulaViewModel),
               typeof(EulaView),
               new PropertyMetadata(null));

        public EulaView()
        {
            InitializeComponent();
        }

        public EulaViewModel ViewModel
        {
            get { return (EulaViewModel)GetValue(ViewModelProperty); }
            set
            {
                SetValue(ViewModelProperty, value);
                // Only this CLR setter updates DataContext; a binding or SetValue on
                // ViewModelProperty leaves it unchanged.
                DataContext = value;
            }
        }
    }
}
