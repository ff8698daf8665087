/*
 * Runs the maps screen of a WPF app: it adds, copies, deletes, exports, sorts and views the maps
 * held by a MapListViewModel, and keeps a text description of the selected map. Copying has two
 * stages. CopySelectedMap fills the NewMapViewModel form from the source map. When that form
 * closes with IsCopy set, CloseNewMapToolbox starts a BackgroundWorker running FinishMapCopy, and
 * OnCopyCompleted cleans up and reselects the copy. The _isCopying flag stays set while the worker
 * runs, and it disables the add, copy, delete, export and view commands. Deletion runs only from
 * the Yes action of a warning, and plugins implementing IMapManagementService can veto a deletion
 * or react to a copy.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using ELBELIA.Alta.Managers;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Messaging;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Storage.System;
using ELBELIA.Alta.Views;
using ELBELIA.Alta.Views.Controls;
using ELBELIA.Plugins.Hosting;
using ELBELIA.Plugins.Services;

using JS.Common.Licensing;
using JS.Common.Logging;

using Mvvm.Overlay.Lightboxes;
using Mvvm.Overlay.Notification;

namespace ELBELIA.Alta.ViewModels
{
    /// <summary>
    /// MapsViewModel screen.
    /// </summary>
    public class MapsScreenViewModel : ViewModelBase
    {
        /// <summary>
        /// Upper bound for a generated copy name. AppendSafeCopy trims the source name so that the
        /// name plus the fixed text of the copy format fits within it.
        /// </summary>
        private const int MaximumMapNameLength = 50;

        /// <summary>
        /// Read by CanExportMap, which allows export only while the active license provision
        /// reports a Valid state.
        /// </summary>
        private readonly MelbevoLicenseManager _licenseManager;

        private readonly ILogger _logger;

        /// <summary>
        /// The map list. Every Can* check reads its SelectedMap and SelectedMaps, and its
        /// SetupMapCollection is called to reload the list after an add, a copy or a deletion.
        /// </summary>
        private readonly MapListViewModel _mapsViewModel;

        /// <summary>
        /// The new-map form, used both to create a map and to name a copy. Its ShowListView event
        /// drives CloseNewMapToolbox.
        /// </summary>
        private readonly NewMapViewModel _newMapViewModel;

        /// <summary>
        /// Supplies NavigationOrder and the map button provider services. Those services are asked
        /// before a delete and told after a copy.
        /// </summary>
        private readonly IPluginHost _pluginHost;

        /// <summary>
        /// System database records of maps and sub-maps. These are kept in step with the map files
        /// on delete and copy.
        /// </summary>
        private readonly ISystemStorage _systemStorage;

        /// <summary>
        /// Used only in FinishMapCopy, to create the factory that opens the copy target. The source
        /// is opened through the list's MapFactory.
        /// </summary>
        private readonly IMapFactoryFactory _mapFactoryFactory;

        /// <summary>
        /// Backing field for AddNewMapCommand, created on first access.
        /// </summary>
        private ICommand _addNewMapCommand;

        /// <summary>
        /// Backing field for OnCloseCommand, which resets the new-map form and may close the
        /// toolbox.
        /// </summary>
        private ICommand _closingCOmmand;

        /// <summary>
        /// Delete Confirmation Command.
        /// </summary>
        private ICommand _confirmdeleteMapCommand;

        /// <summary>
        /// Copy Command.
        /// </summary>
        private ICommand _copyCommand;

        /// <summary>
        /// Delete Command.
        /// </summary>
        private ICommand _deleteMapCommand;

        /// <summary>
        /// Maps Description.
        /// </summary>
        private string _description;

        /// <summary>
        /// Export Command.
        /// </summary>
        private ICommand _exportCommand;

        /// <summary>
        /// Finish Copy Thread.
        /// </summary>
        private BackgroundWorker _finishCopyThread;

        /// <summary>
        /// Check if copy is ongoing.
        /// </summary>
        private bool _isCopying;

        /// <summary>
        /// Name of the map being created by a copy, taken from ShowListViewArgs.MapNameAdded.
        /// OnCopyCompleted uses it to build the path to delete on cancel or error, and to reselect
        /// the new map.
        /// </summary>
        private string _mapNameToCopy;

        /// <summary>
        /// Source map of the running copy. It is captured on the UI thread before the worker
        /// starts, and FinishMapCopy reads it from here.
        /// </summary>
        private MapInfoViewModel _mapToCopyFrom;

        /// <summary>
        /// The map storage opened most recently by viewing, copying or finishing a copy. It is
        /// disposed and cleared before a map file is deleted and after a failed or cancelled copy.
        /// </summary>
        private IMapStorage _mapStorage;

        /// <summary>
        /// Backing field for MapsViewLoadedCommand, which runs OnLoad.
        /// </summary>
        private ICommand _screenLoadedCommand;

        /// <summary>
        /// Backing field for ViewMapCommand, enabled by CanViewMap.
        /// </summary>
        private ICommand _viewMapCmd;

        /// <summary>
        /// The sort command.
        /// </summary>
        private ICommand _toggleSortCommand;

        /// <summary>Initializes a new instance of the <see cref="MapsScreenViewModel "/> class.
        /// In the default constructor commands are initialized and dialogs data are configured.</summary>
        /// <param name="pluginHost">The plugin host object.</param>
        /// <param name="systemStorage">Allows access to the system database.</param>
        /// <param name="mapFactoryFactory">The map factory.</param>
        /// <param name="locator">The locator object to get view models from.</param>
        /// <param name="logger">The logger.</param>
        /// <param name="licenseManager">The license manager.</param>
        public MapsScreenViewModel(
            IPluginHost pluginHost,
            ISystemStorage systemStorage,
            IMapFactoryFactory mapFactoryFactory,
            IViewModelLocator locator,
            ILogger logger,
            MelbevoLicenseManager licenseManager)
        {
            // Only stores its dependencies. The commands are created lazily on first access to
            // their properties.
            _systemStorage = systemStorage;
            _mapFactoryFactory = mapFactoryFactory;
            _pluginHost = pluginHost;

            // The list is resolved for the Maps view context. Subscribing to its selection changes
            // keeps Description in step with the selected map.
            _mapsViewModel = locator.GetFromKernel<MapListViewModel>(MelbevoViewContext.Maps);
            _mapsViewModel.SelectedItemChanged += MapsViewModelSelectedItemChanged;

            // The new-map form is resolved for the same Maps context as the list.
            _newMapViewModel = locator.GetFromKernel<NewMapViewModel>(MelbevoViewContext.Maps);
            _logger = logger;
            _licenseManager = licenseManager;
            // When the form asks to return to the list, CloseNewMapToolbox either finishes a
            // pending copy or selects the newly added map.
            _newMapViewModel.ShowListView += CloseNewMapToolbox;

            // Sets the title once at construction. OnLoad sets it again each time the view loads.
            TitleBarMessage.SetTitleBar(Properties.Resource.MapsScreenViewModel_MapsScreenViewModel_Maps);
        }

        /// <summary>
        /// Gets the add new map command.
        /// </summary>
        /// <value>The add new map command.</value>
        public ICommand AddNewMapCommand
            =>
            _addNewMapCommand
            ?? (_addNewMapCommand = new RelayCommand(AddMap, CanAddMap));

        /// <summary>
        /// Gets the copy map command.
        /// </summary>
        /// <value>The copy map command.</value>
        public ICommand CopyMapCommand
            =>
            _copyCommand
            ?? (_copyCommand = new RelayCommand(CopySelectedMap, CanCopyMap));

        /// <summary>
        /// Gets the delete map command.
        /// </summary>
        /// <value>The delete map command.</value>
        public ICommand DeleteMapCommand
            =>
            _deleteMapCommand
            ?? (_deleteMapCommand = new RelayCommand(DeleteMap, CanDeleteMap));

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description
        {
            get
            {
                return _description;
            }

            set
            {
                _description = value;
                // Notifies bindings each time MapsViewModelSelectedItemChanged rebuilds the text,
                // including when it is cleared to empty.
                RaisePropertyChanged(() => Description);
            }
        }

        /// <summary>
        /// Gets the export map command.
        /// </summary>
        /// <value>The export map command.</value>
        public ICommand ExportMapCommand
            =>
            _exportCommand
            ?? (_exportCommand = new RelayCommand(ExportSelectedMap, CanExportMap));

        /// <summary>
        /// Gets the map view loaded command.
        /// </summary>
        /// <value>The map view loaded command.</value>
        public ICommand MapsViewLoadedCommand
            =>
            _screenLoadedCommand
            ?? (_screenLoadedCommand = new RelayCommand(OnLoad));

        /// <summary>
        /// Gets the MapsViewModel.
        /// </summary>
        /// <value>The maps view model.</value>
        public MapListViewModel MapsViewModel
        {
            get
            {
                return _mapsViewModel;
            }
        }

        /// <summary>
        /// Gets the NavigationOrder.
        /// </summary>
        public NavigationOrder NavigationOrder
        {
            get
            {
                // Passes through the plugin host's current order. OnLoad raises a change for this
                // property so bindings read it again.
                return _pluginHost.NavigationOrder;
            }
        }

        /// <summary>
        /// Gets the NewMapViewModel.
        /// </summary>
        /// <value>The new map view model.</value>
        public NewMapViewModel NewMapViewModel
        {
            get
            {
                return _newMapViewModel;
            }
        }

        /// <summary>
        /// Gets On the close command.
        /// </summary>
        /// <value>The on new map close command.</value>
        public ICommand OnCloseCommand
            =>
            _closingCOmmand
            ?? (_closingCOmmand = new RelayCommand(OnNewMapToolboxClose));

        /// <summary>
        /// Gets The view map command.
        /// </summary>
        /// <value>The view selected map command.</value>
        public ICommand ViewMapCommand
            =>
            _viewMapCmd
            ?? (_viewMapCmd = new RelayCommand(ViewSelectedMap, CanViewMap));

        /// <summary>
        /// Viewing requires everything deleting does (no copy running, plus a named selection or a
        /// multi-selection) and also a non-null SelectedMap. A multi-selection with no SelectedMap
        /// therefore gives false.
        /// </summary>
        private bool CanViewMap()
        {
            if (CanDeleteMap() == false)
            {
                return false;
            }

            if (_mapsViewModel.SelectedMap == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets Confirm delete command.
        /// </summary>
        /// <value>The confirm delete command.</value>
        protected ICommand ConfirmDeleteCommand
            =>
            _confirmdeleteMapCommand
            ?? (_confirmdeleteMapCommand = new RelayCommand(ConfirmDeleteMap, CanDeleteMap));

        /// <summary>
        /// Gets the toggle sort command.
        /// </summary>
        /// <value>The toggle sort command.</value>
        public ICommand ToggleSortCommand
            =>
            _toggleSortCommand
            ?? (_toggleSortCommand = new RelayCommand(ToggleSort, CanToggleSort));

        /// <summary>
        /// Sorting is always available, even during a copy.
        /// </summary>
        private bool CanToggleSort()
        {
            return true;
        }

        /// <summary>
        /// Cycles through MapSorters in list order and wraps at the end. With three sorters and the
        /// third selected, index 2 + 1 = 3 is not below Count 3, so the first sorter is chosen. The
        /// chosen sorter's name is saved to user settings.
        /// </summary>
        private void ToggleSort()
        {
            // With no sorter yet, the first one is selected and the method returns without saving
            // the setting.
            if (MapsViewModel.SelectedSorter == null)
            {
                MapsViewModel.SelectedSorter = MapsViewModel.MapSorters.FirstOrDefault();
                return;
            }

            // IndexOf returns -1 when the selected sorter is not in the list. The else branch then
            // falls back to the first sorter.
            int index = MapsViewModel.MapSorters.IndexOf(MapsViewModel.SelectedSorter);
            if (index >= 0 && index + 1 < MapsViewModel.MapSorters.Count)
            {
                MapsViewModel.SelectedSorter = MapsViewModel.MapSorters[index + 1];
            }
            else
            {
                MapsViewModel.SelectedSorter = MapsViewModel.MapSorters.FirstOrDefault();
            }

            // FirstOrDefault yields null when MapSorters is empty, and in that case nothing is
            // saved.
            if (MapsViewModel.SelectedSorter != null)
            {
                Properties.Settings.Default.MapSort = MapsViewModel.SelectedSorter.Name;
                Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Generates the safe copy name of the map</summary>
        /// <param name="mapName">string value of map name.</param>
        /// <returns>string safe copy map name</returns>
        [Localizable(false)]
        public static string AppendSafeCopy(string mapName)
        {
            // Counts the fixed characters of the format by removing its {0} placeholder, then adds
            // the name length. For example, if the fixed text were 7 characters and the name 48,
            // the total is 55, so charRemove is 5 and the name is cut to 43, giving a 50-character
            // result. A null mapName throws on Length.
            var mapNameLength = mapName.Length + Properties.Resource.AppendCopyFormat.Replace("{0}", string.Empty).Length ;
            int charRemove = mapNameLength - MaximumMapNameLength;

            if (charRemove > 0)
            {
                mapName = mapName.Substring(0, mapName.Length - charRemove);
            }

            return string.Format(CultureInfo.CurrentCulture, Properties.Resource.AppendCopyFormat, mapName);
        }

        /// <summary>
        /// Adds a map object.
        /// </summary>
        public void AddMap()
        {
            // Sends the NewMap message on the toolbox navigation token to open the new-map form,
            // then clears FromHarvest. CloseNewMapToolbox then treats the form as opened from this
            // screen. CopySelectedMap calls this first and sets IsCopy afterwards.
            Messenger.Default.Send(new GenericMessage<string>("NewMap"), ToolboxNavigation.Token);
            this.NewMapViewModel.FromHarvest = false;
        }

        /// <summary>
        /// Checks if map can be added or not.
        /// </summary>
        /// <returns>A value indicating whether the new map can be added or not.</returns>
        public bool CanAddMap()
        {
            // Adding a map is blocked only while the copy worker runs.
            if (_isCopying)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// A value indicating whether the copy map can be copied or not.
        /// </summary>
        /// <returns>True if this instance can s map can be s copied; otherwise, false.</returns>
        public bool CanCopyMap()
        {
            // Copying works on one map at a time: more than one entry in SelectedMaps disables it.
            // The map must also be a selected, named map that is not a sub-map, since sub-maps are
            // copied along with their parent.
            if (_mapsViewModel.SelectedMaps != null && _mapsViewModel.SelectedMaps.Count > 1)
            {
                return false;
            }

            if (_isCopying)
            {
                return false;
            }

            if (_mapsViewModel.SelectedMap != null && _mapsViewModel.SelectedMap.DisplayName.Length > 0 && !_mapsViewModel.SelectedMap.IsSubMap)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A value indicating whether the selected map can be deleted or not.
        /// </summary>
        /// <returns>True if this instance can s map can be deleted; otherwise, false.</returns>
        public bool CanDeleteMap()
        {
            // True when no copy is running and there is a named SelectedMap or any entry in
            // SelectedMaps. A multi-selection alone is enough even without SelectedMap.
            if (_isCopying)
            {
                return false;
            }

            if ((_mapsViewModel.SelectedMap != null && _mapsViewModel.SelectedMap.DisplayName.Length > 0) || _mapsViewModel.SelectedMaps.Count > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Check if map can be exported or not.
        /// </summary>
        /// <returns>A value indicating whether the selected map can be exported or not.</returns>
        public bool CanExportMap()
        {
            // The license is checked first. A null provision makes license?.LicenseState null,
            // which is not Valid, so export is disabled.
            LicenseProvision license = _licenseManager.GetActiveLicenseProvision();

            if (license?.LicenseState != LicenseState.Valid)
            {
                return false;
            }

            if (_isCopying)
            {
                return false;
            }

            // A multi-selection is exportable on its own. ShowCsvExportToolbox then exports that
            // whole set.
            if (_mapsViewModel.SelectedMaps.Count > 1)
            {
                return true;
            }

            if (_mapsViewModel.SelectedMap != null && _mapsViewModel.SelectedMap.DisplayName.Length > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Deletes the selected map.
        /// </summary>
        public void DeleteMap()
        {
            // Only asks for confirmation. The Yes action runs ConfirmDeleteCommand and No does
            // nothing. With more than one map selected, the title names the first map and the
            // count of the others; for example, four selected maps give the first name and 3.
            if (_mapsViewModel.SelectedMaps.Count > 1)
            {
                string titleText = string.Format(Properties.Resource.MapsScreenViewModel_DeleteMap__0__and__1__others, _mapsViewModel.SelectedMaps.First().DisplayName, _mapsViewModel.SelectedMaps.Count - 1);
                UserNotification.SendWarning(
                    string.Format(
                        CultureInfo.CurrentCulture,
                        Properties.Resource
                            .MapsScreenViewModel_DeleteMap_You_are_about_to_delete_a_map___0_____This_cannot_be_undone___Are_you_sure_you_want_to_continue_,
                        titleText),
                    Properties.Resource.HarvestViewModel_HandleNotifications_Are_you_sure_,
                    ConfirmDeleteCommand.ToNotificationAction(Properties.Resource.Yes_Button_Text),
                    UserNotificationAction.NoOp(Properties.Resource.No_Button_Text));
            }
            else
            {
                // The single-map warning uses SelectedMap's display name, so SelectedMap must be
                // set here.
                UserNotification.SendWarning(
                    string.Format(
                        CultureInfo.CurrentCulture,
                        Properties.Resource
                            .MapsScreenViewModel_DeleteMap_You_are_about_to_delete_a_map___0_____This_cannot_be_undone___Are_you_sure_you_want_to_continue_,
                        MapsViewModel.SelectedMap.DisplayName),
                    Properties.Resource.HarvestViewModel_HandleNotifications_Are_you_sure_,
                    ConfirmDeleteCommand.ToNotificationAction(Properties.Resource.Yes_Button_Text),
                    UserNotificationAction.NoOp(Properties.Resource.No_Button_Text));
            }
        }

        /// <summary>
        /// Handles the new-map form returning to the list. For a copy, it shows a cancellable wait
        /// toolbox and starts the worker that copies the data into the newly named map. In every
        /// case it reloads the list and selects the entry whose name matches the one just added.
        /// </summary>
        private void CloseNewMapToolbox(object sender, ShowListViewArgs e)
        {
            if (NewMapViewModel.IsCopy)
            {
                this._logger.Debug("Finishing map copy");
                // Set before the worker starts, so every Can* check turns false at once and the
                // selection cannot be copied or deleted mid-copy.
                _isCopying = true;

                WaitToolboxViewModel.Header = string.Format(CultureInfo.CurrentCulture, Properties.Resource.MapsScreenViewModel_CloseNewMapToolbox_Copying__0_, _mapsViewModel.SelectedMap.DisplayName);
                WaitToolboxViewModel.Message = Properties.Resource.MapsScreenViewModel_CloseNewMapToolbox_Copying_map_info___;
                WaitToolboxViewModel.ShowCancel = true;
                // Cancel in the wait toolbox calls CancelAsync on the worker. FinishMapCopy
                // notices this at its next cancellation check.
                WaitToolboxViewModel.Instance.WaitToolboxCancelled += OnWaitToolboxCancelled;

                WaitToolboxViewModel.ShowWaitToolbox();

                // Target name and source map are stored in fields before the worker runs.
                // FinishMapCopy and OnCopyCompleted read them from there.
                _mapNameToCopy = e.MapNameAdded;
                _mapToCopyFrom = _mapsViewModel.SelectedMap;

                // A new worker is created for each copy. It supports cancellation, and
                // OnCopyCompleted runs when it ends, whether by success, cancel or error.
                _finishCopyThread = new BackgroundWorker();
                _finishCopyThread.DoWork += FinishMapCopy;
                _finishCopyThread.WorkerSupportsCancellation = true;
                _finishCopyThread.WorkerReportsProgress = true;
                _finishCopyThread.ProgressChanged += OnCopyProgressChanged;
                _finishCopyThread.RunWorkerCompleted += OnCopyCompleted;

                // The event args are passed as the worker argument so FinishMapCopy can read
                // MapNameAdded.
                _finishCopyThread.RunWorkerAsync(e);
            }

            // Reloads the list so the newly added map appears before it is selected below.
            _mapsViewModel.SetupMapCollection();

            // Only a plain add from this screen closes the toolbox here. For a copy, the wait
            // toolbox is left to OnCopyCompleted.
            if (NewMapViewModel.FromHarvest == false && NewMapViewModel.IsCopy == false)
            {
                Messenger.Default.Send(new GenericMessage<string>("CloseToolbox"), ToolboxNavigation.Token);
            }

            // FirstOrDefault gives null if no entry matches, which clears the selection and
            // empties Description.
            var mapInfoViewModel = MapsViewModel.Maps.FirstOrDefault(map => map.DisplayName == e.MapNameAdded);

            MapsViewModel.SelectedMap = mapInfoViewModel;
        }

        /// <summary>
        /// Yes action of the delete warning. With no multi-selection it deletes SelectedMap.
        /// Otherwise it deletes each selected map in turn and deselects it, and one failure does
        /// not stop the rest, because DeleteMap catches its own errors.
        /// </summary>
        private void ConfirmDeleteMap()
        {
            if (_mapsViewModel.SelectedMaps == null || _mapsViewModel.SelectedMaps.Count == 0)
            {
                DeleteMap(_mapsViewModel.SelectedMap);
            }
            else
            {
                // Loops over a snapshot, so the loop is unaffected if SelectedMaps changes while
                // maps are deleted and deselected.
                var mapViewsModels = new List<MapInfoViewModel>(_mapsViewModel.SelectedMaps);
                foreach (MapInfoViewModel mapInfoViewModel in mapViewsModels)
                {
                    DeleteMap(mapInfoViewModel);
                    mapInfoViewModel.IsSelected = false;
                }
            }

            // Afterwards selects the first remaining map, or null when the list is empty.
            _mapsViewModel.SelectedMap = _mapsViewModel.Maps.FirstOrDefault();
        }

        /// <summary>
        /// Deletes one map or sub-map. Each plugin management service is asked first, and the first
        /// one that sets cancel stops this deletion; later plugins are not asked. Errors are logged
        /// and shown rather than rethrown, and the list is not reloaded in that case.
        /// </summary>
        private void DeleteMap(MapInfoViewModel mapToDelete)
        {
            try
            {
                // call delete maps on all plugins
                if (_pluginHost.MapButtonProviderServices != null)
                {
                    foreach (IPluginService<IMapButtonProvider> pluginService in _pluginHost.MapButtonProviderServices.AllServices)
                    {
                        IMapManagementService managementService = pluginService.ServiceInterface as IMapManagementService;
                        if (managementService != null)
                        {
                            bool cancel = false;
                            managementService.OnDeleteMap(mapToDelete, ref cancel);
                            if (cancel)
                            {
                                _logger.InfoFormatted("{0} prevented deletion of map {1}", pluginService.Plugin.Name, mapToDelete.DisplayName);
                                return;
                            }
                        }
                    }
                }

                // A sub-map exists only as a system record keyed by parent name and sub-map name,
                // so no file is touched.
                if (mapToDelete.IsSubMap)
                {
                    _systemStorage.DeleteSubMap(mapToDelete.MapInfo.Name, mapToDelete.DisplayName);
                }
                else
                {
                    // Releases the last opened storage before its file is deleted.
                    if (_mapStorage != null)
                    {
                        _mapStorage.Dispose();
                        _mapStorage = null;
                    }

                    // The directory is read before the file is deleted, so that the folder can be
                    // removed afterwards. GetDirectoryName returns null for a root path, and the
                    // folder step is then skipped.
                    string mapDir = Path.GetDirectoryName(mapToDelete.MapInfo.Path);

                    File.Delete(mapToDelete.MapInfo.Path);
                    _systemStorage.DeleteMap(mapToDelete.MapInfo.Name);

                    // Only files are checked. A non-recursive Directory.Delete throws if the
                    // folder still holds subdirectories, and the catch below reports that.
                    if(mapDir != null)
                    {
                        // Make sure there are no other files before deleting the directory (Shouldn't be any, but just in case)
                        if (Directory.GetFiles(mapDir).Any() == false)
                        {
                            Directory.Delete(mapDir);
                        }
                        else
                        {
                            _logger.WarnFormatted("There were unexpected files contained in {0} so the directory will not be deleted.", mapDir);
                        }
                    }
                }

                // Reached only when the map was actually removed; a plugin veto returns before
                // this.
                _mapsViewModel.SetupMapCollection();
            }
            catch (Exception e)
            {
                this._logger.Error(e.Message, e);
                UserNotification.SendError(e.Message, Properties.Resource.MapsScreenViewModel_ConfirmDeleteMap_Unable_to_delete_map_);
            }
        }

        /// <summary>
        /// First stage of a copy. It reads the source map's info, either the cached StorageMapInfo
        /// or by opening the map file. It then opens the new-map form in copy mode with its grid
        /// shown, prefilled with a shortened copy name and all layout values of the source. The
        /// form's close then leads to CloseNewMapToolbox.
        /// </summary>
        private void CopySelectedMap()
        {
            MapInfoViewModel mapInfoView = _mapsViewModel.SelectedMap;

            MapInfo mapInfo;
            if (mapInfoView.StorageMapInfo != null)
            {
                mapInfo = mapInfoView.StorageMapInfo;
            }
            else
            {
                try
                {
                    // The opened storage is kept in _mapStorage. Argument exceptions from opening
                    // are reported and the copy is abandoned before the form opens.
                    _mapStorage = MapsViewModel.MapFactory.OpenMap(mapInfoView.MapInfo.Path);
                    mapInfo = _mapStorage.GetMapInfo();
                }
                catch (ArgumentNullException ex)
                {
                    UserNotification.SendError(ex.Message, Properties.Resource.MapsScreenViewModel_CopySelectedMap_Copy_Failed);
                    return;
                }
                catch (ArgumentException ex)
                {
                    UserNotification.SendError(ex.Message, Properties.Resource.MapsScreenViewModel_CopySelectedMap_Copy_Failed);
                    return;
                }
            }

            // AddMap clears FromHarvest, and IsCopy is set after it so that CloseNewMapToolbox
            // takes the copy branch when the form closes.
            AddMap();
            NewMapViewModel.IsCopy = true;
            NewMapViewModel.NewMapTypeSelectionVisibility = Visibility.Collapsed;
            NewMapViewModel.NewMapGridVisibility = Visibility.Visible;

            string mapName = AppendSafeCopy(mapInfo.Name);

            NewMapViewModel.NewMapName = mapName;
            NewMapViewModel.NewMapDescription = mapInfo.Description;

            // RangesRows and FourRow fill the same range and row fields and differ only in which
            // type box is checked. StandardPlots fills the plot fields and pattern choices. Any
            // other map type leaves the form fields as they were.
            switch (mapInfo.MapType)
            {
                case MapType.RangesRows:
                    NewMapViewModel.NewMapRangeRowIsChecked = true;
                    // Invariant culture keeps the prefilled numbers independent of the user's
                    // locale.
                    NewMapViewModel.RangeRowRangeIncrementText = mapInfo.RangeIncrement.ToString(CultureInfo.InvariantCulture);
                    NewMapViewModel.RangeRowRowIncrementText = mapInfo.RowIncrement.ToString(CultureInfo.InvariantCulture);
                    NewMapViewModel.RangeRowRangesDeepText = mapInfo.MapSize.RangesDeep.ToString(CultureInfo.InvariantCulture);
                    NewMapViewModel.RangeRowRowsWideText = mapInfo.MapSize.RowsWide.ToString(CultureInfo.InvariantCulture);
                    NewMapViewModel.RangeRowStartingRangeText = mapInfo.StartPlotPosition.Range.ToString(CultureInfo.InvariantCulture);
                    NewMapViewModel.RangeRowStartingRowText = mapInfo.StartPlotPosition.Row.ToString(CultureInfo.InvariantCulture);
                    break;
                case MapType.FourRow:
                    NewMapViewModel.NewMapFourRowChecked = true;
                    NewMapViewModel.RangeRowRangeIncrementText = mapInfo.RangeIncrement.ToString(CultureInfo.InvariantCulture);
                    NewMapViewModel.RangeRowRowIncrementText = mapInfo.RowIncrement.ToString(CultureInfo.InvariantCulture);
                    NewMapViewModel.RangeRowRangesDeepText = mapInfo.MapSize.RangesDeep.ToString(CultureInfo.InvariantCulture);
                    NewMapViewModel.RangeRowRowsWideText = mapInfo.MapSize.RowsWide.ToString(CultureInfo.InvariantCulture);
                    NewMapViewModel.RangeRowStartingRangeText = mapInfo.StartPlotPosition.Range.ToString(CultureInfo.InvariantCulture);
                    NewMapViewModel.RangeRowStartingRowText = mapInfo.StartPlotPosition.Row.ToString(CultureInfo.InvariantCulture);
                    break;
                case MapType.StandardPlots:
                    NewMapViewModel.NewMapStandardPlotIsChecked = true;
                    NewMapViewModel.StandardPlotReplicationIncrement = mapInfo.RepIncrement.ToString(CultureInfo.InvariantCulture);
                    NewMapViewModel.StandardPlotPlotIncrement = mapInfo.PlotIncrement.ToString(CultureInfo.InvariantCulture);
                    NewMapViewModel.StandardPlotPlotsPerReplication = mapInfo.PlotsPerRep.ToString(CultureInfo.InvariantCulture);
                    NewMapViewModel.StandardPlotRangesDeep = mapInfo.MapSize.RangesDeep.ToString(CultureInfo.InvariantCulture);
                    NewMapViewModel.StandardPlotRowsWide = mapInfo.MapSize.RowsWide.ToString(CultureInfo.InvariantCulture);
                    NewMapViewModel.StandardPlotStartingId = mapInfo.StartingPlotIdentifier.ToString(CultureInfo.InvariantCulture);

                    // Each branch sets both boxes, so exactly one direction is checked. A value
                    // outside these two cases leaves both unchanged.
                    switch (mapInfo.PatternDirection)
                    {
                        case PatternDirection.HorizontalPattern:
                            NewMapViewModel.HorizontalIsChecked = true;
                            NewMapViewModel.VerticalIsChecked = false;
                            break;
                        case PatternDirection.VerticalPattern:
                            NewMapViewModel.VerticalIsChecked = true;
                            NewMapViewModel.HorizontalIsChecked = false;
                            break;
                    }

                    // Same scheme as the direction: each case sets both pattern boxes explicitly.
                    switch (mapInfo.LayoutPattern)
                    {
                        case LayoutPattern.SequentialPattern:
                            NewMapViewModel.SequentialPatternIsChecked = true;
                            NewMapViewModel.SerpintinePatternIsChecked = false;
                            break;
                        case LayoutPattern.SerpintinePattern:
                            NewMapViewModel.SequentialPatternIsChecked = false;
                            NewMapViewModel.SerpintinePatternIsChecked = true;
                            break;
                    }

                    break;
            }
        }

        /// <summary>
        /// Export shows the CSV export toolbox for the current selection.
        /// </summary>
        private void ExportSelectedMap()
        {
            ShowCsvExportToolbox();
        }

        /// <summary>
        /// Worker body for the second copy stage. It opens the source and the target file, then
        /// copies in order: sub-maps, identifier definitions, the renamed map info, and
        /// per-position plot status and identifier values. All of it happens inside one transaction
        /// on the target, committed only at the end. Plugins are then told of the copy and both
        /// storages are disposed.
        /// </summary>
        private void FinishMapCopy(object sender, DoWorkEventArgs args)
        {
            this._logger.Debug("Completing map copy");
            var worker = (BackgroundWorker)sender;
            var mapInfoArgs = (ShowListViewArgs)args.Argument;

            // The source map is captured by CloseNewMapToolbox before the worker starts, so a
            // later change of SelectedMap does not affect it.
            MapInfoViewModel map = _mapToCopyFrom;
            // Sub-map records are looked up by the source display name. CanCopyMap only allows
            // full maps, so this is the parent name.
            Collection<SystemSubMapInfo> subMaps = _systemStorage.GetSubMaps(map.DisplayName);

            IMapFactory mapFactory = _mapFactoryFactory.CreateMapFactory();
            _mapStorage = MapsViewModel.MapFactory.OpenMap(map.MapInfo.Path);
            // Target path is MapsDataRoot, then a folder named after the new map, then that name
            // plus .hmf. For a name N this gives MapsDataRoot\N\N.hmf, the same formula
            // OnCopyCompleted uses to delete a failed copy.
            var newMapPath = Path.Combine(Locations.MapsDataRoot, mapInfoArgs.MapNameAdded, mapInfoArgs.MapNameAdded + ".hmf");
            var newMapStorage = mapFactory.OpenMap(newMapPath);

            WaitToolboxViewModel.Message = Properties.Resource.MapsScreenViewModel_FinishMapCopy_Copying_sub_maps___;
            // Every write to the target happens inside this transaction. The cancel paths dispose
            // the storages without committing.
            newMapStorage.BeginTransaction();
            if (subMaps != null && subMaps.Count > 0)
            {
                foreach (SystemSubMapInfo subMapInfo in subMaps)
                {
                    if (worker.CancellationPending)
                    {
                        // Setting Cancel makes OnCopyCompleted see Cancelled, so it deletes the
                        // partial file and the system record.
                        args.Cancel = true;
                        _isCopying = false;

                        _mapStorage.Dispose();
                        newMapStorage.Dispose();

                        return;
                    }

                    // Sub-maps missing from the source file are logged and skipped. Each copied
                    // sub-map gets a system record under the new parent name with the same name
                    // and description.
                    SubMapInfo subMap = _mapStorage.GetSubMapInfo(subMapInfo.Name);
                    if (subMap != null)
                    {
                        newMapStorage.SaveSubMapInfo(subMap);
                        _systemStorage.SaveSubMap(new SystemSubMapInfo(subMapInfo.Name, mapInfoArgs.MapNameAdded)
                        {
                            Description = subMapInfo.Description
                        });
                    }
                    else
                    {
                        _logger.Debug("Could not find sub-map " + subMapInfo.Name);
                    }
                }
            }

            WaitToolboxViewModel.Message = Properties.Resource.MapsScreenViewModel_FinishMapCopy_Copying_identifiers___;
            // Identifier definitions are all copied before any identifier values.
            IList<Identifier> identifiers = _mapStorage.GetAllIdentifiers();
            foreach (Identifier identifier in identifiers)
            {
                newMapStorage.SaveIdentifier(identifier);
            }

            // After the definitions are saved, the reserved range/row identifier is dropped from
            // the list used for per-position values. The loop below also skips any identifier
            // named RangeRow.
            identifiers.Remove(ReservedIdentifiers.RangeRowIdentifier);

            MapInfo mapInfo = _mapStorage.GetMapInfo();

            // Only the name changes. Everything else in the source map info is written to the
            // target as is.
            mapInfo.Name = mapInfoArgs.MapNameAdded;
            newMapStorage.UpdateMapInfo(mapInfo);

            // Used for the progress text. A map 10 ranges deep and 4 rows wide gives 40, and the
            // message then counts 1 of 40 up to 40 of 40.
            int totalPlots = mapInfo.MapSize.RangesDeep * mapInfo.MapSize.RowsWide;
            var plotCount = 0;

            // Positions are 1-based, visiting each row of a range before moving to the next range.
            for (var i = 1; i <= mapInfo.MapSize.RangesDeep; i++)
            {
                for (var j = 1; j <= mapInfo.MapSize.RowsWide; j++)
                {
                    var pos = new PlotKey(i, j);
                    Plot plot = _mapStorage.GetPlot(pos);
                    // Only visited plots are copied, and only their position, sub-position and
                    // status. Positions without such a plot still have their identifier values
                    // copied.
                    if (plot != null && plot.Status != PlotStatus.NotVisited)
                    {
                        var plotToSave = new Plot(plot.Position, plot.SubPosition) { Status = plot.Status };
                        newMapStorage.SavePlot(plotToSave);
                    }

                    foreach (Identifier identifier in identifiers)
                    {
                        if (identifier.Name == "RangeRow")
                        {
                            continue;
                        }

                        // Cancellation is checked for each identifier at each position, so a large
                        // map stops without finishing the current plot.
                        if (worker.CancellationPending)
                        {
                            this._logger.Debug("Cancelling copy");
                            args.Cancel = true;
                            _isCopying = false;

                            _mapStorage.Dispose();
                            newMapStorage.Dispose();

                            return;
                        }

                        // Positions with no value for an identifier are logged and skipped.
                        IdentifierData identifierData = _mapStorage.GetIdentifierData(new IdentifierDataKey(identifier.Name, pos));
                        if (identifierData == null)
                        {
                            this._logger.Debug("no identifier data for " + identifier.Name + " at position " + i + ", " + j);
                            continue;
                        }

                        // Each value is saved through the overload matching its declared type.
                        // Doubles go through Convert with the current culture. An unknown type
                        // throws, which ends the worker with an error, and OnCopyCompleted then
                        // removes the partial copy.
                        switch (identifierData.IdentifierType)
                        {
                            case DataType.Int:
                                newMapStorage.SaveIdentifierData((int)identifierData.Value, identifierData.IdentifierDataKey);
                                break;
                            case DataType.Double:
                                newMapStorage.SaveIdentifierData(Convert.ToDouble(identifierData.Value, CultureInfo.CurrentCulture), identifierData.IdentifierDataKey);
                                break;
                            case DataType.DateTime:
                                newMapStorage.SaveIdentifierData((DateTime)identifierData.Value, identifierData.IdentifierDataKey);
                                break;
                            case DataType.String:
                                newMapStorage.SaveIdentifierData((string)identifierData.Value, identifierData.IdentifierDataKey);
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    }

                    plotCount++;
                    WaitToolboxViewModel.Message = string.Format(CultureInfo.CurrentCulture, Properties.Resource.MapsScreenViewModel_FinishMapCopy_Copying_identifiers______0___1__, plotCount, totalPlots);
                }
            }

            this._logger.Debug("Copy finished, closing databases");
            WaitToolboxViewModel.Message = Properties.Resource.MapsScreenViewModel_FinishMapCopy_Closing_databases___;

            // Commits only after all sub-maps, identifiers and plots are written. Plugins below
            // then receive the renamed info, the new path and both storages still open.
            newMapStorage.CommitTransaction();

            // call copy maps on all plugins
            if (_pluginHost.MapButtonProviderServices != null)
            {
                foreach (IPluginService<IMapButtonProvider> pluginService in _pluginHost.MapButtonProviderServices.AllServices)
                {
                    if (pluginService.ServiceInterface is IMapManagementService managementService)
                    {
                        managementService.OnMapCopy(mapInfo, newMapPath, newMapStorage, _mapStorage);
                    }
                }
            }

            newMapStorage.Dispose();
            _mapStorage.Dispose();

            // Cleared here on success; OnCopyCompleted clears it again in every outcome.
            _isCopying = false;
        }

        /// <summary>
        /// Rebuilds Description from the new selection's name, description and long creation date.
        /// Sub-maps add their parent name and file path, and full maps add their file path. A null
        /// selection empties the text.
        /// </summary>
        private void MapsViewModelSelectedItemChanged(object sender, SelectedMapChangedEventArgs e)
        {
            if (e.NewSelectedItem != null)
            {
                MapInfoViewModel map = e.NewSelectedItem;

                Description = string.Format(CultureInfo.CurrentCulture, Properties.Resource.MapsScreenViewModel_MapsViewModelSelectedItemChanged_, e.NewSelectedItem.DisplayName, e.NewSelectedItem.Description, e.NewSelectedItem.CreationDate.ToLongDateString());

                if (map.IsSubMap)
                {
                    Description += string.Format(CultureInfo.CurrentCulture, Properties.Resource.PartenMapAndFileLocation, map.MapInfo.Name, map.MapInfo.Path);
                }
                else
                {
                    Description += string.Format(CultureInfo.CurrentCulture, Properties.Resource.FileLocation_0, map.MapInfo.Path);
                }
            }
            else
            {
                Description = string.Empty;
            }
        }

        /// <summary>
        /// Runs when the copy worker ends. On cancel or error it removes the partly written map file and its
        /// system entry by name, then reloads the list and tries to select the copied map.
        /// </summary>
        private void OnCopyCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Worker exceptions, such as the unknown data type case in FinishMapCopy, are logged
            // and shown before cleanup.
            if (e.Error != null)
            {
                this._logger.Error(e.Error.Message, e.Error);
                UserNotification.SendError(e.Error.Message, Properties.Resource.MapsScreenViewModel_CopySelectedMap_Copy_Failed);
            }

            if (e.Cancelled || e.Error != null)
            {
                // Failures while removing the partial copy are only logged, so the reload and
                // toolbox reset below still run.
                try
                {
                    if (_mapStorage != null)
                    {
                        _mapStorage.Dispose();
                        _mapStorage = null;
                    }

                    // Same path formula FinishMapCopy used to create the target.
                    var mapPath = Path.Combine(Locations.MapsDataRoot, _mapNameToCopy, _mapNameToCopy + ".hmf");
                    File.Delete(mapPath);
                    _systemStorage.DeleteMap(_mapNameToCopy);
                }
                catch (Exception ex)
                {
                    this._logger.Error("Failed to delete copied map on cancel", ex);
                }
            }

            MapsViewModel.SetupMapCollection();

            // Only the first entry with the copy's name is selected.
            foreach (MapInfoViewModel map in MapsViewModel.Maps.Where(map => map.DisplayName == _mapNameToCopy))
            {
                MapsViewModel.SelectedMap = map;

                break;
            }

            _isCopying = false;
            NewMapViewModel.IsCopy = false;
            WaitToolboxViewModel.HideToolbox();
            // Asks WPF to requery CanExecute, so commands disabled during the copy become enabled
            // now that _isCopying is false.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Shows the worker's UserState as the wait message. A non-string state yields a null
        /// message.
        /// </summary>
        private void OnCopyProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            this._logger.Debug("WAIT MESSAGE: " + e.UserState);
            WaitToolboxViewModel.Message = e.UserState as string;
        }

        /// <summary>
        /// Runs on every view load: it resets the title, clears the search text, reloads the map
        /// list and re-reads NavigationOrder.
        /// </summary>
        private void OnLoad()
        {
            TitleBarMessage.SetTitleBar(Properties.Resource.MapsScreenViewModel_MapsScreenViewModel_Maps);
            _mapsViewModel.SearchText = string.Empty;
            _mapsViewModel.SetupMapCollection();

            this.RaisePropertyChanged(() => NavigationOrder);
        }

        /// <summary>
        /// Resets the new-map form. The toolbox is closed only when the form's back command cannot
        /// run; otherwise it stays open.
        /// </summary>
        private void OnNewMapToolboxClose()
        {
            NewMapViewModel.ResetNewMap();
            if (!NewMapViewModel.BackButtonCommand.CanExecute(null))
            {
                ToolboxNavigation.Close();
            }
        }

        /// <summary>
        /// Only requests cancellation. FinishMapCopy stops at its next check, and OnCopyCompleted
        /// does the cleanup.
        /// </summary>
        private void OnWaitToolboxCancelled(object sender, ToolboxCancelledEventArgs e)
        {
            _finishCopyThread.CancelAsync();
        }

        /// <summary>
        /// Exports the multi-selection when there is one, or otherwise a one-element array holding
        /// SelectedMap.
        /// </summary>
        private void ShowCsvExportToolbox()
        {
            if (_mapsViewModel.SelectedMaps.Count > 0)
            {
                ExportMapViewModel.Show(_mapsViewModel.SelectedMaps);
            }
            else
            {
                ExportMapViewModel.Show(new[] { _mapsViewModel.SelectedMap });
            }
        }

        /// <summary>
        /// Opens a sub-map through its parent's path and sub-map name, or a full map through its
        /// path, and keeps the storage in _mapStorage. It then shows the plot selector with no
        /// start position for sub-maps and position 1,1 for full maps. Any failure is logged and
        /// shown with its message.
        /// </summary>
        private void ViewSelectedMap()
        {
            try
            {
                _mapStorage = _mapsViewModel.SelectedMap.IsSubMap
                    ? MapsViewModel.MapFactory.OpenMap(_mapsViewModel.SelectedMap.MapInfo.Path, _mapsViewModel.SelectedMap.SubMapInfo.Name)
                    : MapsViewModel.MapFactory.OpenMap(_mapsViewModel.SelectedMap.MapInfo.Path);

                LightboxMessage.ShowLightbox(_mapsViewModel.SelectedMap.IsSubMap ? new PlotSelectorViewModel.PlotSelectorMessage(null) : new PlotSelectorViewModel.PlotSelectorMessage(new PlotPosition(1, 1)));
            }
            catch (Exception e)
            {
                _logger.Error(e.Message, e);
                UserNotification.SendError(Properties.Resource.MapsScreenViewModel_ViewSelectedMap_Could_not_display_map__ + e.Message, Properties.Resource.MapsScreenViewModel_ViewSelectedMap_Error_Opening_Map);
            }
        }
    }
}
