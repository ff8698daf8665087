/*
 * A view model for a lightbox that collects the harvester's starting plot and navigation pattern
 * and returns them to whoever opened it. The constructor builds the two child view models and
 * subscribes to map info updates so the header title stays current; Cleanup removes that
 * subscription. The overlay host must call OnLoad before Close or the harvest command runs,
 * because both send their result through the stored message's RequestHide. The harvest command is
 * enabled only when the starting location is valid and, in ordered mode with two observers, the
 * primary direction does not point off the map from the start plot. Ordered mode hides straight
 * away with the collector's observer count; any other order first shows the note taking config
 * lightbox and hides with the observer count and collection order it returns.
 */
using System;
using System.Globalization;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using ELBELIA.Alta.Builtins;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Messaging;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.ViewModels.Helpers;
using ELBELIA.Alta.ViewModels.HarvestSetup;
using ELBELIA.Devices;
using ELBELIA.Plugins.Hosting;
using ELBELIA.Plugins.Services;
using Mvvm.Overlay;
using Mvvm.Overlay.Lightboxes;
using Mvvm.Overlay.Notification;
using ELBELIA.Alta.Views;

namespace ELBELIA.Alta.ViewModels
{
    /// <summary>
    /// Main view model for harvest setup ligthbox.
    /// <para>Plots and submaps: indexed from  1 to MAX</para>
    /// <para>Rows and ranges: indexed from  0 to MAX</para>
    /// </summary>
    public class HarvestSetupViewModel : LightboxHostViewModel, IOverlayViewModel<TraditionalNavigationMessage>
    {
        /// <summary>
        /// Passed to the base host as this lightbox's token.
        /// </summary>
        public const string LightboxToken = "harvestSetup";
        private readonly NavigationPatternSetupViewModel _navigationPattern;
        private readonly IPluginHost _pluginHost;
        private readonly StartingLocationSetupViewModel _startingLocation;
        private readonly IMapStorageAccess _storageAccess;
        private ICommand _closeCommand;
        private ICommand _harvestCommand;
        /// <summary>
        /// Set only by OnLoad; Close and Hide both call RequestHide on it, so they rely on OnLoad
        /// having run first.
        /// </summary>
        private TraditionalNavigationMessage _overlayMessage;
        private string _title;

        public HarvestSetupViewModel(IPluginHost pluginHost, IMapStorageAccess storageAccess,
            ILightboxFactory viewFactory, IViewModelLocator locator, INavigationImageProvider images)
            : base(LightboxToken, viewFactory, locator)
        {
            if (pluginHost == null) throw new ArgumentNullException(nameof(pluginHost));
            if (storageAccess == null) throw new ArgumentNullException(nameof(storageAccess));

            _pluginHost = pluginHost;
            _storageAccess = storageAccess;

            // The starting location view model gets the shared storage access and this host's
            // Token.
            _startingLocation = new StartingLocationSetupViewModel(_storageAccess, Token);
            _navigationPattern = new NavigationPatternSetupViewModel(images, _pluginHost);
            // Keeps the header in step with the current map or submap name; the handler is removed
            // in Cleanup.
            _storageAccess.MapInfoUpdated += WhenMapInfoUpdated;
            // Sets the initial title so the header is filled before any update event arrives.
            UpdateTitleBar();
        }

        /// <summary>
        /// Begins field harvesting.
        /// </summary>
        public ICommand HarvestCommand => _harvestCommand ??
                                          (_harvestCommand = new RelayCommand(StartHarvest, CanStartHarvest));

        /// <summary>
        /// View model for choosing the harvester's starting position.
        /// </summary>
        public StartingLocationSetupViewModel StartingLocation => _startingLocation;

        /// <summary>
        /// View model for the path the harvester will follow.
        /// </summary>
        public NavigationPatternSetupViewModel NavigationPattern => _navigationPattern;

