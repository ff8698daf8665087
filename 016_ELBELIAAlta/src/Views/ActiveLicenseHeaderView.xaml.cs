using System.Windows.Controls;

namespace ELBELIA.Alta.Views
{
	/// <summary>
	/// Interaction logic for ActiveLicenseHeaderView.xaml
	/// </summary>
	public partial class ActiveLicenseHeaderView : UserControl
	{
		#region Constructors

		/// <summary>
		/// Default Constructor
		/// </summary>
		public ActiveLicenseHeaderView()
		{
			// Loads the markup for this control; named elements in the XAML are not set until this
			// runs.
			InitializeComponent();
		}

		#endregion
	}
}
