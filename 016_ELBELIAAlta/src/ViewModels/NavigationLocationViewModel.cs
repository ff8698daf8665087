/*
 * Drives the relocation navigation overlay. On load it stores the incoming
 * RelocationNavigationMessage, takes a cycle lock and fills the spatial screen and the
 * pattern-setup view model from the navigator's current observer plot. It listens to the
 * activator's NavigatorChanged and to the current navigator's PlotChanged, moves the plot
 * subscription when the navigator is swapped, and re-runs setup on the UI thread when the plot
 * moves. Save checks the selected plot against the sub-map, builds and stores the navigation data,
 * may restart collection, then hides with OK. Close hides with Cancel, and Cleanup detaches both
 * event handlers.
 */
using System;
using System.ComponentModel;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using ELBELIA.Alta.Builtins;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Messaging;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.ViewModels.Spatial;
using ELBELIA.Alta.ViewModels.Helpers;
using ELBELIA.Alta.Views;
using ELBELIA.Plugins.Hosting;
using ELBELIA.Plugins.Services;
using Mvvm.Overlay.Notification;
using Mvvm.Overlay.ViewModels;
using System.Windows.Input;
using ELBELIA.Alta.Properties;
using Mvvm.Overlay;

namespace ELBELIA.Alta.ViewModels
{
    public class NavigationLocationViewModel : OverlayViewModel<RelocationNavigationMessage>, IDataErrorInfo
    {
        private readonly CycleButtonStateMachine _cycleButtonStateMachine;
        private readonly INavigatorActivator _navigatorActivator;
        private readonly IMapStorageAccess _storageAccess;
        private readonly IViewModelLocator _viewModelLocator;
        private double _mapWidth;
        private INavigator _navigator;
        private ICommand _okSelectedCommand;
        private ICommand _onLoadCmd;
        private double _sliderWidth;
        private SpatialScreenViewModel _spatialScreen;
        private RelayCommand _toolboxCancelledCmd;
        private readonly NavigationPatternSetupViewModel _navigationPatternSetupViewModel;
        private readonly IPluginHost _pluginHost;
        private bool _disposed;
        public NavigationLocationViewModel(IPluginHost pluginHost, IMapStorageAccess mapStorageAccess, INavigatorActivator navigatorActivator, INavigator navigator,
            INavigationImageProvider navigationImages,
            IViewModelLocator viewModelLocator)
        {
            // Both the activator and the locator are used straight away below, so they are
            // rejected up front.
            if (navigatorActivator == null) { throw new ArgumentNullException(nameof(navigatorActivator)); }
            if (viewModelLocator == null) { throw new ArgumentNullException(nameof(viewModelLocator)); }
            _navigationPatternSetupViewModel = new NavigationPatternSetupViewModel(navigationImages, pluginHost);
            _pluginHost = pluginHost;
            _storageAccess = mapStorageAccess;
            _navigatorActivator = navigatorActivator;
            _navigatorActivator.NavigatorChanged += WhenNavigatorChanges;
            _navigator = navigator;
            _navigator.PlotChanged += WhenNavigatorPlotChanges;
            // The state machine may come back null; every later use of it is guarded by a null
            // check.
            _cycleButtonStateMachine = viewModelLocator.GetFromKernel<CycleButtonStateMachine>(MelbevoViewContext.Harvest, false);
            _viewModelLocator = viewModelLocator;
            // Falls back to the hub's current context when the locator has no context for this
            // instance.
            var context = _viewModelLocator.GetViewContext(this) ?? ViewContextHub.CurrentContext;
            SpatialScreen = _viewModelLocator.GetFromKernel<SpatialScreenViewModel>(context);
            SpatialScreen.SpatialViewLocation = SpatialViewLocation.Relocation;
        }

        public MapInfo CurrentMapInfo
        {
            // Read from cached storage on every get; nothing is held here.
            get { return _storageAccess.CachedStorage.GetMapInfo(); }
        }

        public double MapWidth
        {
            get { return _mapWidth; }
            set
            {
                _mapWidth = value;
                // The slider tracks a quarter of the map width, but the SliderWidth setter raises
                // anything below 100 to 100. A width of 300 gives 75, stored as 100; a width of
                // 800 gives 200. MapWidth itself raises no change notification.
                SliderWidth = value/4;
            }
        }

