/*
 * Runs the harvest button's command against either a faked or a real licence checker and records
 * which screens it asks for. Before its command runs, the button is given one enabled navigation
 * service and an active map named Field. ScreenChangerHub is static, so the subscription made in
 * the constructor is undone in Dispose, which xUnit calls after each test.
 */
using DorneBex.Licensing.Subscription;
using DorneBex.Mvvm;
using DorneBex.Mvvm.Notification;
using DorneBex.WebApi.Shared.Models.Enums;
using ELBELIA.Alta;
using ELBELIA.Alta.Builtins;
using ELBELIA.Alta.Licensing;
using ELBELIA.Alta.Plugins;
using ELBELIA.Alta.Storage.System;
using ELBELIA.Alta.ViewModels;
using ELBELIA.Plugins;
using ELBELIA.Plugins.Hosting;
using ELBELIA.Plugins.Listeners;
using ELBELIA.Plugins.Services;
using FakeItEasy;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace ELBELIA.Tests.Program.Start;

/// <summary>The main menu's harvest button opens the harvest setup, behind the harvest licence check.</summary>
public sealed class EnterHarvestTests : IDisposable
{
    private readonly List<object> _shown = new();

    public EnterHarvestTests() => ScreenChangerHub.ScreenRequestFailed += Record;

    public void Dispose() => ScreenChangerHub.ScreenRequestFailed -= Record;

    // No view host runs here, so every screen the button shows arrives as a failed request.
    private void Record(object? sender, ScreenRequestFailedEventArgs e) => _shown.Add(e.Request.Message);

    /// <summary>
    /// Initialize supplies the active map that later shows up in the setup message the command
    /// requests.
    /// </summary>
    private static EnterHarvestButton CreateButton(ILicenseChecker licenseChecker)
    {
        var accessor = A.Fake<IPluginAccessor>();
        A.CallTo(() => accessor.Plugins.NavigationServices.EnabledServices)
            .Returns(new List<IPluginService<INavigationServiceProvider>> { A.Fake<IPluginService<INavigationServiceProvider>>() });
        var button = new EnterHarvestButton(accessor, A.Fake<IDeviceConnectionListener>(), licenseChecker, A.Fake<ISettings>(), NullLoggerFactory.Instance);
        button.Initialize(new ActiveMapInfo(new MapProjectIdentifier("Field", "field-1"), SubMapIdentifier.None));
        return button;
    }

    [Fact]
    public async Task A_licensed_harvest_opens_the_collection_setup_of_the_active_map()
    {
        var checker = A.Fake<ILicenseChecker>();
        // Every product, scope and notification type passes, so only the button's own path decides
        // what is shown.
        A.CallTo(() => checker.CheckLicense(A<string>._, A<LicenseScope[]>._, A<NotificationType>._)).Returns(new LicenseCheck(true, null));

        await CreateButton(checker).EnterHarvestCommand.ExecuteAsync(null);

        var setup = Assert.IsType<CollectionSetupMessage>(Assert.Single(_shown));
        Assert.Equal("Field", setup.ActiveMapInfo.MapIdentifier.Name);
    }

    [Fact]
    public async Task Without_a_signed_in_licence_the_button_opens_nothing()
    {
        // A new AccountManager with no sign-in makes this real checker refuse. DoesNotContain
        // still lets other requests through and rules out only the setup.
        var checker = new LicenseChecker(A.Fake<IApplication>(), new AccountManager(), A.Fake<IPluginRegistry>());

        await CreateButton(checker).EnterHarvestCommand.ExecuteAsync(null);

        Assert.DoesNotContain(_shown, m => m is CollectionSetupMessage);
    }
}
