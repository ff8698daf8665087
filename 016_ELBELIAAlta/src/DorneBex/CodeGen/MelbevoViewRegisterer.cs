/*
 * Maps each view model type to the view that displays it, by handing an IViewFactory one
 * registration per pair, each with a parameterless constructor delegate for that view.
 * RegisterViews is the only entry point and makes one Register call per line, in the listed order,
 * and the class keeps no state of its own. The view model type and the view type are both generic
 * arguments, so one view model can be paired with several views. GraphContainerViewModel,
 * SpatialScreenViewModel, TemplateDataFormViewModel and TenKeyViewModel each appear twice, once
 * per view. How the factory stores or picks among such pairs is decided by its own implementation.
 */
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using IViewFactory = DorneBex.Mvvm.IViewFactory;
using ELBELIA.Alta.Spatial;
using ELBELIA.Alta.ViewModels.NoteTaking;
using ELBELIA.Alta.ViewModels;
using ELBELIA.Alta.Views;
using ELBELIA.Alta.Views.Diagnostics;
using ELBELIA.Alta.ViewModels.Setup;
using ELBELIA.Alta.ViewModels.Spatial;
using ELBELIA.Alta.ViewModels.Diagnostics;
using ELBELIA.Alta.ViewModels.Maps;
using ELBELIA.Alta.Views.Legends;
using ELBELIA.Alta.Views.SetupViews;
using ELBELIA.Alta.Views.Spatial;