        public ICommand CloseCommand
        {
            // Created once on first access; it runs the parameterless Hide, which reports Cancel.
            get { return _toolboxCancelledCmd ?? (_toolboxCancelledCmd = new RelayCommand(Hide)); }
        }

        public RelocationNavigationMessage CurrentLightboxMessage { get; private set; }

        public BuiltInNavigationService NavigationService
        {
            get
            {
                // Null until OnLoad has stored a message.
                if (CurrentLightboxMessage == null) { return null; }
                return CurrentLightboxMessage.NavigationService;
            }
        }

        public ICommand SaveSelectedCommand
        {
            // Whether the command can run is decided by CanOkBeSelected, which also turns false
            // after Cleanup.
            get { return _okSelectedCommand ?? (_okSelectedCommand = new RelayCommand(OkSelected, CanOkBeSelected)); }
        }

        public double SliderWidth
        {
            get { return _sliderWidth; }
            set
            {
                if (value < 100) { value = 100; }
                _sliderWidth = value;
                RaisePropertyChanged(nameof(SliderWidth));
            }
        }

        public SpatialScreenViewModel SpatialScreen
        {
            get { return _spatialScreen; }
            set
            {
                _spatialScreen = value;
                RaisePropertyChanged("SpatialScreen");
            }
        }

        public ICommand ViewLoadedCommand
        {
            get { return _onLoadCmd ?? (_onLoadCmd = new RelayCommand(OnLoad)); }
        }

        public string Error
        {
            // Error is always empty and the indexer only logs the column name and returns null, so
            // IDataErrorInfo never reports an error here.
            get { return String.Empty; }
        }

        public NavigationPatternSetupViewModel NavigationPatternSetupViewModel
        {
            get { return _navigationPatternSetupViewModel; }
        }

        public string this[string columnName]
        {
            get
            {
                Console.WriteLine(columnName);
                return null;
            }
        }

        /// <summary>
        /// The message must be stored before SetupNavigation, which reads its NavigationService.
        /// </summary>
        public override void OnLoad(RelocationNavigationMessage msg)
        {
            CurrentLightboxMessage = msg;
            if (_cycleButtonStateMachine != null)
            {
                _cycleButtonStateMachine.PlaceCycleLock(this);
            }
            SetupNavigation();
        }

        /// <summary>
        /// _disposed is set last; from then on CanOkBeSelected returns false.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
            NavigationPatternSetupViewModel.Cleanup();
            _navigatorActivator.NavigatorChanged -= WhenNavigatorChanges;
            if (_navigator != null)
            {
                _navigator.PlotChanged -= WhenNavigatorPlotChanges;
            }
            if (SpatialScreen != null)
            {
                SpatialScreen.Cleanup();
            }
            _disposed = true;
        }

        /// <summary>
        /// The old navigator is unhooked first so its plot changes stop reaching this instance. If
        /// the activator now has no navigator, nothing is hooked and the selected plot is left as
        /// it was.
        /// </summary>
        private void WhenNavigatorChanges(object sender, EventArgs e)
        {
            if (_navigator != null)
            {
                _navigator.PlotChanged -= WhenNavigatorPlotChanges;
            }
            _navigator = _navigatorActivator.Navigator;
            if (_navigator != null)
            {
                _navigator.PlotChanged += WhenNavigatorPlotChanges;
                SpatialScreen.SelectedPlot = _navigator.CurrentObserverPlot;
            }
        }

        public bool CanBackShow()
        {
            return true;
        }


        /// <summary>
        /// Save stays disabled after Cleanup, while the spatial screen reports a range or row
        /// error, and when there is no storage or map context, which OkSelected dereferences.
        /// </summary>
        public bool CanOkBeSelected()
        {
            if (_disposed)
            {
                return false;
            }
            if (SpatialScreen.RangeHasError) { return false; }
            if (SpatialScreen.RowHasError) { return false; }
            if (_storageAccess == null || _storageAccess.MapContext == null) { return false; }
            return true;
        }

        public void Hide()
        {
            // Cancel carries no navigation data.
            Hide(new NavigationSetupResult(OverlayMessageResult.Cancel, null, null));
        }

