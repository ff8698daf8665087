using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace ELBELIA.Alta.Styles
{
	/// <summary>
	/// Provides hooks for implicit styles used in the application.
	/// </summary>
	public partial class ImplicitStyles : ResourceDictionary, IComponentConnector
	{
		#region Constructors
		
		#endregion
	}
}
