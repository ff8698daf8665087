/*
 * Builds the main menu from real built-in buttons behind a faked locator and plugin accessor, then
 * checks the order of the buttons it shows. A second test checks that every bitmap icon named by
 * the icon converter is compiled into the program's resources. The icon check reads the
 * converter's source from the repository, which it finds by walking up from this file to the
 * solution file.
 */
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
using System.Resources;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Xunit;

namespace ELBELIA.Tests.Program.Start;

/// <summary>The main menu offers the built-in buttons in their order, and their bitmap icons are built into Melbevo.</summary>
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
        // The built-ins are the only enabled main menu provider, so every expected name comes from
        // BuiltInMainMenuButtons.
        A.CallTo(() => accessor.Plugins.MainMenuButtonServices.EnabledServiceInterfaces).Returns(new List<IMainMenuButtonProvider> { builtIns });
        var dispatcher = A.Fake<IAsyncDispatcher>();
        // Runs each dispatched action at once on the test thread, so any button list update the
        // menu dispatches is done by the time OnAppeared's task ends.
        A.CallTo(() => dispatcher.Invoke(A<Action>._)).Invokes((Action action) => action());
        var menu = new MainMenuViewModel(accessor, listener, locator, dispatcher, A.Fake<ISettings>());

        await menu.OnAppeared(new MainMenuMessage());

        // The resume button is filtered out, so the order holds whether or not the menu shows it.
        Assert.Equal(new[] { EnterHarvestButton.ButtonName, "maps", "setup", "diagnostics" },
            menu.MainButtons.Where(b => b.Name != ResumeHarvestButton.ButtonName).Select(b => b.Name));
    }

    [Fact]
    public void Every_bitmap_button_icon_is_built_into_the_program()
    {
        // ButtonIconConverter loads its bitmap icons from pack URIs into Melbevo's own resources.
        var converter = File.ReadAllText(RepoFile("019_ELBELIAAltaViews/src/Converters/ButtonIconConverter.cs"));
        // Captures the path after each pack URI prefix, up to the closing quote, and lowers it,
        // since WPF stores compiled resource keys in lower case.
        var icons = Regex.Matches(converter, @"pack://application:,,,/([^""]+)").Select(m => m.Groups[1].Value.ToLowerInvariant()).ToList();
        using var stream = typeof(ELBELIA.Alta.Program).Assembly.GetManifestResourceStream("Melbevo.g.resources");
        using var reader = new ResourceReader(stream!);
        var built = reader.Cast<System.Collections.DictionaryEntry>().Select(e => (string)e.Key).ToHashSet();

        // Pins the number of icons found, so a changed converter or a broken pattern fails here
        // instead of passing on an empty list.
        Assert.Equal(8, icons.Count);
        Assert.All(icons, icon => Assert.Contains(icon, built));
    }

    private static string RepoFile(string path, [CallerFilePath] string source = "")
    {
        var dir = Path.GetDirectoryName(source);
        while (dir != null && !File.Exists(Path.Combine(dir, "ELBELIA.sln")))
            dir = Path.GetDirectoryName(dir);
        Assert.NotNull(dir);
        return Path.Combine(dir, path);
    }
}