        /// <summary>
        /// The cycle lock is released even when no message was ever loaded.
        /// </summary>
        public void Hide(NavigationSetupResult navigationData)
        {
            if (_cycleButtonStateMachine != null)
            {
                _cycleButtonStateMachine.ReleaseCycleLock(this);
            }
            if (CurrentLightboxMessage != null)
            {
                CurrentLightboxMessage.RequestHide(navigationData);
            }
        }

        /// <summary>
        /// Flow: reject a plot outside the sub-map, build navigation data for the plot and the
        /// observer count, store it as an executed navigation, optionally restart collection, then
        /// hide with OK.
        /// </summary>
        public async void OkSelected()
        {
            // Out of bounds: an error notification is sent and the overlay stays open.
            if (SubMapInfo.IsOutSideSubMap(SpatialScreen.SelectedPlot, _storageAccess.MapContext.SubmapContext))
            {
                UserNotification.SendError(Resource.NavigationLocationViewModel_OkSelected_Select_a_plot_that_is_within_the_sub_map,
                    Resource.NavigationLocationViewModel_OkSelected_Out_of_bounds);
                return;
            }

            var plot = new PlotPosition(SpatialScreen.SelectedPlot.Range, SpatialScreen.SelectedPlot.Row);
            // Uses the navigator's observer count unless a plot collector interface is active, in
            // which case its TotalObservers wins.
            int numUnitsAvail = _navigator.NumberOfObservers;
            if (_pluginHost.PlotCollectorPlugins.ActivePlotCollectorInterface != null)
            {
                numUnitsAvail = _pluginHost.PlotCollectorPlugins.ActivePlotCollectorInterface.TotalObservers;
            }
            var navigationData = NavigationPatternSetupViewModel.GetNavigationData(plot, numUnitsAvail);

            // Recorded under the active navigation service's name with the order, the current
            // local time and the serialized navigation data.
            _storageAccess.Storage.AddOrUpdateExecutedNavigation(new ExecutedNavigationData(_navigatorActivator.ActiveNavigationService.Name, navigationData.NavigationOrder,
                DateTime.Now, navigationData.SerializeToString()));
            // Collection is restarted only when all of these hold: the order is note-taking, a
            // collector interface is active, its collection is disabled, a state machine exists
            // and its start is not visible.
            if (_pluginHost.NavigationOrder == NavigationOrder.NoteTaking && _pluginHost.PlotCollectorPlugins.ActivePlotCollectorInterface != null && 
                !_pluginHost.PlotCollectorPlugins.ActivePlotCollectorInterface.CollectionEnabled && _cycleButtonStateMachine != null && !_cycleButtonStateMachine.IsStartVisible)
            {
                // A progress overlay covers the background StartCollection. A failure is reported
                // as an error notification from inside the task, and the overlay is hidden
                // afterwards either way.
                ProgressOverlayMessage msg = ProgressOverlayMessage.Show(null);
                await System.Threading.Tasks.Task.Run(() =>
                {
                    try
                    {
                        _pluginHost.PlotCollectorPlugins.ActivePlotCollectorInterface.StartCollection();
                    }
                    catch (Exception
                        ex)
                    {
                        UserNotification.SendError(ex.Message,
                            Resource.NavigationLocationViewModel_OkSelected_Failed_to_re_enable_collection);
                    }
                });
                msg.RequestHide(OverlayMessageResult.None);
            }
            // Reached after the optional restart, so a failed restart still closes with OK.
            Hide(new NavigationSetupResult(OverlayMessageResult.OK, navigationData, null));

        }

        private void WhenNavigatorPlotChanges(object sender, PlotChangedEventArgs e)
        {
            // Events that arrive before a message is loaded or that have no plot are ignored.
            // Otherwise setup is queued on the application's UI dispatcher.
            if (e != null && e.CurrentObserverPlot != null && CurrentLightboxMessage != null)
            {
                Application.Current.BeginInvokeOnUI(SetupNavigation);
            }
        }

        private void SetupNavigation()
        {
            // Needs both _navigator and CurrentLightboxMessage to be non-null.
            SpatialScreen.SelectedPlot = _navigator.CurrentObserverPlot;
            NavigationPatternSetupViewModel.SetupNavigation(CurrentLightboxMessage.NavigationService);
        }

        /// <summary>
        /// Target of ViewLoadedCommand; it does nothing.
        /// </summary>
        private void OnLoad()
        {
        }
    }
}
