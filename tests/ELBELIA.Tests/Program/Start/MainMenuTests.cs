using DorneBex.Mvvm;
using ELBELIA.Alta;
using ELBELIA.Alta.Builtins;
using ELBELIA.Alta.Plugins;
using ELBELIA.Alta.Storage;
using ELBELIA.Alta.ViewModels;
using ELBELIA.Plugins.Listeners;
using ELBELIA.Plugins.Services;
using FakeItEasy;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace ELBELIA.Tests.Program.Start;

/// <summary>The main menu offers the built-in buttons in their order.</summary>
public class MainMenuTests
{
    [Fact]
    public async Task The_main_menu_offers_the_built_in_buttons_in_their_order()
    {
        var accessor = A.Fake<IPluginAccessor>();
        var listener = A.Fake<IDeviceConnectionListener>();
        var locator = A.Fake<IViewModelLocator>();
        A.CallTo(() => locator.GetViewModel<EnterHarvestButton>(A<ViewContext>._))
            .Returns(new EnterHarvestButton(accessor, listener, A.Fake<ELBELIA.Alta.Licensing.ILicenseChecker>(), A.Fake<ISettings>(), NullLoggerFactory.Instance));
        var maps = A.Fake<IMapProjectManager>();
        A.CallTo(() => locator.GetViewModel<ResumeHarvestButton>(A<ViewContext>._))
            .Returns(new ResumeHarvestButton(accessor, maps, null!, listener, A.Fake<ISettings>(), NullLoggerFactory.Instance));
        var builtIns = new BuiltInMainMenuButtons(maps, locator, accessor, listener, NullLoggerFactory.Instance);
        A.CallTo(() => accessor.Plugins.MainMenuButtonServices.EnabledServiceInterfaces).Returns(new List<IMainMenuButtonProvider> { builtIns });
        var dispatcher = A.Fake<IAsyncDispatcher>();
        A.CallTo(() => dispatcher.Invoke(A<Action>._)).Invokes((Action action) => action());
        var menu = new MainMenuViewModel(accessor, listener, locator, dispatcher, A.Fake<ISettings>());

        await menu.OnAppeared(new MainMenuMessage());

        Assert.Equal(new[] { EnterHarvestButton.ButtonName, "maps", "setup", "diagnostics" },
            menu.MainButtons.Where(b => b.Name != ResumeHarvestButton.ButtonName).Select(b => b.Name));
    }
}
