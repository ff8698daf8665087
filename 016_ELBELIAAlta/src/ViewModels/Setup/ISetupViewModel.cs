using System.Windows.Input;
using ELBELIA.Alta.Setup;
using DorneBex.Mvvm;

namespace ELBELIA.Alta.ViewModels.Setup;

/// <summary>
/// A page of the setup screen: a tree of setting items the user drills into.
/// </summary>
public interface ISetupViewModel
{
    ISettingPanelItem SelectedItem { get; }

    IEnumerable<ISettingPanelItem>? Settings { get; }

    ICommand SelectItemCommand { get; }

    Task SelectItem(ISettingPanelItem item);

    Task OnSelected(IPersistableSetupList? parent);

    Task OnNavigateBack(BackNavigationArgs args);
}

/// <summary>
/// A setup page whose items are of type <typeparamref name="T"/>.
/// </summary>
public interface ISetupViewModel<T> : ISetupViewModel where T : class, ISettingPanelItem
{
}
