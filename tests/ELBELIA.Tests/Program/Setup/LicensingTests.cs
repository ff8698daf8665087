/*
 * Checks that licence checks refuse in three cases. The checker refuses when no account is signed
 * in. It also refuses for an account whose selected assignment has no server token, even when a
 * plugin validator approves. The plugin licence manager refuses a plugin that has no active
 * licence. CreateChecker wraps each validator in a faked plugin service and returns the list from
 * the registry's GetServices call.
 */
using DorneBex.Licensing.Model;
using DorneBex.Licensing.Subscription;
using DorneBex.Mvvm;
using DorneBex.WebApi.Shared.Models.Enums;
using ELBELIA.Alta.Licensing;
using ELBELIA.Alta.Plugins;
using ELBELIA.Alta.Plugins.Licensing;
using ELBELIA.Plugins;
using ELBELIA.Plugins.Hosting;
using ELBELIA.Plugins.Services;
using FakeItEasy;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace ELBELIA.Tests.Program.Setup;

/// <summary>Licence checks of the program: nothing passes without a licence the licence server issued.</summary>
public class LicensingTests
{
    private static LicenseChecker CreateChecker(AccountManager accounts, params IPluginLicenseValidator[] validators)
    {
        var registry = A.Fake<IPluginRegistry>();
        var services = validators.Select(v =>
        {
            var service = A.Fake<IPluginService<IPluginLicenseValidator>>();
            A.CallTo(() => service.ServiceInterface).Returns(v);
            return service;
        }).ToList();
        // Only the call made with true is configured; any other argument gets FakeItEasy's default
        // answer.
        A.CallTo(() => registry.GetServices<IPluginLicenseValidator>(true)).Returns(services);
        return new LicenseChecker(A.Fake<IApplication>(), accounts, registry);
    }

    [Fact]
    public async Task Harvest_licence_is_refused_and_the_user_told_when_no_one_is_signed_in()
    {
        var check = await CreateChecker(new AccountManager()).CheckHarvestLicense();

        Assert.False(check.IsLicensed);
        Assert.NotNull(check.Notification);
    }

    [Fact]
    public async Task An_assigned_licence_without_a_token_from_the_server_is_refused_even_when_plugins_agree()
    {
        var accounts = new AccountManager();
        // The assignment is selected but carries no token, which is the case under test.
        await accounts.SetActiveAccountAsync(new UserAccount
        {
            Id = "1", Email = "user@example.invalid", IsActive = true,
            LicenseAssignments = [new LicenseAssignment { SubscriptionId = "s", IsSelected = true }]
        });
        var validator = A.Fake<IPluginLicenseValidator>();
        // The validator approves, so the refusal shows that plugin approval alone does not license
        // the program.
        A.CallTo(() => validator.ValidateLicense()).Returns(true);

        var check = await CreateChecker(accounts, validator).CheckLicense("needs a licence", [LicenseScope.PrimaryLicense]);

        Assert.False(check.IsLicensed);
    }

    [Fact]
    public async Task A_plugin_is_refused_without_an_active_licence()
    {
        var manager = new MelbevoLicenseManager(new AccountManager(), NullLogger<MelbevoLicenseManager>.Instance);
        var manifest = new PluginManifest { PluginToken = "MPNT", DisplayName = "Note Taking" };

        var license = await manager.GetLicense(manifest);

        // A licence object does come back, but in the Inactive state. Checking its validity is
        // then expected to throw, and the Cloud feature is expected to stay off.
        Assert.Equal(PluginLicenseState.Inactive, license!.PluginLicenseState);
        await Assert.ThrowsAsync<PluginNotLicensedException>(() => manager.CheckLicenseValidity(manifest));
        Assert.False(manager.IsFeatureEnabled("Cloud"));
    }
}
