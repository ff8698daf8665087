using DorneBex.Core;
using ELBELIA.Alta.ViewModels;

namespace ELBELIA.Alta.Views;

/// <summary>
/// Interaction logic for TraitSelectionView.xaml
/// </summary>
[AutoView(typeof(TraitSelectionViewModel))]
public partial class TraitSelectionView
{
	public TraitSelectionView() : base()
	{
		// Builds the element tree declared in the XAML for trait selection.
		InitializeComponent();
	}
}
