/*
 * Lists the built-in panels the quad layout can show, as a fresh list on each request. There are
 * seven, in a fixed order: map, graph, diagnostics, list, graph info, notes and ten-key. Each
 * panel pairs a view type with a view model type, an icon, a key, a localized title and navigation
 * order values. Diagnostics is the exception, built from the plugins' diagnostics services. Load
 * previews and disposal do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Plugins;
using ELBELIA.Alta.ViewModels;
using ELBELIA.Alta.ViewModels.NoteTaking;
using ELBELIA.Alta.ViewModels.Spatial;
using ELBELIA.Alta.Views;
using DorneBex.Wpf;
using ButtonIcons = DorneBex.Wpf.ButtonIcons;
using ELBELIA.Plugins.Services;

namespace ELBELIA.Alta.Builtins;

public sealed class BuiltInQuadViewProvider : IQuadViewProvider
{
    private readonly IPluginAccessor _pluginAccessor;

    public BuiltInQuadViewProvider(IPluginAccessor pluginAccessor)
    {
        _pluginAccessor = pluginAccessor ?? throw new ArgumentNullException(nameof(pluginAccessor));
    }


    /// <summary>
    /// Builds new view descriptors on every call, so the diagnostics view picks up the diagnostics
    /// services that are present at that moment.
    /// </summary>
    public Task<IReadOnlyList<IQuadView>> GetQuadViews()
    {
        return Task.FromResult(CreateQuadViews());
    }

    public Task OnPreviewLoadQuadSetup(QuadSetup quadSetup, bool isDefault)
    {
        return Task.CompletedTask;
    }
    
    public void Dispose()
    {
    }

    private IReadOnlyList<IQuadView> CreateQuadViews()
    {
        List<IQuadView> views = new List<IQuadView>();
        // The map is the only panel that passes false for the visibility-persistence flag. All the
        // others except diagnostics pass true.
        views.Add(new QuadView<QuadSpatialView, SpatialScreenViewModel>(ButtonIcons.Map, "Map", Properties.Resource.SpatialQuadName, false,  NavigationOrder.Second, NavigationOrder.First));
        views.Add(new QuadView<QuadHarvestGraph, GraphContainerViewModel>(ButtonIcons.Ct, "Graph", Properties.Resource.GraphQuadName, persistVisibilityState: true, NavigationOrder.Second));
        views.Add(new DiagnosticsQuadView(_pluginAccessor.Plugins.DiagnosticsProviderServices));
        views.Add(new QuadView<HarvestListView, ListViewViewModel>(ButtonIcons.Ft, "List", Properties.Resource.ListQuadName, persistVisibilityState: true, NavigationOrder.Second, NavigationOrder.First));
        views.Add(new QuadView<HarvestTemplateDataView, TemplateDataFormViewModel>(ButtonIcons.Fy, "GraphInfo", Properties.Resource.InfoQuadName, persistVisibilityState: true, NavigationOrder.Second));
        views.Add(new QuadView<NoteTakingScreen, NoteTakingScreenViewModel>(ButtonIcons.Bv, "Notes", Properties.Resource.NotesQuadName, persistVisibilityState: true, NavigationOrder.First) );

        views.Add(new QuadView<TenKeyKeyboard, TenKeyViewModel>(ButtonIcons.Format_color, "TenKey", Properties.Resource.TenKey, persistVisibilityState: true, NavigationOrder.First));
        return views;
    }

}
