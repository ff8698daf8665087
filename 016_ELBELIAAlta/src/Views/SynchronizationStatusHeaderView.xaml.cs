/*
 * Code-behind for a plain user control whose constructor only loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace ELBELIA.Alta.Views
{
	/// <summary>
	/// Interaction logic for SynchronizationStatusHeaderView.xaml
	/// </summary>
	public partial class SynchronizationStatusHeaderView : UserControl
	{
		public SynchronizationStatusHeaderView()
		{
			this.InitializeComponent();
		}
	}
}
