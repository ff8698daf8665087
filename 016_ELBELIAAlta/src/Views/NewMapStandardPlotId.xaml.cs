/*
 * Code-behind whose constructor only loads the control's XAML content, nothing else.
 */
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using System.Windows.Controls;

namespace ELBELIA.Alta.Views
{ 
	public partial class NewMapStandardPlotId 
	{
		public NewMapStandardPlotId()
		{
			this.InitializeComponent();
		}
	}
}
