using System.Windows;
using System.Windows.Controls;

namespace ELBELIA.Alta.Views
{
  /// <summary>
  /// Simple view to edit the name of a trait
  /// </summary>
  public partial class TraitEditView : UserControl
  {
    /// <summary>
    /// InitializeComponent loads the markup, which creates NameBox.
    /// </summary>
    public TraitEditView()
    {
      InitializeComponent();
    }
  }
}
