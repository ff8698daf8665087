using System.Windows.Controls;

namespace ELBELIA.Alta.Views.Controls
{
	/// <summary>
	/// Interaction logic for CloseButton.xaml
	/// </summary>
	public partial class CloseButton : Button
	{
		/// <summary>
		/// Appearance comes from CloseButton.xaml.
		/// </summary>
		public CloseButton()
		{
			InitializeComponent();
		}
	}
}
