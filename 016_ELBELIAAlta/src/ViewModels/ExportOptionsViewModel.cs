/*
 * Lets the user choose an Excel file path and a set of numeric map attributes, then writes each
 * chosen attribute into that workbook on a background task, with progress reporting and
 * cancellation. OnLightboxLoad sets a default path from the loaded map's name and builds the
 * selectable list, which holds yield plus the visible Int and Double traits. SelectOk gets an
 * exporter from MapExporterFactory, exports yield first and the remaining traits after it, then
 * hides the lightbox and opens the file through ProcessStarter. The export loop writes _exported
 * and _totalExports, and OnExportProgressChanged reads them to turn each attribute's own progress
 * into overall progress. _tokenSource links the running export to CancelExport, and while
 * Exporting is true CloseLightbox asks for confirmation instead of closing.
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
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Map.Excel;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Spatial;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Views;
using ELBELIA.Alta.Views.Controls;
using ELBELIA.Devices;
using ELBELIA.Devices.DeviceProperties;
using Microsoft.Win32;
using Mvvm.Overlay;
using Mvvm.Overlay.Lightboxes;
using Mvvm.Overlay.Notification;

namespace ELBELIA.Alta.ViewModels
{
    public class ExportOptionsViewModel : LightboxViewModel<ExportOptionsViewModel.ExportOptionsMessage>
    {
        public const string SUB_MAP_KEY = "Map";

        /// <summary>
        /// Opening the finished file goes through this interface, so ProcessStarter can be given a
        /// different implementation.
        /// </summary>
        public interface IProcessStarter
        {
            void Start(string filepath);
        }

        public class ProcessMaker : IProcessStarter
        {
            public void Start(string filepath)
            {
                Process.Start(filepath);
            }
        }


        public class ExporterFactory
        {
            /// <summary>
            /// Virtual, so a subclass can return a different IExcelMapExporter. The submap name and
            /// the interpolation flag are passed on unchanged.
            /// </summary>
            public virtual IExcelMapExporter GetExcelExporter(IMapStorage storage, Units units, string submapName = null, bool interpolate = false)
            {
                return new ExcelMapExporter(storage, units, submapName, interpolate);
            }
        }

        /// <summary>
        /// Stored rep-id settings are parsed with ParseExact in this format. A stored string in any
        /// other format makes ParseExact throw a FormatException.
        /// </summary>
        private const string DATE_TIME_FORMAT = "o"; // Read-Write ISO 8601, such as "1993-03-06T14:28:12.1234567Z".

        /// <summary>
        /// Carries the optional submap name into OnLightboxLoad. A null name exports the whole map.
        /// </summary>
        public class ExportOptionsMessage : LightboxMessage<ExportOptionsLightbox>
        {
            private readonly string _submapName;

            public ExportOptionsMessage(string submapName)
            {
                _submapName = submapName;
            }

            public string SubmapName
            {
                get { return _submapName; }
            }
        }

        private readonly IMapStorageAccess _storageAccess;

        private ICommand _browseFileCommand;

        private ICommand _cancelCommand;

        /// <summary>
        /// Overall percentage, 0 to 100, written by both the export loop and
        /// OnExportProgressChanged.
        /// </summary>
        private int _exportProgress;

        /// <summary>
        /// Number of attributes fully written during the current SelectOk. OnExportProgressChanged
        /// reads it to scale progress.
        /// </summary>
        private int _exported;

        private bool _exporting;

        private string _filepath;

        private string _headerText = ELBELIA.Alta.Properties.Resource.ExportOptionsViewModel__HeaderText_Export_Options;

        private bool _interpolateColors = true;

        private ICommand _okCommand;

        private IList<SpatialAttributeViewModel> _selectableAttributes;

        private ObservableCollection<SpatialAttributeViewModel> _selectedAttributes;

        private string _subMapName;

        /// <summary>
        /// A new source is created on each OK and is shared with CancelExport. It stays null until
        /// the first export starts.
        /// </summary>
        private CancellationTokenSource _tokenSource;

        private int _totalExports;

        /// <summary>
        /// Confirmation notification shown by CloseLightbox during an export. It is dismissed on
        /// success and cleared when the user confirms cancellation.
        /// </summary>
        private UserNotification _cancelQuestion;

        public ExportOptionsViewModel(IMapStorageAccess storageAccess)
        {
            _storageAccess = storageAccess;

            ProcessStarter = new ProcessMaker();
            MapExporterFactory = new ExporterFactory();

            // Assigned through the property, not the field, so the CollectionChanged handler gets
            // attached.
            SelectedAttributes = new ObservableCollection<SpatialAttributeViewModel>();
        }

        public ExporterFactory MapExporterFactory { get; set; }

        public string HeaderText
        {
            get { return _headerText; }
            set
            {
                _headerText = value;
                RaisePropertyChanged(() => HeaderText);
            }
        }

        public ICommand OkCommand
        {
            get { return _okCommand ?? (_okCommand = new RelayCommand(SelectOk, CanSelectOk)); }
        }

        public string Filepath
        {
            get { return _filepath; }
            set
            {
                _filepath = value;
                RaisePropertyChanged(() => Filepath);
            }
        }

        public ICommand BrowseFileCommand
        {
            get { return _browseFileCommand ?? (_browseFileCommand = new RelayCommand(BrowseFile)); }
        }

        public IProcessStarter ProcessStarter { get; set; }

        public int ExportProgress
        {
            get { return _exportProgress; }
            set
            {
                _exportProgress = value;
                RaisePropertyChanged(() => ExportProgress);
            }
        }

        public bool Exporting
        {
            get { return _exporting; }
            set
            {
                _exporting = value;
                RaisePropertyChanged(() => Exporting);
            }
        }

        public IList<SpatialAttributeViewModel> SelectableAttributes
        {
            get { return _selectableAttributes; }
            set
            {
                _selectableAttributes = value;
                RaisePropertyChanged(() => SelectableAttributes);
            }
        }

        public ObservableCollection<SpatialAttributeViewModel> SelectedAttributes
        {
            get { return _selectedAttributes; }
            set
            {
                // Detach from the old collection so a replaced collection stops updating
                // IsSelected flags.
                if (_selectedAttributes != null)
                {
                    _selectedAttributes.CollectionChanged -= WhenSelectedAttributesChange;
                }

                _selectedAttributes = value;
                
                if (_selectedAttributes != null)
                {
                    _selectedAttributes.CollectionChanged += WhenSelectedAttributesChange;
                }

                RaisePropertyChanged(() => SelectedAttributes);
            }
        }

        /// <summary>
        /// Recomputes IsSelected for every selectable attribute on each change. It relies on
        /// OnLightboxLoad having filled SelectableAttributes first.
        /// </summary>
        private void WhenSelectedAttributesChange(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (var attribute in SelectableAttributes)
            {
                attribute.IsSelected = SelectedAttributes.Contains(attribute);
            }
        }

        public bool InterpolateColors
        {
            get { return _interpolateColors; }
            set
            {
                _interpolateColors = value;
                RaisePropertyChanged(() => InterpolateColors);
            }
        }

        /// <summary>
        /// Read-only; it is set only in OnLightboxLoad from the message.
        /// </summary>
        public string SubMapName
        {
            get { return _subMapName; }
        }

        public ICommand CancelExportCommand
        {
            get { return _cancelCommand ?? (_cancelCommand = new RelayCommand(CancelExport)); }
        }

        protected override void OnLightboxLoad(ExportOptionsMessage msg)
        {
            // Loading requires a map in cached storage; otherwise it throws before any state
            // changes.
            MapInfo map = _storageAccess.CachedStorage.GetMapInfo();
            
            if (map == null)
            {
                throw new InvalidOperationException(
                    ELBELIA.Alta.Properties.Resource.Storage_manager_must_be_loaded_with_a_map_in_order_for_the_export_options_lightbox_to_load);
            }

            // The default path is the map name plus .xlsx under the exports folder, e.g. a map
            // named "North" gives ExportsDataRoot\North.xlsx.
            Filepath = Path.Combine(Locations.ExportsDataRoot, string.Format("{0}.{1}", map.Name, "xlsx"));
            _subMapName = msg == null ? null : msg.SubmapName;

            IList<Trait> traits = _storageAccess.CachedStorage.GetAllTraits();

            var attributes = new List<SpatialAttributeViewModel>();
            // Yield is always offered, and always first, even when no traits are returned.
            attributes.Add(new SpatialAttributeViewModel(ReservedStatistics.Yield));
            if (traits != null)
            {
                // Only numeric, non-hidden traits qualify. Text or hidden traits never appear in
                // the list.
                attributes.AddRange(traits
                    .Where(trait => (trait.DataType == DataType.Int || trait.DataType == DataType.Double) 
                        && !trait.Hidden)
                    .Select(trait => new SpatialAttributeViewModel(trait)));
            }

            SelectableAttributes = attributes;
        }

        private void BrowseFile()
        {
            var dialog = new SaveFileDialog
            {
                OverwritePrompt = true,
                AddExtension = true,
                Filter = Resource.ExcelFileFilter,
                DefaultExt = "xlsx",
                InitialDirectory = Locations.ExportsDataRoot
            };

            // ShowDialog returns a nullable bool. If the user cancels the dialog, the result is
            // false and the previous Filepath is kept.
            if (dialog.ShowDialog().Value)
            {
                Filepath = dialog.FileName;
            }
        }

        /// <summary>
        /// Requires a non-blank path and at least one selected attribute. The path is not checked
        /// for existence or extension.
        /// </summary>
        private bool CanSelectOk()
        {
            if (string.IsNullOrWhiteSpace(Filepath)) return false;
            if (SelectedAttributes == null) return false;
            if (SelectedAttributes.Count == 0) return false;

            return true;
        }



        // Guaranteed that attributes are either yield, traits, or measurements.
        private async void SelectOk()
        {
            // A new exporter is built on each OK, using the current display units, submap and
            // InterpolateColors setting.
            IExcelMapExporter exporter = MapExporterFactory.GetExcelExporter(_storageAccess.Storage, DevicePropertyFormatter.DisplayUnits, _subMapName, InterpolateColors);
            exporter.ProgressChanged += OnExportProgressChanged;
            // The total includes yield, so yield counts as one step of progress like any trait.
            _totalExports = SelectedAttributes.Count;

            // Works on a copy so yield can be removed from it and the loop can run without using
            // the UI-bound collection.
            var toExport = new List<SpatialAttributeViewModel>(SelectedAttributes);
            _exported = 0;

            ExportProgress = 0;
            Exporting = true;
           
            // The token also cancels on its own after 30 minutes. That timeout takes the same
            // cancelled path as a user cancel.
            _tokenSource = new CancellationTokenSource(TimeSpan.FromMinutes(30));
            try
            {
                // Do off the main thread.
                await
                    Task.Run(
                        () =>
                        {
                            // Export yield first, if selected.
                            SpatialAttributeViewModel yieldAttribute =
                                SelectedAttributes.FirstOrDefault(attrib => attrib.Attribute.Equals(ReservedStatistics.Yield));

                            if (yieldAttribute != null)
                            {
                                YieldSettings yieldSettings = YieldSettingsViewModel.GetYieldSettings();

                                //Handle Weight as a repetitive trait. Just get the first rep if it is repetitive, weight is assumed to be forage if the assumptions changes this
                                //needs revisited to allow selection of weight reps.
                                Trait weight = _storageAccess.CachedStorage.GetTrait("Weight");
                                // Only a repetitive Weight trait changes the yield settings.
                                // Otherwise the settings from YieldSettingsViewModel are used as
                                // they are.
                                if (weight != null && weight.Repetitive)
                                {
                                    DateTime? repid =
                                        _storageAccess.CachedStorage.GetSetting<DateTime>(
                                            "Yield__Spatial__RepId",
                                            val => DateTime.ParseExact(val, DATE_TIME_FORMAT, CultureInfo.CurrentCulture));

                                    // Falls back to the first repetitive id only when the setting
                                    // equals DateTime.MinValue. A null result compares unequal and
                                    // is kept as a null RepId.
                                    yieldSettings.RepId = repid != default(DateTime)
                                        ? repid
                                        : _storageAccess.CachedStorage.GetRepetitiveIds(weight.Name, true).FirstOrDefault();

                                    yieldSettings.IsForageYield = true;
                                }

                                exporter.ExportYieldMap(Filepath, yieldSettings, _tokenSource.Token);
                                _exported++;
                                // Example: with three attributes selected, finishing yield sets
                                // (int)(1/3.0*100) = 33.
                                ExportProgress = (int) ((_exported/(double) _totalExports)*100);

                                toExport.Remove(yieldAttribute);
                            }

                            // Lets a cancel made during the yield export stop the run before any
                            // trait is exported.
                            _tokenSource.Token.ThrowIfCancellationRequested();

                            foreach (SpatialAttributeViewModel attribute in toExport)
                            {
                                // Attributes of any other type export nothing here, but they still
                                // advance the count and the progress.
                                if (attribute.SpatialAttributeType == SpatialAttributeType.Trait)
                                {
                                    var trait = (Trait) attribute.Attribute;
                                    // The range comes from the saved heat-map settings in the
                                    // storage, so the export matches what was configured on the
                                    // map.
                                    double min = GetMinimum(trait);
                                    double max = GetMaximum(trait);
                                    DevicePropertyUnits units = GetUnits(trait);

                                    DateTime? repId = null;
                                    if (trait.Repetitive)
                                    {
                                        // Tries to get the rep id from settings then gets the most recent id.
                                        repId = GetRepId(trait);
                                    }

                                    exporter.ExportHeatMap(Filepath, trait, min, max, units, repId, _tokenSource.Token);
                                }

                                // Example: 4 attributes with 2 done gives (int)(2/4.0*100) = 50.
                                _exported++;
                                ExportProgress = (int) ((_exported/(double) _totalExports)*100);
                                // Cancellation is checked only between attributes. The current
                                // attribute finishes unless the exporter itself observes the
                                // token.
                                _tokenSource.Token.ThrowIfCancellationRequested();
                            }
                        }, _tokenSource.Token);
            }
            catch (Exception ex)
            {
                // On cancel, ok.
                if (ex is OperationCanceledException)
                {
                    // On a cancel (user or timeout), hide the lightbox, warn the user and notify
                    // ExportCancelled subscribers.
                    Hide();
                    UserNotification.SendWarning(ELBELIA.Alta.Properties.Resource.ExportOptionsViewModel_SelectOk_The_map_export_was_cancelled, ELBELIA.Alta.Properties.Resource.ExportOptionsViewModel_SelectOk_Export_cancelled);
                    ExportCancelled?.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    // Any other failure shows its message but leaves the lightbox open. Exporting
                    // is reset below so the user can try again.
                    UserNotification.SendError(ex.Message, ELBELIA.Alta.Properties.Resource.Error);
                } 

                Exporting = false;
                return;
            }

            // Removes a cancel question that is still on screen, since the export has already
            // finished.
            _cancelQuestion?.Dismiss();

            UserNotification.SendSuccess(string.Format(ELBELIA.Alta.Properties.Resource.ExportOptionsViewModel_SelectOk_Export_saved_to__0_, Filepath), ELBELIA.Alta.Properties.Resource.ExportSuccessful);

            Hide();
            Exporting = false;
            // The file is opened only after a successful export.
            ProcessStarter.Start(Filepath);
        }

        /// <summary>
        /// Weight and Moisture first look for a rep id in their own reserved setting. TestWeight
        /// returns null with no fallback. Any other trait, or an empty setting, falls back to the
        /// first id from GetRepetitiveIds, and a null list gives null.
        /// </summary>
        private DateTime? GetRepId(Trait trait)
        {
            if (!trait.Repetitive) return null;

            DateTime? repId = null;

            switch (trait.Name)
            {
                case "Weight":
                    repId = _storageAccess.CachedStorage.GetSetting<DateTime>(ReservedSettings.WeightSpatialSelectedRepId, val =>
                    {
                        return DateTime.ParseExact(val, DATE_TIME_FORMAT, CultureInfo.CurrentCulture);
                    });
                    break;

                case "Moisture":
                    repId = _storageAccess.CachedStorage.GetSetting<DateTime>(ReservedSettings.MoistureSpatialSelectedRepId, val =>
                    {
                        return DateTime.ParseExact(val, DATE_TIME_FORMAT, CultureInfo.CurrentCulture);
                    });
                    break;
                case "TestWeight":
                    // Done. Nothing more to handle.
                    return null;
            }

            if (repId.HasValue) return repId;

            var repIds = _storageAccess.CachedStorage.GetRepetitiveIds(trait.Name, true);
            if (repIds == null) return null;

            return repIds.FirstOrDefault();
        }

        /// <summary>
        /// The three grain-gage traits always use fixed units. Other traits use raw, metric and
        /// English units when all three are set, raw units alone when only that is set, and
        /// Unit.None otherwise.
        /// </summary>
        private DevicePropertyUnits GetUnits(Trait trait)
        {
            switch (trait.Name)
            {
                case "Weight":
                    return GrainGageDataUnits.WeightDataSourceUnits;

                case "Moisture":
                    return GrainGageDataUnits.MoistureDataSourceUnits;

                case "TestWeight":
                    return GrainGageDataUnits.TestWeightDataSourceUnits;

            }

            if (trait.RawUnit != null && trait.EnglishUnit != null && trait.MetricUnit != null)
            {
                return new DevicePropertyUnits(trait.RawUnit, trait.MetricUnit, trait.EnglishUnit);
            }

            if (trait.RawUnit != null)
            {
                return new DevicePropertyUnits(trait.RawUnit);
            }

            return new DevicePropertyUnits(JS.Common.Units.Unit.None);
        }

        /// <summary>
        /// Reads from Storage rather than CachedStorage, as the heat-map settings view model takes
        /// it.
        /// </summary>
        private double GetMinimum(Trait trait)
        {
            return
                HeatMapSpatialSettingsViewModel.GetSavedMinimum(trait, _storageAccess.Storage);
        }

        private double GetMaximum(Trait trait)
        {
            return
                HeatMapSpatialSettingsViewModel.GetSavedMaximum(trait, _storageAccess.Storage);
        }

        /// <summary>
        /// The exporter reports 0 to 100 for the attribute currently being written, and the scaling
        /// maps that onto overall progress.
        /// </summary>
        private void OnExportProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Because progress is per attribute, scale down by amount exported currently.
            var scaleDown = (_exported+1.0)/_totalExports;
            // Example: 4 attributes, 1 already exported, exporter at 50% gives 50*(2/4.0) = 25.
            ExportProgress = (int) (e.ProgressPercentage*scaleDown);
        }

        /// <summary>
        /// Raised only on the cancellation path of SelectOk, not on errors or success.
        /// </summary>
        public event EventHandler ExportCancelled;

        /// <summary>
        /// Clearing _cancelQuestion first means a later successful completion will not try to
        /// dismiss this answered question. Before any export _tokenSource is null and nothing is
        /// cancelled.
        /// </summary>
        private void CancelExport()
        {
            _cancelQuestion = null;
            _tokenSource?.Cancel();
        }

        // Perform this work the lightbox becomes hidden.
        protected override void CloseLightbox(ToolboxCancelledEventArgs args)
        {
            // While exporting, the close is stopped and a yes/no question is shown instead. Yes
            // runs CancelExport. With null args during an export, nothing happens.
            if (args != null && Exporting)
            {
                args.StopClose = true;
                _cancelQuestion = UserNotification.SendWarning(Resource.WouldYouLikeToCancelExport,
                    Resource.CancelExport_Question,
                    CancelExportCommand.ToNotificationAction(Resource.Yes),
                    UserNotificationAction.NoOp(Resource.No));
            }
            else if (!Exporting)
            {
                Hide();
            }
        } 

        private void Hide()
        {
            base.HideLightbox();
        }

        /// <summary>
        /// Builds the message that opens this lightbox. The submap name is optional.
        /// </summary>
        public static ExportOptionsMessage GetLightboxMessage(string submapName = null)
        {
            return new ExportOptionsMessage(submapName);
        }
    }
}