        /// <summary>
        /// The string for the window header.
        /// </summary>
        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        /// <summary>
        /// Closes the view.
        /// </summary>
        public ICommand CloseCommand => _closeCommand ?? (_closeCommand = new RelayCommand(Close));

        /// <summary>
        /// Controls the enabled state of the random navigation checkbox.
        /// </summary>
        public bool IsRandomNavigationVisible
        {
            get
            {
                // Returns false when the plugin host already navigates in random order, and true
                // for any other order.
                if (_pluginHost.NavigationOrder == NavigationOrder.Random) return false;
                return true;
            }
        }

        /// <summary>
        /// Stores the message that later receives the hide request from Close or Hide.
        /// </summary>
        public void OnLoad(TraditionalNavigationMessage msg)
        {
            _overlayMessage = msg;
        }

        public override void Cleanup()
        {
            base.Cleanup();

            _storageAccess.MapInfoUpdated -= WhenMapInfoUpdated;
        }

        void IOverlayViewModel.OnLoad(IOverlayMessage msg)
        {
            // The cast throws InvalidCastException if the overlay passes a message of another
            // type.
            OnLoad((TraditionalNavigationMessage) msg);
        }

        private void WhenMapInfoUpdated(object sender, MapInfoUpdatedEventArgs e)
        {
            UpdateTitleBar();
        }

        private bool CanStartHarvest()
        {
            // Location validity is checked first, so the direction check only runs for a valid
            // start.
            if (!StartingLocation.IsValidLocation()) return false;
            return IsLocationAndDirectionOk();
        }

        private void UpdateTitleBar()
        {
            string title;
            // Ordered mode uses the harvest header and any other order uses the note taking
            // header; in both cases the submap name is preferred when a submap context exists.
            if (_pluginHost.NavigationOrder == NavigationOrder.Ordered)
            {
                if (_storageAccess.MapContext.SubmapContext != null)
                    title = string.Format(CultureInfo.CurrentCulture, Resource.HarvestSetupHeaderFormat,
                        _storageAccess.MapContext.SubmapContext.MapName);
                else
                    title = string.Format(CultureInfo.CurrentCulture, Resource.HarvestSetupHeaderFormat,
                        _storageAccess.MapContext.MapName);
            }
            else
            {
                if (_storageAccess.MapContext.SubmapContext != null)
                    title = string.Format(CultureInfo.CurrentCulture, Resource.NoteTakingSetupHeaderFormat,
                        _storageAccess.MapContext.SubmapContext.MapName);
                else
                    title = string.Format(CultureInfo.CurrentCulture, Resource.NoteTakingSetupHeaderFormat,
                        _storageAccess.MapContext.MapName);
            }

            Title = title;
        }

        private void Close()
        {
            // Hides with a null result, which the opener receives in place of a navigation result.
            _overlayMessage.RequestHide(null);
        }

        private bool IsLocationAndDirectionOk()
        {
            switch (_pluginHost.NavigationOrder)
            {
                case NavigationOrder.Random:
                    return true;
                case NavigationOrder.Ordered:
                    return IsLocationAndDirectionOkForHarvest();
                default:
                    // Orders other than Random and Ordered throw, so CanStartHarvest throws for
                    // them too.
                    throw new ArgumentOutOfRangeException();
            }
        }

        private bool IsLocationAndDirectionOkForHarvest()
        {
            var start = new PlotPosition(StartingLocation.Range, StartingLocation.Row);
            // The edge check applies only with exactly two observers; with any other count every
            // location passes. For example, with Down and RowsWide 10, a start row of 10 returns
            // false, and with Up, a start row of 1 returns false.
            if (_pluginHost.PlotCollectorPlugins.ActivePlotCollectorInterface.TotalObservers == 2)
            {
                var rows = _storageAccess.MapContext.MapSize.RowsWide;
                var ranges = _storageAccess.MapContext.MapSize.RangesDeep;

                switch (NavigationPattern.PrimaryDirection)
                {
                    case NavigationDirection.Down:
                        if (start.Row == rows)
                        {
                            return false;
                        }
                        break;
                    case NavigationDirection.Up:
                        if (start.Row == 1)
                        {
                            return false;
                        }
                        break;
                    case NavigationDirection.Right:
                        if (start.Range == ranges)
                        {
                            return false;
                        }
                        break;
                    case NavigationDirection.Left:
                        if (start.Range == 1)
                        {
                            return false;
                        }
                        break;
                }
            }
            return true;
        }

