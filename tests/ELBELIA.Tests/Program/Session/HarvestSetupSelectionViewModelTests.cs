/*
 * Drives the harvest setup selection view model through a two-screen wizard built from hand-made
 * screen providers. Start supplies one enabled harvest setup whose GetHarvestSetupScreens returns
 * the given screens. It then raises OnAppearing and OnAppeared, so the first screen is shown. Each
 * screen writes its next and back moves into a shared list, so the tests can check both the shown
 * caption and which hooks ran, and in what order.
 */
using ELBELIA.Alta.Harvest;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.ViewModels;
using ELBELIA.Plugins.Services;
using ELBELIA.Tests.Plugins;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace ELBELIA.Tests.Program.Session;

/// <summary>The last step of collection setup walks the setup screens the harvest setups supply.</summary>
public class HarvestSetupSelectionViewModelTests
{
    /// <summary>
    /// Answers the provider's members by name: the caption, a constant valid state, and a view text
    /// built from the caption. With vetoNext, the OnMoveNext call marks its action argument
    /// handled; every other member gets null from the callback.
    /// </summary>
    private static IHarvestSetupViewProvider Screen(string caption, List<string> moves, bool vetoNext = false) =>
        Fake<IHarvestSetupViewProvider>.Create((m, a) => m.Name switch
        {
            "get_Caption" => caption,
            "get_IsValid" => true,
            "BuildView" => Task.FromResult<object>(caption + " view"),
            "OnMoveNext" => Moved(moves, caption + " next", vetoNext ? (HarvestSetupAction)a[0] : null),
            "OnMovePrevious" => Moved(moves, caption + " back", null),
            _ => null,
        });

    /// <summary>
    /// Records the move and, when an action is given, sets Handled on it. The second test expects
    /// that to keep the wizard on the current screen.
    /// </summary>
    private static object Moved(List<string> moves, string move, HarvestSetupAction? veto)
    {
        moves.Add(move);
        if (veto != null) veto.Handled = true;
        return Task.CompletedTask;
    }

    private static async Task<HarvestSetupSelectionViewModel> Start(params IHarvestSetupViewProvider[] screens)
    {
        // Only a GetHarvestSetupScreens call with five arguments gets the screens; any other call
        // on the setup gets null.
        var setup = Fake<IHarvestSetup>.Create((m, a) => m.Name == nameof(IHarvestSetup.GetHarvestSetupScreens) && a.Length == 5
            ? Task.FromResult<IReadOnlyList<IHarvestSetupViewProvider>>(screens)
            : null);
        var setups = Fake<IPluginRegistryServiceFacade<IHarvestSetup>>.Create((m, _) =>
            m.Name == "get_EnabledServiceInterfaces" ? new List<IHarvestSetup> { setup } : null);
        var viewModel = new HarvestSetupSelectionViewModel(setups, Fake<IMapStorageAccess>.Create(), NullLoggerFactory.Instance, null!, null!);
        var message = new HarvestSetupSelectionMessage(new HarvestSetupPayload(null, null, null, false));
        await viewModel.OnAppearing(message);
        await viewModel.OnAppeared(message);
        return viewModel;
    }

    [Fact]
    public async Task Wizard_steps_forward_to_the_last_screen_and_back()
    {
        var moves = new List<string>();
        var viewModel = await Start(Screen("Mode", moves), Screen("Traits", moves));

        Assert.Equal("Mode", viewModel.HeaderText);
        Assert.Equal("Mode view", viewModel.ConfigureView);
        Assert.True(viewModel.GoNextCommand.CanExecute(null));
        Assert.False(viewModel.SelectOkCommand.CanExecute(null));

        await viewModel.GoNextCommand.ExecuteAsync(null);
        Assert.Equal("Traits", viewModel.HeaderText);
        Assert.False(viewModel.GoNextCommand.CanExecute(null));
        Assert.True(viewModel.SelectOkCommand.CanExecute(null));

        await viewModel.GoBackCommand.ExecuteAsync(null);
        Assert.Equal("Mode", viewModel.HeaderText);
        // Going back runs OnMovePrevious on the screen being left, not on the screen returned to.
        Assert.Equal(new[] { "Mode next", "Traits back" }, moves);
    }

    [Fact]
    public async Task A_screen_that_handles_the_move_keeps_the_wizard_on_it()
    {
        var moves = new List<string>();
        var viewModel = await Start(Screen("Mode", moves, vetoNext: true), Screen("Traits", moves));

        await viewModel.GoNextCommand.ExecuteAsync(null);

        Assert.Equal("Mode", viewModel.HeaderText);
        // The vetoed move records only the first screen's hook, because the second screen is
        // neither entered nor left.
        Assert.Equal(new[] { "Mode next" }, moves);
    }
}
