using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace ELBELIA.Alta.Styles
{
	/// <summary>
	/// Interaction logic for SharedStyles.xaml
	/// </summary>
	public partial class SharedStyles : ResourceDictionary
	{
		#region Constructors
		#endregion
	}
}
