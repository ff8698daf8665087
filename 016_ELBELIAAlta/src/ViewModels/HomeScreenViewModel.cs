using System.ComponentModel;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using ELBELIA.Alta.Messaging;
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;

namespace ELBELIA.Alta.ViewModels;

/// <summary>
/// View model for the home screen.
/// </summary>
[Injectable(InjectAs.Transient)]
public sealed partial class HomeScreenViewModel : ScreenViewModel<HomeScreenMessage>
{
    /// <summary>Joins connected devices and their options.</summary>
    [ObservableProperty]
    private ManagePluginsViewModel _connectedDevices;

    /// <summary>The main menu options.</summary>
    [ObservableProperty]
    private MainMenuViewModel _mainMenu;

    /// <summary>
    /// Constructs the instance.
    /// </summary>
    /// <param name="viewModelLocator">View model locator.</param>
    public HomeScreenViewModel(IViewModelLocator viewModelLocator)
    {
        // Both children are requested from the application context, so they are shared instances,
        // not owned by this transient view model.
        MainMenu = viewModelLocator.GetViewModel<MainMenuViewModel>(ViewContext.Application);
        ConnectedDevices = viewModelLocator.GetViewModel<ManagePluginsViewModel>(ViewContext.Application);
    }

    /// <summary>
    /// When the view is appearing.
    /// </summary>
    /// <param name="message">Context associated with the appearance.</param>
    public override async Task OnAppearing(HomeScreenMessage message)
    {
        await base.OnAppearing(message);

        // On a reshow the child's existing message is reused so its state carries over; otherwise
        // a fresh message is created for it.
        await MainMenu.OnAppearing(((ScreenChangeMessage)message).IsReshow && MainMenu.Message is not null
            ? MainMenu.Message
            : new MainMenuMessage(MainMenu));
        await ConnectedDevices.OnAppearing(((ScreenChangeMessage)message).IsReshow && ConnectedDevices.Message is not null
            ? ConnectedDevices.Message
            : new ManagePluginsMessage(ConnectedDevices));
    }

    /// <summary>When the view has completed its transition to the forefront.</summary>
    /// <param name="message">Context associated with the appearance.</param>
    public override async Task OnAppeared(HomeScreenMessage message)
    {
        await base.OnAppeared(message);
        await this.ChangeViewContextAsync(MelbevoViewContext.MainMenu);

        // The non-null assertion relies on OnAppearing having set each child's message first.
        await MainMenu.OnAppeared(MainMenu.Message!);
        await ConnectedDevices.OnAppeared(ConnectedDevices.Message!);

        TitleBarMessage.SetTitleBar(Properties.Resource.MainWindowViewModel_Home);
    }

    /// <inheritdoc />
    public override async Task OnDisappearing(HomeScreenMessage message, CancelEventArgs cancelEventArgs)
    {
        await base.OnDisappearing(message, cancelEventArgs);
        // Once any step cancels, later children are not asked, so they are not left half torn
        // down.
        if (cancelEventArgs.Cancel)
            return;

        await MainMenu.OnDisappearing(MainMenu.Message!, cancelEventArgs);
        if (cancelEventArgs.Cancel)
            return;
        await ConnectedDevices.OnDisappearing(ConnectedDevices.Message!, cancelEventArgs);
    }

    /// <inheritdoc />
    public override async Task OnDisappeared(HomeScreenMessage message)
    {
        await base.OnDisappeared(message);

        await MainMenu.OnDisappeared(MainMenu.Message!);
        await ConnectedDevices.OnDisappeared(ConnectedDevices.Message!);
    }
}
