using System;
using DorneBex.Mvvm.ViewModel;
using ELBELIA.Alta.ViewModels;

namespace ELBELIA.Alta.Views;

/// <summary>
/// The view members the view generator writes for an [AutoView] view that declares none: the bound
/// view model and the bind hooks the view implements.
/// </summary>
public partial class TraitSelectionView : DorneBex.Mvvm.IView<TraitSelectionViewModel>
{
	private TraitSelectionViewModel? _boundViewModel;

	public TraitSelectionViewModel? ViewModel => _boundViewModel ?? (Dispatcher.CheckAccess() ? DataContext as TraitSelectionViewModel : Dispatcher.Invoke(() => DataContext as TraitSelectionViewModel));

	IViewModel? DorneBex.Mvvm.IView.ViewModel => ViewModel;

	public void BindViewModel(TraitSelectionViewModel? viewModel)
	{
		// DataContext can only be set on the dispatcher thread; the caller waits for the bind.
		if (!Dispatcher.CheckAccess())
		{
			Dispatcher.Invoke(() => BindViewModel(viewModel));
			return;
		}

		if (_boundViewModel is not null)
		{
			OnViewModelUnbound(_boundViewModel);
		}

		_boundViewModel = viewModel;
		DataContext = viewModel;
		if (viewModel is not null)
		{
			OnViewModelBound(viewModel);
		}
	}

	void DorneBex.Mvvm.IView.BindViewModel(IViewModel viewModel) => BindViewModel((TraitSelectionViewModel?)viewModel);

	partial void OnViewModelBound(TraitSelectionViewModel viewModel);

	partial void OnViewModelUnbound(TraitSelectionViewModel viewModel);
}
