/*
 * Code-behind for a control that only loads its XAML on construction.
 */
using System.CodeDom.Compiler;
using System.Windows.Controls;
using System.Runtime.CompilerServices;

namespace ELBELIA.Alta.Views {
	public partial class MapToolboxView
	{  
		public MapToolboxView()
		{
			this.InitializeComponent();
		}
	}
}
