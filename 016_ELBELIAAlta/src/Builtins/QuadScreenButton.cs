/*
 * Button that opens the quad harvest screen. Once that screen is selected, both a left click and a
 * right click toggle the view model's sidebars instead of reopening the screen.
 */
using ELBELIA.Alta.Plugins;
using ELBELIA.Alta.Views;
using DorneBex.Core;
using DorneBex.Mvvm;
using Microsoft.Extensions.Logging;
using ELBELIA.Plugins.Services;

namespace ELBELIA.Alta.Builtins;

[Injectable(InjectAs.Transient)]
public class QuadScreenButton : HarvestScreenButton<QuadScreen, ViewModels.QuadScreenViewModel>
{
	public QuadScreenButton(DorneBex.Mvvm.IViewFactory viewFactory, DorneBex.Mvvm.IViewModelLocator viewModelLocator, ILoggerFactory loggerFactory)
		: base("Quad", 10, DorneBex.Wpf.ButtonIcons.QuadScreen, viewFactory, viewModelLocator, loggerFactory)
	{
		IsRightClickable = true;
	}

	public override void OnRightClick()
	{
		base.OnRightClick();

		// The sidebar toggle only applies while this screen is the selected one.
		if (!IsSelected)
			return;

		if (Screen?.ViewModel is ViewModels.QuadScreenViewModel vm)
			vm.ShowSidebars = !vm.ShowSidebars;
	}

	protected override Task OnClick()
	{
		// A repeat click on the selected button goes through OnRightClick, so it toggles the
		// sidebars.
		if (IsSelected)
			OnRightClick();
		else
			return base.OnClick();

		return Task.CompletedTask;
	}
}
