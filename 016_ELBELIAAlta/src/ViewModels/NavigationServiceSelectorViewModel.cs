/*
 * A selection screen that lists the enabled navigation services as option view models, keeps other
 * options' selection flags cleared whenever the selection changes, and closes its message with the
 * chosen option. It also serves as a collection setup section whose next step is the Ok command.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ELBELIA.Alta.Messaging;
using ELBELIA.Alta.Plugins;
using ELBELIA.Alta.Properties;
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ELBELIA.Alta.ViewModels;

[Injectable(InjectAs.Transient)]
public sealed partial class NavigationServiceSelectorViewModel : ScreenViewModel<NavigationServiceMessage>, ICollectionSetupSection
{
    private readonly IPluginAccessor _pluginAccessor;
    [ObservableProperty]
    private IList<NavigationOptionViewModel> _navigationOptions;
    [ObservableProperty]
    private NavigationOptionViewModel _selectedOption;

    public NavigationServiceSelectorViewModel(IPluginAccessor pluginAccessor)
    {
        _pluginAccessor = pluginAccessor;
    }

    public static NavigationServiceMessage Create() => new NavigationServiceMessage();

    public override async Task OnAppeared(NavigationServiceMessage message)
    {
        await base.OnAppeared(message);
        // The options are rebuilt on every appearance; if no service is enabled, SelectedOption
        // ends up null and Ok stays disabled.
        var options = _pluginAccessor.Plugins.NavigationServices.EnabledServices.Select(service => new NavigationOptionViewModel(this, service)).ToList();
        NavigationOptions = options;
        SelectedOption = NavigationOptions.FirstOrDefault();
        if (SelectedOption != null) SelectedOption.IsSelected = true;
    }

    string ICollectionSetupSection.Header => Resource.Select_Navigation;

    IAsyncRelayCommand ICollectionSetupSection.NextCommand => OkCommand;

    /// <summary>
    /// Runs before the new value is stored and clears IsSelected on every other option, or on all
    /// options when the value is null.
    /// </summary>
    partial void OnSelectedOptionChanging(NavigationOptionViewModel value)
    {
        NavigationOptions.Where(option => option != value).ForEach(option => option.IsSelected = false);
    }

    partial void OnSelectedOptionChanged(NavigationOptionViewModel value)
    {
        OkCommand.InvalidateCanExecute();
    }

    private bool CanSelectOk()
    {
        return SelectedOption != null;
    }

    [RelayCommand]
    private Task SelectNavigationService(NavigationOptionViewModel viewModel)
    {
        // A null parameter is ignored.
        viewModel?.Select();
        return Task.CompletedTask;
    }

    [RelayCommand(CanExecute = nameof(CanSelectOk))]
    private Task Ok()
    {
        // The chosen option is written onto the message as it is hidden.
        return Message.TryHide<NavigationServiceMessage>(m => m.SelectedService = SelectedOption);
    }
}
