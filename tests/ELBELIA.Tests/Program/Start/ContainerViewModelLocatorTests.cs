/*
 * Checks that the locator keeps one shared view model per view context and drops it when that
 * context is cleaned. The locator is built over an empty container, so Screen is created without
 * ever being registered.
 */
using ELBELIA.Alta;
using GalaSoft.MvvmLight;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using ViewContext = ELBELIA.Alta.Views.ViewContext;

namespace ELBELIA.Tests.Program.Start;

/// <summary>The older screens' view model locator over the program's container.</summary>
public class ContainerViewModelLocatorTests
{
    /// <summary>
    /// Counts Cleanup calls, so the test can see that the locator cleaned the shared instance
    /// exactly once.
    /// </summary>
    public sealed class Screen : ICleanup
    {
        public int Cleanups { get; private set; }

        public void Cleanup() => Cleanups++;
    }

    [Fact]
    public async Task A_shared_view_model_lives_until_the_program_cleans_its_context()
    {
        using var locator = new ContainerViewModelLocator(new ServiceCollection().BuildServiceProvider());
        var harvest = new ViewContext("Harvest");

        var shared = locator.GetFromKernel<Screen>(harvest, newInstance: false);
        Assert.Same(shared, locator.GetFromKernel<Screen>(harvest, newInstance: false));
        Assert.NotSame(shared, locator.GetFromKernel<Screen>(new ViewContext("Maps"), newInstance: false));

        await DorneBex.Mvvm.ViewContextHub.CleanViewContext(this, harvest);

        Assert.Equal(1, shared.Cleanups);
        Assert.NotSame(shared, locator.GetFromKernel<Screen>(harvest, newInstance: false));
    }
}
