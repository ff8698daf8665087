/*
 * Code-behind for a user control that only loads its XAML markup.
 */
using System.Windows.Controls;

namespace ELBELIA.ServiceApp.Views.Controls
{
	public partial class BoolInputView : UserControl
	{
		public BoolInputView()
		{
			InitializeComponent();
		}
	}
}