        private void StartHarvest()
        {
            if (_pluginHost.NavigationOrder == NavigationOrder.Ordered)
            {
                // The observer count is read before the mode check and is passed to Hide only if
                // the console is not in manual mode.
                var observerCount = _pluginHost.PlotCollectorPlugins.ActivePlotCollectorInterface.TotalObservers;

                var harvester = _pluginHost.PlotCollectorPlugins.ActivePlotCollectorInterface as IHMGrainGage;
                // Only a collector that implements IHMGrainGage and reports manual mode blocks the
                // start; an error is shown and the lightbox stays open.
                if( harvester != null && harvester.AutoManualMode == AutoManualMode.Manual )
                {
                    UserNotification.SendError(ELBELIA.Alta.Properties.Resource.HarvestSetupViewModel_StartHarvest_The_console_must_be_in_auto_mode_before_harvest_can_be_started_, ELBELIA.Alta.Properties.Resource.HarvestSetupViewModel_StartHarvest_Unable_to_startPosition_harvest_);
                    return;
                }

                Hide(observerCount, null);
            }
            else
            {
                // if there are multiple balances we need to show the note taking config box to get the other side count
                NoteTakingConfigViewModel.Show(WhenNoteTakingConfigHides, Token);
            }
        }

        private void WhenNoteTakingConfigHides(NoteTakingConfigViewModel.NoteTakingConfigMessage obj)
        {
            // A null message or a missing result leaves this lightbox open without hiding.
            if (obj?.Result == null)
                return;

            // cancel cancels the operation
            if (obj.Result.Result == OverlayMessageResult.Cancelled)
                return;

            // Uses the observer count chosen in the config box, not the collector's
            // TotalObservers.
            Hide(obj.Observers, obj.NoteTakingCollectionOrder);
        }

        private void Hide(int observerCount, NoteTakingCollectionOrder? noteTakingCollectionOrder)
        {
            // The start is built from the current range and row, in that constructor order, the
            // same as in the direction check.
            var start = new PlotPosition(StartingLocation.Range, StartingLocation.Row);

            // A start outside the submap shows an error and returns before the random navigation
            // setting is saved, so nothing is stored and the lightbox stays open.
            if (SubMapInfo.IsOutSideSubMap(start, _storageAccess.MapContext.SubmapContext))
            {
                UserNotification.SendError(
                    Resource.HarvestSetupViewModel_StartHarvest_The_starting_plot_is_outside_the_sub_map_boundaries_,
                    Resource.HarvestSetupViewModel_StartHarvest_Harvest_Setup_Error);
                return;
            }

            // The random navigation choice is saved only on this success path, just before the
            // lightbox hides.
            ReservedSettings.SetRandomNavigation(_storageAccess, NavigationPattern.EnableRandomNavigation);

            // The Ok result carries navigation data built from the start plot and observer count,
            // plus the note taking order, which is null in ordered mode.
            _overlayMessage.RequestHide(
                new NavigationSetupResult(OverlayMessageResult.Ok, NavigationPattern.GetNavigationData(start, observerCount), noteTakingCollectionOrder));
        }
    }

    /// <summary>
    /// A message type that holds one settable flag, PreventEnter.
    /// </summary>
    internal class PreventEnterPressMessage
    {
        public bool PreventEnter { get; set; }
    }
}
