/*
 * Checks in which navigation orders a QuadView is offered. OfferedIn fakes a plugin host that
 * reports a given NavigationOrder and asks the view's SupportsConfiguration. PanelView and
 * PanelViewModel are empty types that exist only to fill QuadView's generic parameters.
 */
using DorneBex.Mvvm.ViewModel;
using ELBELIA.Alta;
using ELBELIA.Alta.Navigation;
using ELBELIA.Plugins.Hosting;
using ELBELIA.Plugins.Services;
using FakeItEasy;
using Xunit;

namespace ELBELIA.Tests.Program.Harvest;

/// <summary>Which views the quad screen offers in a harvest's navigation order.</summary>
public class QuadViewTests
{
    private sealed class PanelViewModel : IDisposable
    {
        public void Dispose() { }
    }

    private sealed class PanelView : DorneBex.Mvvm.IView
    {
        public IViewModel ViewModel => null;

        public void BindViewModel(IViewModel viewModel) { }
    }

    /// <summary>
    /// Only the host's NavigationOrder is stubbed. The application service provider is a bare fake.
    /// </summary>
    private static bool OfferedIn(IQuadView view, NavigationOrder order)
    {
        var host = A.Fake<IPluginHost>();
        A.CallTo(() => host.NavigationOrder).Returns(order);
        return view.SupportsConfiguration(host, A.Fake<IApplicationServiceProvider>());
    }

    [Fact]
    public void A_quad_view_is_offered_only_in_the_navigation_orders_it_lists()
    {
        // As the built-in provider lists them: the keypad for note taking (First), the graph for harvest (Second).
        var keypad = new QuadView<PanelView, PanelViewModel>(DorneBex.Wpf.ButtonIcons.Calculator, "TenKey", "Keypad", true, NavigationOrder.First);
        var graph = new QuadView<PanelView, PanelViewModel>(DorneBex.Wpf.ButtonIcons.Ct, "Graph", "Graph", true, NavigationOrder.Second);

        Assert.True(OfferedIn(keypad, NavigationOrder.NoteTaking));
        Assert.False(OfferedIn(keypad, NavigationOrder.Harvest));
        Assert.True(OfferedIn(graph, NavigationOrder.Harvest));
        Assert.False(OfferedIn(graph, NavigationOrder.NoteTaking));
        // The overload taking a HarvestConfiguration applies the same rule: the graph, listed for
        // Second, is not offered for a NoteTaking configuration.
        Assert.False(graph.SupportsConfiguration(new HarvestConfiguration(NavigationOrder.NoteTaking)));
    }
}
