using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Markup;

namespace ELBELIA.Alta.Styles
{
	/// <summary>
	/// Interaction logic for RadioButton.xaml
	/// </summary>
	public partial class RadioButton : ResourceDictionary
	{
		#region Constructors
		#endregion
	}
}
