/*
 * Code-behind that only builds the control's XAML content when constructed.
 */
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using System.Windows.Controls;

namespace ELBELIA.Alta.Views {
	public partial class NewMapRangeRowSetupToolbox  {
		public NewMapRangeRowSetupToolbox()
		{
			this.InitializeComponent();
		}
	}
}
