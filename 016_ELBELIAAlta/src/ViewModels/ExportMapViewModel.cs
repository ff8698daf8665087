/*
 * Exports each map listed in an ExportMapMessage to a CSV file, one map after another, inside a
 * lightbox. OnLightboxLoad sets the index to -1 and calls AdvanceNextExport. That method picks the
 * next map, proposes a file path and loads the map's identifiers and traits on a background task.
 * Pressing OK checks the target path, then ConfirmStartExport runs StartExport on a worker thread.
 * StartExport picks plugin exporters or the built-in MapExporter. Afterwards the lightbox either
 * closes or moves to the next map. _currentIndex, _exporter and _cancelNotification are shared
 * across these steps, and closing during an export asks whether to cancel the running exporter.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Spatial;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Views.Controls;
using ELBELIA.Plugins.Hosting;
using ELBELIA.Plugins.Services;
using JS.Common.Logging;
using Mvvm.Overlay;
using Mvvm.Overlay.Lightboxes;
using Mvvm.Overlay.Notification;
using Mvvm.Overlay.ViewModels;

namespace ELBELIA.Alta.ViewModels
{
    /// <summary>
    ///     This view model handles exporting one or more maps to CSV files.
    /// </summary>
    public class ExportMapViewModel : LightboxViewModel<ExportMapMessage>
    {
        private readonly IMapFactory _mapFactory;
        private readonly IPluginHost _pluginHost;
        private readonly ILogger _logger;
        private MapInfoViewModel _mapInfoViewModel;
        private string _headerText;
        private ICommand _okCommand;
        private bool _isExporting;
        private string _exportFilepath;
        private ICommand _browseCommand;
        private ICommand _downCommand;
        private ICommand _upCommand;
        private ObservableCollection<SpatialAttributeViewModel> _identifiers;
        private SpatialAttributeViewModel _selectedId;
        private bool _showAdvanced;
        private IList<SpatialAttributeViewModel> _selectableTraits;
        private ObservableCollection<SpatialAttributeViewModel> _selectedTraits;
        private bool _selectAll;
        private bool _includeCycleData;
        private int _exportProgress;
        /// <summary>
        /// Exporter for the map currently being written; StartExport replaces it for every map, and
        /// the cancel action in CloseLightbox calls Cancel on it while holding the lock on this
        /// instance.
        /// </summary>
        private IMapExporter _exporter;
        /// <summary>
        /// Prompt shown when the user tries to close during an export; StartExport dismisses it,
        /// under the same lock, once an export finishes without error.
        /// </summary>
        private UserNotification _cancelNotification;
        private const string CsvFileExtension = ".csv";
        /// <summary>
        /// Position in CurrentLightboxMessage.Maps of the map being handled; it is -1 before the
        /// first map and AdvanceNextExport increments it before reading the list.
        /// </summary>
        private int _currentIndex;

        /// <summary>
        ///     Constructs the export map view model.
        /// </summary>
        public ExportMapViewModel(IMapFactory mapFactory, IPluginHost pluginHost, ILogger logger)
        {
            _mapFactory = mapFactory;
            _pluginHost = pluginHost;
            _logger = logger;
        }

        /// <summary>
        ///     Gets or sets the header text.
        /// </summary>
        public string HeaderText
        {
            get => _headerText;

            set => Set(ref _headerText, value);
        }

        /// <summary>
        ///     Gets the OK command.
        /// </summary>
        public ICommand OkCommand => _okCommand ?? (_okCommand = new RelayCommand(SelectOk, CanSelectOk));

        /// <summary>
        ///     Gets or sets whether an export is in progress.
        /// </summary>
        public bool IsExporting
        {
            get => _isExporting;

            set => Set(ref _isExporting, value);
        }

        public string ExportFilepath
        {
            get => _exportFilepath;

            set => Set(ref _exportFilepath, value);
        }

        public ICommand BrowseCommand => _browseCommand ?? (_browseCommand = new RelayCommand(Browse));


        public ICommand DownButtonCommand => _downCommand ?? (_downCommand = new RelayCommand(MoveSelectedIdentifierDown, CanMoveSelectedIdentifierDown));
        public ICommand UpButtonCommand => _upCommand ?? (_upCommand = new RelayCommand(MoveSelectedIdentifierUp, CanMoveSelectedIdentifierUp));

        /// <summary>
        ///  Identifiers in the order that will be exported.
        /// </summary>
        public ObservableCollection<SpatialAttributeViewModel> Identifiers
        {
            get => _identifiers;
            set => Set(ref _identifiers, value);
        }

        /// <summary>
        /// Currently selected Identifier. Used to move Identifier up and down
        /// </summary>
        public SpatialAttributeViewModel SelectedIdentifier
        {
            get => _selectedId;
            set => Set(ref _selectedId, value);
        }

        /// <summary>
        /// Whether the advanced export options are shown.
        /// </summary>
        public bool ShowAdvanced
        {
            get => _showAdvanced;
            set => Set(ref _showAdvanced, value);
        }

        /// <summary>
        /// Traits the user can select to export
        /// </summary>
        public IList<SpatialAttributeViewModel> SelectableTraits
        {
            get => _selectableTraits;
            set => Set(ref _selectableTraits, value);
        }

        /// <summary>
        /// List of user selected Traits
        /// </summary>
        public ObservableCollection<SpatialAttributeViewModel> SelectedTraits
        {
            get => _selectedTraits;
            set
            {
                // Detach from the old collection before swapping, so a replaced collection no
                // longer drives the selection flags.
                if (_selectedTraits != null)
                    _selectedTraits.CollectionChanged -= WhenSelectedTraitsChange;
                _selectedTraits = value;
                if (_selectedTraits != null)
                    _selectedTraits.CollectionChanged += WhenSelectedTraitsChange;
                // This setter manages event subscriptions itself, so it raises the change
                // notification explicitly instead of going through Set.
                RaisePropertyChanged(() => SelectedTraits);
            }
        }

        /// <summary>
        /// Selects/clears all SelectableTraits into SelectedTraits 
        /// </summary>
        public bool SelectAll
        {
            get => _selectAll;
            set
            {
                // Nothing below runs unless Set reports a change, so assigning the current value
                // again has no effect.
                if (Set(ref _selectAll, value))
                {
                    if (_selectAll)
                    {
                        // A new collection is built rather than filled item by item, so no
                        // CollectionChanged events fire; the setter attaches the handler to the
                        // new collection.
                        SelectedTraits = new ObservableCollection<SpatialAttributeViewModel>(SelectableTraits);
                        foreach (SpatialAttributeViewModel selectableTrait in SelectedTraits)
                        {
                            selectableTrait.IsSelected = true;
                        }
                    }
                    else if (_selectedTraits != null && SelectedTraits.Count == SelectableTraits.Count)
                    {
                        foreach (SpatialAttributeViewModel selectableTrait in SelectedTraits)
                            selectableTrait.IsSelected = false;
                        SelectedTraits = new ObservableCollection<SpatialAttributeViewModel>();
                    }
                }
            }
        }

        /// <summary>
        /// Flag whether to include cycle data.
        /// </summary>
        public bool IncludeCycleData
        {
            get => _includeCycleData;

            set => Set(ref _includeCycleData, value);
        }
        
        /// <summary>
        /// Export progress in percent. Used to show user export progress.
        /// </summary>
        public int ExportProgress
        {
            get => _exportProgress;

            set => Set(ref _exportProgress, value); 
        }
        
        /// <summary>
        /// Event delegate that detects when selected traits change.
        /// </summary>
        private void WhenSelectedTraitsChange(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Removals and resets have no NewItems, and an add of fewer items than the whole
            // selectable list is partial, so either case turns SelectAll off.
            if (e.NewItems == null || e.NewItems.Count < SelectableTraits.Count)
                SelectAll = false;
            // Each selectable trait's IsSelected flag is brought in line with whether it is now in
            // SelectedTraits.
            foreach (SpatialAttributeViewModel selectableTrait in SelectableTraits)
                selectableTrait.IsSelected = SelectedTraits.Contains(selectableTrait);
            // When the user adds the last missing trait, SelectAll turns on again, and its setter
            // replaces SelectedTraits with a fresh copy of every selectable trait.
            if (SelectedTraits.Count == SelectableTraits.Count)
                SelectAll = true;
        }

        /// <summary>
        /// Enables/Disables Identifier Move Up button based on currently
        /// selected identifier
        /// </summary>
        private bool CanMoveSelectedIdentifierUp()
        {
            if (SelectedIdentifier == null)
                return false;
            // IndexOf gives -1 for an item not in the list, so this test also disables the button
            // when the selection is not one of the identifiers.
            if (Identifiers.IndexOf(SelectedIdentifier) <= 0)
                return false;
            return true;
        }

        /// <summary>
        /// Moves the currently selected Identifier up one position.
        /// </summary>
        private void MoveSelectedIdentifierUp()
        {
            if (SelectedIdentifier != null)
            {
                SpatialAttributeViewModel model = SelectedIdentifier;
                int i = Identifiers.IndexOf(model);
                // Removing at index i does not shift earlier items, so inserting at i - 1 swaps
                // the item with its upper neighbour: [A,B,C] with C selected becomes [A,B], then
                // [A,C,B].
                Identifiers.Remove(model);
                Identifiers.Insert(i - 1, model);
                // The moved item is kept as the selection so that repeated presses keep moving the
                // same identifier.
                SelectedIdentifier = model;
            }
        }

        /// <summary>
        /// Enables/Disables Identifier Move Down button based on currently
        /// selected identifier
        /// </summary>
        private bool CanMoveSelectedIdentifierDown()
        {
            if (SelectedIdentifier == null)
                return false;
            // This limit keeps i + 1 a valid insert position after the removal in
            // MoveSelectedIdentifierDown.
            if (Identifiers.IndexOf(SelectedIdentifier) >= Identifiers.Count - 1)
                return false;
            return true;
        }
        
        /// <summary>
        /// Moves the currently selected Identifier down one position.
        /// </summary>
        private void MoveSelectedIdentifierDown()
        {
            if (SelectedIdentifier != null)
            {
                SpatialAttributeViewModel model = SelectedIdentifier;
                int i = Identifiers.IndexOf(model);
                // After the removal, later items shift up one place, so inserting at i + 1 puts
                // the item just after its former next neighbour: [A,B,C] with A selected becomes
                // [B,C], then [B,A,C].
                Identifiers.Remove(model);
                Identifiers.Insert(i + 1, model);
                SelectedIdentifier = model;
            }
        }

        /// <summary>
        ///  Displays the save file dialog.
        /// </summary>
        private void Browse()
        {
            // The dialog opens in the exports folder, with only the file-name part of the current
            // path filled in. With AddExtension and DefaultExt set, .csv is appended when the user
            // types no extension.
            var saveFileDialog = new System.Windows.Forms.SaveFileDialog
            {
                InitialDirectory = Locations.ExportsDataRoot,
                DefaultExt = CsvFileExtension,
                Filter = Resource.CSVSaveFileDialogFilter,
                AddExtension = true,
                Title = HeaderText,
                FileName = Path.GetFileName(ExportFilepath)
            };

            // The path changes only when the user confirms; cancelling the dialog keeps the
            // proposed path.
            if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                ExportFilepath = saveFileDialog.FileName;
            }
        }

        /// <summary>
        /// Called to confirm if the OK command can execute.
        /// </summary>
        private bool CanSelectOk()
        {
            if (IsExporting)
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(ExportFilepath))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        ///  Called from the view when the OK button is pressed.
        /// </summary>
        private void SelectOk()
        {
            // Path.GetDirectoryName returns null for a root path, which is reported the same way
            // as a folder that does not exist.
            var directory = Path.GetDirectoryName(ExportFilepath);
            if (directory == null || !Directory.Exists(directory))
            {
                UserNotification.SendError(Resource.DirectoryNotFoundException, Resource.ExportToolboxViewModel_SelectOk_Error_occurred_creating_CSV_file_, Array.Empty<UserNotificationAction>());
                return;
            }

            // An existing file is not overwritten without asking. Answering Yes starts the export,
            // while No leaves the lightbox open on the same map.
            if (File.Exists(ExportFilepath))
            {
                UserNotification.SendWarning(string.Format(Resource.ExportToolboxViewModel_CreateCsvPackage_CSV_file_already_exists__Do_you_want_to_delete_this_file____0___, ExportFilepath),
                    Resource.Warning,
                    UserNotificationAction.ForAction(ConfirmStartExport, Resource.Yes),
                    UserNotificationAction.NoOp(Resource.No));
                return;
            }

            ConfirmStartExport();
        }

        /// <summary>
        /// This method does the actual confirm of the export operation
        /// </summary>
        private async void ConfirmStartExport()
        {
             // While this flag is set, OK is disabled and CloseLightbox offers to cancel instead
             // of closing.
             IsExporting = true;
            // The export runs on the thread pool so the view stays responsive; StartExport handles
            // its own exceptions, so the await does not throw for export errors.
            await Task.Run(() =>
            {
                StartExport();
            });
            IsExporting = false;

            // This runs whether the export succeeded, failed or was skipped. With 3 maps and index
            // 2, 2 + 1 >= 3 closes the lightbox and clears IsSelected on every map; with index 0
            // or 1 the next map is loaded.
            if (_currentIndex + 1 >= CurrentLightboxMessage.Maps.Count)
            {
               HideLightbox(OverlayMessageResult.Yes);
                foreach (MapInfoViewModel map in CurrentLightboxMessage.Maps)
                    map.IsSelected = false;
            }
            else
            {
                AdvanceNextExport();
            }
        }

        /// <summary>
        /// Advances to the next map to export.
        /// </summary>
        private async void AdvanceNextExport()
        {
            // Incrementing first turns the -1 set by OnLightboxLoad into 0 for the first map.
            _currentIndex++;
            _mapInfoViewModel = CurrentLightboxMessage.Maps[_currentIndex];
            HeaderText = string.Format(CultureInfo.InvariantCulture, Resource.ExportToolboxViewModel_SetupIdentifiersAndTraitsList_Export____0_, _mapInfoViewModel.DisplayName);
            // The proposed file is the map's display name plus .csv in the exports folder, which
            // the user can still change through Browse.
            ExportFilepath = Path.Combine(Locations.ExportsDataRoot, _mapInfoViewModel.DisplayName + CsvFileExtension);
            await LoadAttributes();

            // After the user confirms the first map, every later map of a multi-map export starts
            // by itself with its default selections. The exception is when a user notification is
            // showing; then it waits for OK.
            if (!Mvvm.Overlay.ViewModels.UserNotificationViewModel.IsNotificationVisible && CurrentLightboxMessage.Maps.Count > 1 && _currentIndex > 0)
                SelectOk();
        }

        /// <summary>
        /// Close this; prompt to cancel the export operation, if necessary.
        /// </summary>
        protected override void CloseLightbox(ToolboxCancelledEventArgs obj)
        {
            // Closing is refused while an export runs. The user is asked instead, and Yes calls
            // Cancel on the current exporter, if there is one.
            if (IsExporting)
            {
                lock (this)
                {
                    _cancelNotification = UserNotification.SendWarning(Resource.CancelExport_Question,
                        Resource.CancelExport_Question,
                        UserNotificationAction.ForAction(() =>
                        {
                            lock (this)
                            {
                                _exporter?.Cancel();
                            }
                        }, Resource.Yes),
                        UserNotificationAction.NoOp(Resource.No));
                }
            }
            else
            {
                // With no export running, the lightbox closes normally.
                base.CloseLightbox(obj);
            }
        }

        /// <summary>
        /// Starts the export operation.
        /// </summary>
        private void StartExport()
        {
            // A map with no traits at all is skipped with a warning naming it. ConfirmStartExport
            // still moves on afterwards.
            if ((SelectableTraits == null || SelectableTraits.Count == 0) && (SelectedTraits == null || SelectedTraits.Count == 0))
            {
                UserNotification.SendWarning(string.Format(Resource.NoDataFoundToExport, _mapInfoViewModel.DisplayName), Resource.ExportToolboxViewModel_SelectOk_Error_occurred_creating_CSV_file_);
                return;
            }

            try
            {
                // The attribute list passed to the exporter has a fixed order. For example,
                // identifiers [Field, Plot] and traits [Weight] give CollectionDate, Field, Plot,
                // Weight, QuickNote, SequenceNumber.
                var exportAttributes = new List<SpatialAttribute> {SpatialAttribute.CollectionDate};
                exportAttributes.AddRange(Identifiers.Select(attribute => attribute.SpatialAttribute).ToList());
                exportAttributes.AddRange(SelectedTraits.Select(trait => trait.SpatialAttribute));
                exportAttributes.Add(SpatialAttribute.QuickNote);
                exportAttributes.Add(SpatialAttribute.SequenceNumber);

                // The storage is disposed as soon as Export returns, so the exporter must finish
                // all work with it inside that call.
                using (IMapStorage mapStorage = _mapFactory.OpenMap(_mapInfoViewModel.MapInfo.Path))
                {
                    // Plugin services take part only if they report CanExport for this storage,
                    // attribute list, path and cycle flag. SupportsExport turns an exception from
                    // that check into false.
                    IMapManagementService[] providers = _pluginHost.MapButtonProviderServices?.AllServiceInterfaces?.OfType<IMapManagementService>().Where(s => SupportsExport(s, mapStorage, exportAttributes, _includeCycleData)).ToArray();
                    // With no capable plugin, the built-in MapExporter is used; with exactly one,
                    // that plugin's exporter is used; with several, their exporters are wrapped in
                    // a MultiMapExporter. A sub-map name is passed only for sub-maps, otherwise
                    // null.
                    if (providers == null || providers.Length == 0)
                        _exporter = new MapExporter(mapStorage, _mapInfoViewModel.IsSubMap ? _mapInfoViewModel.SubMapInfo.Name : null, exportAttributes, _logger, _includeCycleData);
                    else if (providers.Length == 1)
                    {
                        _exporter = providers[0].CreateExporter(mapStorage, _mapInfoViewModel.IsSubMap ? _mapInfoViewModel.SubMapInfo.Name : null, exportAttributes, _logger, _includeCycleData);
                    }
                    else
                    {
                        _exporter = new MultiMapExporter(providers.Select(s => s.CreateExporter(mapStorage, _mapInfoViewModel.IsSubMap ? _mapInfoViewModel.SubMapInfo.Name : null, exportAttributes, _logger, _includeCycleData)).ToArray());
                    }

                    // Each new exporter's progress reports feed ExportProgress through
                    // WhenProgressChanges.
                    _exporter.ProgressChanged += WhenProgressChanges;
                    _exporter.Export(ExportFilepath);
                }

                // The export operation succeeded; dismiss any existing warning about cancelling the operation.
                lock (this)
                {
                    _cancelNotification?.Dismiss();
                }
                // A multi-map export reports each success with a toast. A single map gets a
                // notification whose Open action opens the file with Process.Start.
                if (CurrentLightboxMessage.Maps.Count > 1)
                {
                    ToastNotification.SendSuccess(string.Format(Resource.ExportOptionsViewModel_SelectOk_Export_saved_to__0_, ExportFilepath), Resource.ExportSuccessful);
                }
                else
                {
                    UserNotification.SendSuccess(string.Format(Resource.ExportOptionsViewModel_SelectOk_Export_saved_to__0_, ExportFilepath),
                        Resource.ExportSuccessful,
                        UserNotificationAction.ForAction(() => Process.Start(ExportFilepath), Resource.Open1),
                        UserNotificationAction.NoOp(Resource.Ok));
                }
            }
            catch (Exception e)
            {
                // The export operation failed.
                _logger.ErrorFormatted("Failed to export map {0}. {1}", _mapInfoViewModel.MapInfo.Path, e);
                // The exception message is shown to the user, and the full exception is logged
                // with the map path.
                UserNotification.SendError(e.Message, Resource.ExportToolboxViewModel_SelectOk_Error_occurred_creating_CSV_file_);
            }
        }

        private bool SupportsExport(IMapManagementService s, IMapStorage mapStorage, List<SpatialAttribute> exportAttributes, bool includeAdvancedData)
        {
            try
            {
                // The cycle-data flag from StartExport arrives here as includeAdvancedData and is
                // passed on to the plugin's check.
                return s.CanExport(mapStorage, exportAttributes, ExportFilepath, includeAdvancedData);
            }
            catch (Exception e)
            {
                // The log names the plugin's runtime type, so it is clear which service was left
                // out.
                _logger.Error(s.GetType().Name + " does not support export", e);
                return false;
            }
        }

        private void WhenProgressChanges(object sender, ProgressChangedEventArgs args)
        {
            // This runs on whatever thread the exporter raises the event from.
            ExportProgress = args.ProgressPercentage;
        }

        protected override void OnLightboxLoad(ExportMapMessage msg)
        {
            // Resetting state here lets the same view model be reused for a new message; -1 makes
            // AdvanceNextExport start at the first map.
            IsExporting = false;
            _currentIndex = -1;
            AdvanceNextExport();
        }

        private async Task LoadAttributes()
        {
            // A progress overlay covers the view while the map is read, and it is hidden once
            // loading ends.
            ProgressOverlayMessage msg = ProgressOverlayMessage.Show(null, true);
            List<SpatialAttributeViewModel> identifierAttributes = null;
            bool loadFailed = false;
            try
            {
                // Storage is read off the UI thread. The inner catch sets loadFailed, closes the
                // lightbox with No and reports the error.
                await Task.Run(() =>
                {
                    try
                    {
                    // Load Identifiers and Traits.
                    using (IMapStorage mapStorage = _mapFactory.OpenMap(_mapInfoViewModel.MapInfo.Path))
                        {
                            var ids = mapStorage.GetAllIdentifiers();
                            if (ids != null)
                            {
                                // Identifiers keep the order in which the storage returns them,
                                // which is the starting order the user can then rearrange.
                                identifierAttributes = ids.Select(id => new SpatialAttributeViewModel(id)).ToList();
                            }

                            var traits = mapStorage.GetAllTraits();
                            if (traits != null)
                            {
                                List<Trait> expandedTraits = new List<Trait>();
                            // Expand repetitive traits to ensure that all repetitions are loaded into the view.
                            foreach (var trait in traits)
                                {
                                    // A repetitive trait becomes one entry per repetition, all
                                    // sharing the trait's Name. For example, display name Height
                                    // with two repetitions gives Height:<date1> and
                                    // Height:<date2>, with the dates in the current culture's
                                    // short date format.
                                    if (trait.Repetitive)
                                    {
                                        var repIds = new List<DateTime>(mapStorage.GetRepetitiveIds(trait.Name, true));
                                        expandedTraits.AddRange(repIds.Select(repId =>
                                        {
                                            var repTrait = new Trait(trait.Name, string.Format(CultureInfo.InvariantCulture, "{0}:{1}", trait.DisplayName, repId.ToShortDateString()), trait.DataType)
                                            {
                                                Precision = trait.Precision,
                                                Description = trait.Description,
                                                Hidden = trait.Hidden,
                                                Length = trait.Length,
                                                CollectPostPlot = trait.CollectPostPlot,
                                                DataSource = trait.DataSource,
                                                Repetitive = trait.Repetitive,
                                                TypeAsText = trait.TypeAsText
                                            };
                                            // The default value and the units are not covered by
                                            // the initializer, so they are copied separately.
                                            repTrait.CopyDefaultValue(trait);
                                            repTrait.SetUnits(trait.RawUnit, trait.MetricUnit, trait.EnglishUnit);
                                            return repTrait;
                                        }).ToList());
                                    }
                                    else
                                    {
                                        expandedTraits.Add(trait);
                                    }
                                }

                                SelectableTraits = expandedTraits.Select(t => new SpatialAttributeViewModel(t)).ToList();

                            // Sort traits.
                            List<SpatialAttributeViewModel> sortedTraits = expandedTraits.Select(t => new SpatialAttributeViewModel(t)).ToList();
                                // CompareTraits puts visible traits before hidden ones and
                                // reserved traits before others, and the sorted list replaces the
                                // one assigned just above.
                                sortedTraits.Sort((a1, a2) => CompareTraits((Trait)a1.Attribute, (Trait)a2.Attribute));
                                SelectableTraits = sortedTraits;
                            }
                        }
                    }
                    catch (Exception error)
                    {
                        loadFailed = true;
                        HideLightbox(OverlayMessageResult.No);
                        UserNotification.SendError(error.Message, Resource.ExportOptionsViewModel_SelectOk_The_map_export_was_cancelled);
                   }
                });
            }
            catch (Exception error)
            {
                HideLightbox(OverlayMessageResult.No);
                UserNotification.SendError(error.Message, Resource.ExportOptionsViewModel_SelectOk_The_map_export_was_cancelled);
                return;
            }
            // After a failed load, Identifiers and SelectedTraits are left as they were and only
            // the overlay is hidden.
            if (loadFailed)
            {
                msg.RequestHide(OverlayMessageResult.No);
                return;
            }
            // A map with no identifiers gets an empty list instead of null, so the move buttons
            // and StartExport can use it.
            Identifiers = new ObservableCollection<SpatialAttributeViewModel>(identifierAttributes ?? new List<SpatialAttributeViewModel>());
            ObservableCollection<SpatialAttributeViewModel> selectedTraits = new ObservableCollection<SpatialAttributeViewModel>();
            foreach (SpatialAttributeViewModel selectableTrait in SelectableTraits ?? new List<SpatialAttributeViewModel>())
            {
                // Visible traits start out selected, while hidden traits are offered but left
                // unselected.
                if (!((Trait)selectableTrait.Attribute).Hidden)
                {
                    selectedTraits.Add(selectableTrait);
                    selectableTrait.IsSelected = true;
                }
            }

            // The collection is filled before it is assigned, so the handler attached by the
            // setter sees no add events from this loading.
            SelectedTraits = selectedTraits;
            // Don't preserve hidden state, because the behavior of hiding when there is one more
            // item to do is counterintuitive.
            msg.RequestHide(OverlayMessageResult.No);
        }

        /// <summary>
        /// Sorting Traits.
        /// </summary>
        private static int CompareTraits(Trait t1, Trait t2)
        {
            // For bool, false sorts before true, so visible traits come before hidden ones.
            int value = t1.Hidden.CompareTo(t2.Hidden);
            if (value != 0)
                return value;

            // When both traits are reserved, or both are not, repetitions of one trait are ordered
            // by display name. Otherwise Weight comes first, then Moisture, then TestWeight, then
            // all others by display name. For example, TestWeight precedes a trait displayed as
            // Alpha.
            if (ReservedTraits.IsReservedTraitName(t1.Name) && ReservedTraits.IsReservedTraitName(t2.Name) || !ReservedTraits.IsReservedTraitName(t1.Name) && !ReservedTraits.IsReservedTraitName(t2.Name))
            {
                if (t1.Name == t2.Name)
                    return string.Compare(t1.DisplayName, t2.DisplayName, StringComparison.CurrentCulture);
                if (t1.Name == "Weight")
                    return -1;
                if (t2.Name == "Weight")
                    return 1;

                if (t1.Name == "Moisture")
                    return -1;
                if (t2.Name == "Moisture")
                    return 1;

                if (t1.Name == "TestWeight")
                    return -1;
                if (t2.Name == "TestWeight")
                    return 1;

                return string.Compare(t1.DisplayName, t2.DisplayName, StringComparison.CurrentCulture);
            }

            // Only one of the two is reserved here, and the reserved trait sorts first.
            if (ReservedTraits.IsReservedTraitName(t1.Name))
                return -1;
            return 1;
        }

        /// <summary>
        /// Shows the export lightbox dialog.
        /// </summary>
        public static ExportMapMessage Show(IEnumerable<MapInfoViewModel> maps)
        {
            // The message is shown right away and returned to the caller.
            ExportMapMessage message = new ExportMapMessage(maps);
            message.Show();
            return message;
        }
    }
}
