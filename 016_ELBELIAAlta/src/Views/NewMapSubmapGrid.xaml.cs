/*
 * Code-behind for a control that only loads its XAML on construction.
 */
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using System.Windows.Controls;

namespace ELBELIA.Alta.Views
{
	public partial class NewMapSubmapGrid
	{
		public NewMapSubmapGrid()
		{
			this.InitializeComponent();
		}
	}
}
