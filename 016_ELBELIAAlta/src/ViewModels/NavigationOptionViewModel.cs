/*
 * Exposes one navigation service plugin as a selectable option, reading its image, names and
 * service straight from the plugin service. Setting IsSelected to true, either directly or through
 * the Select command, makes this option the parent selector's SelectedOption.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ELBELIA.Alta.Plugins;
using DorneBex.Mvvm.ViewModel;
using ELBELIA.Plugins.Services;

namespace ELBELIA.Alta.ViewModels;

public sealed partial class NavigationOptionViewModel : ViewModelBase
{
	private readonly NavigationServiceSelectorViewModel _parent;
	private readonly IPluginService<INavigationServiceProvider> _service;

	public NavigationOptionViewModel(NavigationServiceSelectorViewModel parent, IPluginService<INavigationServiceProvider> service)
	{
		_parent = parent;
		_service = service;
	}

	public string PluginImagePath => _service.Plugin.Image;
	public string PluginName => _service.Plugin.DisplayName;
	public INavigationServiceProvider Service => _service.ServiceInterface;
	public string ServiceName => _service.ServiceInterface.DisplayName;

	[ObservableProperty]
	private bool _isSelected;

	/// <summary>
	/// Only a true value is passed to the parent. Deselecting leaves the parent's SelectedOption as
	/// it was.
	/// </summary>
	partial void OnIsSelectedChanged(bool value)
	{
		if (value)
		{
			_parent.SelectedOption = this;
		}
	}

	[RelayCommand]
	public void Select()
	{
		IsSelected = true;
	}
}