namespace DorneBex.CodeGen {
	/// <summary>
	/// <para>The DorneBex.Mvvm source generators enables code generation of view model bindings.</para>
	/// </summary>
	public sealed class MelbevoViewRegisterer : IViewRegisterer {
		/// <summary>
		/// Only adds registrations to the given factory and returns nothing. Calling it twice on
		/// one factory repeats every pair, and the outcome of that depends on how the factory
		/// handles duplicates.
		/// </summary>
		public void RegisterViews(IViewFactory factory) {
			// Each delegate is static, so it captures nothing. It builds a new view each time the
			// factory invokes it, and whether a view is reused is up to the factory.
			factory.Register<UserNotificationViewModel, AltaUserNotificationView>(static () => new AltaUserNotificationView());
			// The Licensing namespace is not imported, so AccountDetailsViewModel and
			// SelectLicenseViewModel below are written with full names.
			factory.Register<ELBELIA.Alta.ViewModels.Licensing.AccountDetailsViewModel, AccountDetailsView>(static () => new AccountDetailsView());
			factory.Register<ApplicationCachedSettingsViewModel, ApplicationCacheSettingsView>(static () => new ApplicationCacheSettingsView());
			factory.Register<BackupLogSetupViewModel, BackupLogSetupView>(static () => new BackupLogSetupView());
			factory.Register<CalibratorViewModel, CalibrationToolbox>(static () => new CalibrationToolbox());
			factory.Register<CollectionSetupViewModel, CollectionSetupView>(static () => new CollectionSetupView());
			factory.Register<CombineObservationsViewModel, CombineObservationLightbox>(static () => new CombineObservationLightbox());
			factory.Register<CopyMapViewModel, CopyMapView>(static () => new CopyMapView());
			factory.Register<CountdownCycleSetupViewModel, CountdownCycleSetupView>(static () => new CountdownCycleSetupView());
			factory.Register<CsvMapImportViewModel, CsvMapImportView>(static () => new CsvMapImportView());
			// The first type argument need not be named as a view model. Here a state machine type
			// is the model bound to CycleButton.
			factory.Register<CycleButtonStateMachine, CycleButton>(static () => new CycleButton());
			factory.Register<DatasourceSetupViewModel, DatasourceSetupView>(static () => new DatasourceSetupView());
			factory.Register<DiagnosticPluginViewModel, DiagnosticPluginView>(static () => new DiagnosticPluginView());
			factory.Register<DiagnosticsViewModel, DiagnosticsLightbox>(static () => new DiagnosticsLightbox());
			factory.Register<ExportOptionsViewModel, ExportOptionsView>(static () => new ExportOptionsView());
			// The view type is ExportView rather than an ExportMapView, so searching by matching
			// names would miss this pair.
			factory.Register<ExportMapViewModel, ExportView>(static () => new ExportView());
			factory.Register<FirmwareUpdatingViewModel, FirmwareUpdatingView>(static () => new FirmwareUpdatingView());
			factory.Register<FloatingCycleButtonViewModel, FloatingCycleButton>(static () => new FloatingCycleButton());
			// First of two views for TenKeyViewModel. The other, TenKeyKeyboard, is registered
			// near the end of the list.
			factory.Register<TenKeyViewModel, FloatingTenKeyWindow>(static () => new FloatingTenKeyWindow());
			// First of two views for GraphContainerViewModel. QuadHarvestGraph is registered for
			// the same view model further down.
			factory.Register<GraphContainerViewModel, GraphContainerView>(static () => new GraphContainerView());
			factory.Register<HarvestCycleSetupViewModel, HarvestCycleSetupView>(static () => new HarvestCycleSetupView());
			factory.Register<HarvestEnableViewModel, HarvestEnableToolboxView>(static () => new HarvestEnableToolboxView());
			// A general-purpose list view model is tied here to a harvest-specific list view.
			factory.Register<ListViewViewModel, HarvestListView>(static () => new HarvestListView());
			factory.Register<HarvestNavigationSetupViewModel, HarvestNavigationSetupView>(static () => new HarvestNavigationSetupView());
			factory.Register<HarvestSetupSelectionViewModel, HarvestSetupSelectionView>(static () => new HarvestSetupSelectionView());
			// First of two views for TemplateDataFormViewModel. TemplateDataView is registered for
			// it later.
			factory.Register<TemplateDataFormViewModel, HarvestTemplateDataView>(static () => new HarvestTemplateDataView());
			factory.Register<HarvestViewModel, HarvestView>(static () => new HarvestView());
			factory.Register<HeatMapSpatialSettingsViewModel, HeatMapSpatialSettingsView>(static () => new HeatMapSpatialSettingsView());
			factory.Register<HomeScreenViewModel, HomeScreen>(static () => new HomeScreen());
			factory.Register<IdentifierFilterSettingsViewModel, IdentifierFilterSpatialSettingsView>(static () => new IdentifierFilterSpatialSettingsView());
			factory.Register<IdSelectorViewModel, IdSelectorView>(static () => new IdSelectorView());
			factory.Register<ImportMapViewModel, ImportMapView>(static () => new ImportMapView());
			factory.Register<InviteUsersToProjectViewModel, InviteUsersToProjectView>(static () => new InviteUsersToProjectView());
			factory.Register<LanguageSetupViewModel, LanguageSetupView>(static () => new LanguageSetupView());
			factory.Register<LowDiskSpaceSettingsViewModel, LowDiskSpaceSettingsView>(static () => new LowDiskSpaceSettingsView());
			// First of two views for SpatialScreenViewModel. QuadSpatialView is registered for the
			// same view model further down.
			factory.Register<SpatialScreenViewModel, MainSpatialView>(static () => new MainSpatialView());
			// Registers the top-level window the same way as every other view, with no special
			// handling in this method.
			factory.Register<MainWindowViewModel, MainWindow>(static () => new MainWindow());
			factory.Register<ManagePluginsViewModel, ManagePluginsView>(static () => new ManagePluginsView());
			factory.Register<MapsViewModel, MapsScreen>(static () => new MapsScreen());
			factory.Register<MapStatisticsViewModel, MapStatisticsView>(static () => new MapStatisticsView());
			factory.Register<MapTraitEditorViewModel, MapTraitEditorView>(static () => new MapTraitEditorView());
			factory.Register<MoistureCurveEditViewModel, MoistureCurveEditView>(static () => new MoistureCurveEditView());
			factory.Register<NavigationRelocationViewModel, NavigationRelocationView>(static () => new NavigationRelocationView());
			factory.Register<NavigationServiceSelectorViewModel, NavigationServiceSelectorLightbox>(static () => new NavigationServiceSelectorLightbox());
			factory.Register<NewMapCreateViewModel, NewMapCreateView>(static () => new NewMapCreateView());
			factory.Register<NewMapFourRowViewModel, NewMapFourRowView>(static () => new NewMapFourRowView());
			factory.Register<NewMapRangeRowViewModel, NewMapRangeRowView>(static () => new NewMapRangeRowView());
			factory.Register<NewMapSelectionViewModel, NewMapSelection>(static () => new NewMapSelection());
			factory.Register<NewMapStandardPlotIdViewModel, NewMapStandardPlotIdView>(static () => new NewMapStandardPlotIdView());
			factory.Register<NewMapSubmapViewModel, NewMapSubmapView>(static () => new NewMapSubmapView());
			factory.Register<NewMapViewModel, NewMapView>(static () => new NewMapView());
			factory.Register<NewSubMapParentSelectionViewModel, NewSubMapParentSelectionView>(static () => new NewSubMapParentSelectionView());
			factory.Register<IdentifierSelectionViewModel, NoteTakingIdSelector>(static () => new NoteTakingIdSelector());
			factory.Register<NoteTakingPlotColumnHeaderViewModel, NoteTakingPlotColumnHeader>(static () => new NoteTakingPlotColumnHeader());
			factory.Register<NoteTakingScreenViewModel, NoteTakingScreen>(static () => new NoteTakingScreen());
			factory.Register<NoteTakingSettingsViewModel, NoteTakingSettingsView>(static () => new NoteTakingSettingsView());
			factory.Register<NoteTakingTraitRowHeaderViewModel, NoteTakingTraitRowHeader>(static () => new NoteTakingTraitRowHeader());
			factory.Register<NoteTakingTraitValueViewModel, NoteTakingTraitValueEditor>(static () => new NoteTakingTraitValueEditor());
			factory.Register<PlotSelectorViewModel, PlotSelector>(static () => new PlotSelector());
			// Second view for GraphContainerViewModel. Removing either line leaves that view with
			// no registration, while the other pair stays.
			factory.Register<GraphContainerViewModel, QuadHarvestGraph>(static () => new QuadHarvestGraph());
			factory.Register<QuadScreenViewModel, QuadScreen>(static () => new QuadScreen());
			// Second view for SpatialScreenViewModel, alongside MainSpatialView.
			factory.Register<SpatialScreenViewModel, QuadSpatialView>(static () => new QuadSpatialView());
			factory.Register<RolesHelpViewModel, RolesHelpView>(static () => new RolesHelpView());
			factory.Register<ELBELIA.Alta.ViewModels.Licensing.SelectLicenseViewModel, SelectLicenseView>(static () => new SelectLicenseView());
			factory.Register<SelectProjectUserRolesViewModel, SelectProjectUserRolesView>(static () => new SelectProjectUserRolesView());
			factory.Register<SetupViewModel, SetupView>(static () => new SetupView());
			factory.Register<ShpMapImportViewModel, ShpMapImportView>(static () => new ShpMapImportView());
			factory.Register<SpatialAttributeSelectorViewModel, SpatialAttributeSelectorLightbox>(static () => new SpatialAttributeSelectorLightbox());
			factory.Register<CurrentTraitLegendViewModel, CurrentTraitLegendView>(static () => new CurrentTraitLegendView());
			factory.Register<CustomTraitColorsSettingsViewModel, CustomTraitColorSettingsView>(static () => new CustomTraitColorSettingsView());
			factory.Register<IdentifierFilterLegendViewModel, IdentifierFilterLegendView>(static () => new IdentifierFilterLegendView());
			factory.Register<NavigationSpatialLegendViewModel, NavigationSpatialLegendView>(static () => new NavigationSpatialLegendView());
			factory.Register<SyncSettingsViewModel, SyncSettingsView>(static () => new SyncSettingsView());
			factory.Register<TemplateDataPlotHeaderViewModel, TemplateDataPlotPositionHeader>(static () => new TemplateDataPlotPositionHeader());
			factory.Register<TemplateDataTraitCellViewModel, TemplateDataTraitCellView>(static () => new TemplateDataTraitCellView());
			// Second view for TemplateDataFormViewModel, alongside HarvestTemplateDataView.
			factory.Register<TemplateDataFormViewModel, TemplateDataView>(static () => new TemplateDataView());
			// Second view for TenKeyViewModel, alongside FloatingTenKeyWindow.
			factory.Register<TenKeyViewModel, TenKeyKeyboard>(static () => new TenKeyKeyboard());
			factory.Register<Text2DMapImportViewModel, Text2DMapImportView>(static () => new Text2DMapImportView());
			factory.Register<TraitSelectionViewModel, TraitSelectionView>(static () => new TraitSelectionView());
			factory.Register<UnitSetupViewModel, UnitSetupView>(static () => new UnitSetupView());
			factory.Register<YieldSpatialSettingsViewModel, YieldSpatialSettingsView>(static () => new YieldSpatialSettingsView());
		}
	}
}
