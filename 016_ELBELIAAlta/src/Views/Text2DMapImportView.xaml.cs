/*
 * Code-behind for the Text2DMapImportView, tied to Text2DMapImportViewModel, which stores its view
 * model in DataContext.
 */
using DorneBex.Core;
using ELBELIA.Alta.ViewModels;


namespace ELBELIA.Alta.Views;

/// <summary>
/// Interaction logic for Text2DMapImportView.xaml
/// </summary>
[AutoView(typeof(Text2DMapImportViewModel))]
public partial class Text2DMapImportView : DorneBex.Mvvm.IView
{
	public Text2DMapImportView() : base()
	{
		InitializeComponent();
	}

	/// <summary>
	/// This is null when DataContext is unset or holds an object that is not an IViewModel.
	/// </summary>
	public DorneBex.Mvvm.ViewModel.IViewModel? ViewModel => DataContext as DorneBex.Mvvm.ViewModel.IViewModel;

	/// <summary>
	/// ViewModel reads back the same DataContext value that this sets.
	/// </summary>
	public void BindViewModel(DorneBex.Mvvm.ViewModel.IViewModel? viewModel) => DataContext = viewModel;
}
