/*
 * Drives the new-map toolbox through three steps. The user picks a map type on the name grid
 * (range/row, four-row, standard plot, or a submap of an existing map), Next shows that type's
 * grid, and OK builds the map and raises ShowListView. The Visibility properties act as the step
 * state: setting a grid Visible collapses the others through their setters. Text fields are
 * checked per property by the IDataErrorInfo indexer, while the Validate methods decide whether
 * Next and OK are enabled. On the submap path, SelectNext reads the parent map's MapInfo and
 * builds _positionConvert, and every submap bound, step command and check uses that converter, so
 * SelectNext must run before them. Four-row maps are filled by an async generator that returns the
 * view to type selection when it finishes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Messaging;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Storage.System;
using ELBELIA.Plugins.Hosting;
using ELBELIA.Plugins.Services;
using JS.Common.Logging;
using Mvvm.Overlay.Lightboxes;
using Mvvm.Overlay.Notification;
using static ELBELIA.Alta.ExtensionMethods;

namespace ELBELIA.Alta.ViewModels
{
    /// <summary>
    /// WPF binding calls the indexer with a property name whenever that property changes. The
    /// indexer stores its message in _error, so Error reports whichever column was checked last.
    /// </summary>
    public class NewMapViewModel : ViewModelBase, IDataErrorInfo
    {
        #region member variables

        /// <summary>
        /// Supplies the enabled map import services; their file filters are merged into the filter
        /// string of the open-file dialog used by Import.
        /// </summary>
        private readonly IPluginHost _pluginHost;
        /// <summary>
        /// Source of the sorted parent-map list offered for submaps, and the registry that SaveMap
        /// and the submap branch of SelectOk write new entries to.
        /// </summary>
        private readonly ISystemStorage _systemStorage;
        /// <summary>
        /// Creates the storage file for range/row, four-row and standard plot maps, and opens an
        /// existing parent map's storage for submaps.
        /// </summary>
        private readonly IMapFactory _mapFactory;
        /// <summary>
        /// Each command field stays null until its property getter first runs, which then creates
        /// and caches one RelayCommand.
        /// </summary>
        private ICommand _backCommand;
        private ICommand _okCommand;
        private ICommand _newMapCommand;
        private ICommand _importMapCommand;
        /// <summary>
        /// Holds the message from the most recent indexer call, or string.Empty when that column
        /// was valid.
        /// </summary>
        private string _error;
        private string _toolboxHeader;
        private bool _hasInvalidValue;
        private string _newMapName;
        private string _newMapDescription;
        /// <summary>
        /// Starts true, so the first Next on a fresh view goes to the range/row grid unless another
        /// type is checked.
        /// </summary>
        private bool _newMapRangeRowIsChecked = true;
        private bool _newMapStandardPlotIsChecked;
        private bool _newMapSubmapIsChecked;
        private bool _newMapFourRowChecked;
        /// <summary>
        /// The parent map chosen for a submap; SelectNext opens its Path, and SelectOk writes the
        /// new submap into that parent's storage.
        /// </summary>
        private SystemMapInfo _newMapSubmapItem;
        private string _descriptionTextBoxMaxLen;
        private Visibility _newMapTypeSelectionVisibility;
        /// <summary>
        /// This initializer is overwritten in the constructor, which collapses the name grid after
        /// showing type selection.
        /// </summary>
        private Visibility _newMapGridVisibility = Visibility.Hidden;
        private string _lengthBoxText;
        private string _rangeRowRangesDeepText;
        private string _rangeRowRowsWideText;
        private string _rangeRowRangeIncrementText;
        private string _rangeRowRowIncrementText;
        private string _rangeRowStartingRangeText;
        private string _rangeRowStaringRowText;
        private Visibility _fourRowVisibility = Visibility.Collapsed;
        private Visibility _rangeRowGridVisibility = Visibility.Collapsed;
        private Visibility _submapGridVisibility = Visibility.Collapsed;
        private Visibility _standardPlotGridVisibility = Visibility.Collapsed;
        private string _submapStartingRange;
        private string _submapStartingRow;
        private string _submapEndingRange;
        private string _submapEndingRow;
        private string _standardPlotRangesDeep;
        private string _standardPlotRowsWide;
        private string _standardPlotStartingId;
        private string _standardPlotPlotsPerReplication;
        private string _standardPlotReplicationIncrement;
        private string _standardPlotPlotIncrement;
        /// <summary>
        /// One flag backs both SerpintinePatternIsChecked and SequentialPatternIsChecked; the
        /// sequential property reads and writes its inverse.
        /// </summary>
        private bool _serpintinePatternIsChecked;
        private bool _horizontalIsChecked;
        private ICommand _nextCommand;
        /// <summary>
        /// Rebuilt by SetupMapsList and exposed as-is through NewMapSubmapItems.
        /// </summary>
        private List<SystemMapInfo> _parentMaps;
        private bool _showOkButton;
        private string _standardPlotPattern;
        private string _standardPlotDirection;
        /// <summary>
        /// When true, Back and Next are disabled, OK depends only on ValidateNewMap, SelectOk
        /// reveals the grid for the checked type itself, and four-row maps keep their rows wide
        /// instead of doubling them.
        /// </summary>
        private bool _isCopy;
        /// <summary>
        /// Null until the submap branch of SelectNext reads it from the parent storage;
        /// ValidateSubmap reports an error while it is null.
        /// </summary>
        private MapInfo _parentMapInfo;
        /// <summary>
        /// ParentMapMaxRow reads and writes this field, and ParentMapMaxRange uses _parentMaxRow;
        /// go by the property names when reading their values.
        /// </summary>
        private int _parentMaxRange;
        private int _parentMaxRow;
        private int _parentStartRow;
        private int _parentStartRange;
        private string _subMapErrors;
        private string _rangeRowMapErrors;
        private string _subMapStartingRangeError;
        private string _subMapStartingRowError;
        private string _subMapEndingRangeError;
        private string _subMapEndingRowError;
        private bool _isFourRow;
        /// <summary>
        /// Built from _parentMapInfo in SelectNext and used by every submap conversion between
        /// display strings and physical positions; it must exist before any submap step or check
        /// command runs.
        /// </summary>
        private PhysicalToDisplayConverter _positionConvert;
        private int _parentRowIncrement;
        private int _parentRangeIncrement;
        private ICommand _startingRangeCheckStateCommand;
        private ICommand _startingRowcheckStateCommand;
        private ICommand _endingRangeCheckStateCommand;
        private ICommand _endingRowCheckStateCommand;
        private ICommand _decrementStartingRangeValueCommand;
        private ICommand _incrementStartingRangeValueCommand;
        private ICommand _incrementStartingRowValueCommand;
        private ICommand _decrementStartingRowValueCommand;
        private ICommand _incrementEndingRangeValueCommand;
        private ICommand _decrementEndingRangeValueCommand;
        private ICommand _incrementEndingRowValueCommand;
        private ICommand _decrementEndingRowValueCommand;
        /// <summary>
        /// Display-form bounds for the four submap values. SelectNext seeds them from the parent
        /// map and UpdateSubmapMinMaxValues narrows them, so that each start stays below its end.
        /// </summary>
        protected string SubmapMinStartingRowDisplayValue { get; set; }
        protected string SubmapMaxEndingRangeDisplayValue { get; set; }
        protected string SubmapMinEndingRangeDisplayValue { get; set; }
        protected string SubmapMaxEndingRowDisplayValue { get; set; }
        protected string SubmapMinEndingRowDisplayValue { get; set; }
        protected string SubmapMaxStartingRowDisplayValue { get; set; }
        protected string SubmapMaxStartingRangeDisplayValue { get; set; }
        protected string SubmapMinStartingRangeDisplayValue { get; set; }
        /// <summary>
        /// Parent storage opened in SelectNext only long enough to read its MapInfo; it is disposed
        /// right after.
        /// </summary>
        private IMapStorage _mapStorage;

        #endregion member variables

        /// <summary>
        /// The order matters: the visibility setters also rebuild ToolboxHeader, SetupMapsList
        /// fills the parent list before any binding reads it, and the messenger registration lets a
        /// four-row completion notice return the view to type selection.
        /// </summary>
        public NewMapViewModel(IPluginHost pluginHost,
                               ISystemStorage systemStorage,
                               IMapFactory mapFactory)
        {
            _pluginHost = pluginHost;
            _systemStorage = systemStorage;
            _mapFactory = mapFactory;
            // Showing type selection collapses the name grid and all four type grids, so the view
            // starts with only the type chooser visible.
            NewMapTypeSelectionVisibility = Visibility.Visible;
            NewMapGridVisibility = Visibility.Collapsed;
            // Clearing sequential sets the serpentine flag and the pattern label to Serpentine;
            // InitNewRangeRowMap later switches back to Sequential before a grid is filled in.
            SequentialPatternIsChecked = false;
            HorizontalIsChecked = false;
            SetupMapsList();
            NewMapFourRowChecked = false;
            Messenger.Default.Register<NotificationMessage>(this, HandleNotificationMessage);
        }

        /// <summary>
        /// Writes the backing fields directly, bypassing the mutual-exclusion setters so that no
        /// cascade of clears runs, then raises all four notifications so the radio buttons refresh
        /// together.
        /// </summary>
        public void ResetNewMap()
        {
            _newMapRangeRowIsChecked = true;
            _newMapStandardPlotIsChecked = false;
            _newMapSubmapIsChecked = false;
            _newMapFourRowChecked = false;
            RaisePropertyChanged(GetPropertyName(() => NewMapRangeRowIsChecked));
            RaisePropertyChanged(GetPropertyName(() => NewMapStandardPlotIsChecked));
            RaisePropertyChanged(GetPropertyName(() => NewMapSubmapIsChecked));
            RaisePropertyChanged(GetPropertyName(() => NewMapFourRowChecked));
            NewMapTypeSelectionVisibility = Visibility.Visible;
            NewMapGridVisibility = Visibility.Collapsed;
            ToolboxHeader = Resource.NewMapViewModel_ResetNewMap_New_Map;
        }

        /// <summary>
        /// Runs from NewMapCommand. It shows the name/type grid, reloads the parent list so that
        /// maps created since construction appear, and restores default field values before
        /// clearing the name and description.
        /// </summary>
        private void InitNewMapGrid()
        {
            NewMapTypeSelectionVisibility = Visibility.Collapsed;
            NewMapGridVisibility = Visibility.Visible;
            SetupMapsList();

            InitNewRangeRowMap();

            // Setting the name also rebuilds the header to the bare title, because the name is
            // empty.
            NewMapName = "";
            NewMapDescription = "";
            IsCopy = false;
            ToolboxHeader = Resource.NewMapViewModel_ResetNewMap_New_Map;
        }

        /// <summary>
        /// Fills defaults for both the range/row and the standard plot fields: a 10 by 10 map
        /// starting at range 1, row 1 with increments of 1, and standard plots numbered from 101
        /// with 10 plots per replication and a replication increment of 100.
        /// </summary>
        [Localizable(false)]
        private void InitNewRangeRowMap()
        {
            // Bound as text, so the length limit is a string here.
            DescriptionTextBoxMaxLen = "200";


            // SelectNext calls this again for range/row and four-row, so anything typed into these
            // fields before Next is replaced with the defaults.
            RangeRowRangesDeepText = "10";
            RangeRowRowsWideText = "10";
            RangeRowRangeIncrementText = "1";
            RangeRowRowIncrementText = "1";
            RangeRowStartingRangeText = "1";
            RangeRowStartingRowText = "1";

            StandardPlotRangesDeep = "10";
            StandardPlotRowsWide = "10";
            StandardPlotPlotIncrement = "1";
            StandardPlotPlotsPerReplication = "10";
            StandardPlotReplicationIncrement = "100";
            StandardPlotStartingId = "101";
            SerpintinePatternIsChecked = false;
            // Set last, so the serpentine flag ends false and StandardPlotPattern holds the
            // Sequential label.
            SequentialPatternIsChecked = true;
        }

        /// <summary>
        /// Copies the maps from system storage into a new list and sorts it with MapInfoComparer.
        /// Because NewMapSubmapItems returns the field itself, the binding is told it changed after
        /// each rebuild.
        /// </summary>
        [Localizable(false)]
        private void SetupMapsList()
        {
            _parentMaps = new List<SystemMapInfo>(_systemStorage.GetAllMaps());
            _parentMaps.Sort(new MapInfoComparer());
            RaisePropertyChanged(GetPropertyName(() => NewMapSubmapItems));
        }

        #region commands

        /// <summary>
        /// CanGoBack is re-evaluated by RelayCommand on requery, so Back greys out on type
        /// selection and while copying.
        /// </summary>
        public ICommand BackButtonCommand
        {
            get { return _backCommand ?? (_backCommand = new RelayCommand(GoBack, CanGoBack)); }
        }

        /// <summary>
        /// Back is unavailable on the first step, where there is nowhere to return to, and while
        /// copying.
        /// </summary>
        private bool CanGoBack()
        {
            if (IsCopy)
            {
                return false;
            }
            if (NewMapTypeSelectionVisibility == Visibility.Visible)
                return false;

            return true;
        }

        /// <summary>
        /// From the name grid, it returns to type selection, whose setter collapses everything
        /// else. From a type grid, it shows the name grid, whose setter collapses the type grids.
        /// </summary>
        private void GoBack()
        {
            if (NewMapGridVisibility == Visibility.Visible)
            {
                NewMapTypeSelectionVisibility = Visibility.Visible;
            }
            else
            {
                NewMapGridVisibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// A notifying flag that no code here sets.
        /// </summary>
        [Localizable(false)]
        public bool HasInvalidValue
        {
            get => _hasInvalidValue;
            set
            {
                _hasInvalidValue = value;
                RaisePropertyChanged(GetPropertyName(() => HasInvalidValue));
            }
        }
        /// <summary>
        /// Each case checks only the property named by columnName and returns string.Empty when it
        /// is valid. An empty text fails int.TryParse and so reports "not a valid number" rather
        /// than "required", which is reached only for null.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                _error = string.Empty;
                switch (columnName)
                {
                    // The name must be present, contain no invalid file-name characters, and not
                    // collide with an existing map file.
                    case "NewMapName":
                        if (string.IsNullOrEmpty(NewMapName))
                        {
                            _error = Resource.NewMapViewModel_this_Map_Name_Required;
                        }
                        else
                        {
                            // Any exception, such as Path.Combine rejecting characters, becomes
                            // the generic "not valid" message instead of escaping into the
                            // binding.
                            try
                            {
                                // GetInvalidFileNameChars includes the directory separators, so an
                                // accepted name cannot point outside MapsDataRoot.
                                if (Path.GetInvalidFileNameChars().Any(ch => NewMapName.Contains(ch)))
                                {
                                    _error = Resource.NewMapViewModel_this_Map_name_contains_invalid_characters;
                                }
                                else
                                {
                                    // The name is trimmed here, as in SelectOk and SaveMap. For
                                    // example, " Plot1 " is checked against Plot1.hmf and
                                    // Plot1.sdf, both directly under MapsDataRoot and inside a
                                    // Plot1 folder.
                                    string nameTrimmed = NewMapName.Trim();
                                    if (new List<string>{Path.Combine(Locations.MapsDataRoot, nameTrimmed + ".hmf"),
                                                         Path.Combine(Locations.MapsDataRoot, nameTrimmed, nameTrimmed + ".hmf"),
                                                         Path.Combine(Locations.MapsDataRoot, nameTrimmed + ".sdf"),
                                                         Path.Combine(Locations.MapsDataRoot, nameTrimmed, nameTrimmed + ".sdf")
                                        }.Any(File.Exists))
                                    {
                                        _error = Resource.NewMapViewModel_this_A_map_with_this_name_already_exists;
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                _error = Resource.NewMapViewModel_this_Map_name_not_valid;
                            }
                        }
                        break;
                    // Ranges deep must be an integer from 1 to 999.
                    case "RangeRowRangesDeepText":
                        if (RangeRowRangesDeepText == null)
                        {
                            _error = Resource.NewMapViewModel_this_Value_Required;
                        }
                        else if (int.TryParse(RangeRowRangesDeepText,out int rangesDeepItem))
                        {
                            if (rangesDeepItem < 1)
                            {
                                _error = Resource.NewMapViewModel_this_Value_is_too_small;
                            }
                            else if (rangesDeepItem > 999)
                            {
                                _error = Resource.NewMapViewModel_this_Value_is_too_large;
                            }
                        }
                        else
                        {
                            _error = Resource.NewMapViewModel_this_Not_a_valid_number;
                        }
                        break;
                    case "RangeRowRowsWideText":
                        if (RangeRowRowsWideText == null)
                        {
                            _error = Resource.NewMapViewModel_this_Value_Required;
                        }
                        else if (int.TryParse(RangeRowRowsWideText, out var rowsWideNumItem))
                        {
                            if (rowsWideNumItem < 1)
                            {
                                _error = Resource.NewMapViewModel_this_Value_is_too_small;
                            }
                            else if (rowsWideNumItem > 999)
                            {
                                _error = Resource.NewMapViewModel_this_Value_is_too_large;
                            }
                        }
                        else
                        {
                            _error = Resource.NewMapViewModel_this_Not_a_valid_number;
                        }
                        break;
                    // The range increment must be at least 1 and no larger than ranges deep. For
                    // example, with ranges deep 10, an increment of 12 is rejected; if ranges deep
                    // itself does not parse, that is reported instead.
                    case "RangeRowRangeIncrementText":
                        if (RangeRowRangeIncrementText == null)
                        {
                            _error = Resource.NewMapViewModel_this_Value_Required;
                        }
                        else if (int.TryParse(RangeRowRangeIncrementText,out int rangeIncr))
                        {
                            if (rangeIncr < 1)
                            {
                                _error = Resource.NewMapViewModel_this_Not_a_valid_number;
                            }
                            else if (int.TryParse(RangeRowRangesDeepText,out int rangesDeep))
                            {
                                if (rangeIncr > rangesDeep)
                                {
                                    _error = Resource.NewMapViewModel_this_Cannot_be_larger_than_Ranges_Deep;
                                }
                            }
                            else
                            {
                                _error = Resource.NewMapViewModel_this_Ranges_Deep_value_not_valid;
                            }
                        }
                        else
                        {
                            _error = Resource.NewMapViewModel_this_Not_a_valid_number;
                        }
                        break;
                    // Same rule for rows: at least 1 and no larger than rows wide, which must
                    // itself parse.
                    case "RangeRowRowIncrementText":
                        if (RangeRowRowIncrementText == null)
                        {
                            _error = Resource.NewMapViewModel_this_Value_Required;
                        }
                        else if (int.TryParse(RangeRowRowIncrementText, out int rowIncr))
                        {
                            if (rowIncr < 1)
                            {
                                _error = Resource.NewMapViewModel_this_Not_a_valid_number;
                            }
                            else if (int.TryParse(RangeRowRowsWideText,out var rowsWide))
                            {
                                if (rowIncr > rowsWide)
                                {
                                    _error = Resource.NewMapViewModel_this_Cannot_be_larger_than_Rows_Wide;
                                }
                            }
                            else
                            {
                                _error = Resource.NewMapViewModel_this_Rows_Wide_value_not_valid;
                            }
                        }
                        else
                        {
                            _error = Resource.NewMapViewModel_this_Not_a_valid_number;
                        }
                        break;
                    // The starting range must be from 1 to 999; the upper limit is tested first.
                    case "RangeRowStartingRangeText":
                        if (RangeRowStartingRangeText == null)
                        {
                            _error = Resource.NewMapViewModel_this_Value_Required;
                        }
                        else if (int.TryParse(RangeRowStartingRangeText, out var startingRangeVal))
                        {
                            if (startingRangeVal > 999)
                            {
                                _error = Resource.NewMapViewModel_this_Value_is_too_large;
                            }
                            else if (startingRangeVal < 1)
                            {
                                _error = Resource.NewMapViewModel_this_Value_is_too_small;
                            }
                        }
                        else
                        {
                            _error = Resource.NewMapViewModel_this_Not_a_valid_number;
                        }
                        break;
                    case "RangeRowStartingRowText":
                        if (RangeRowStartingRowText == null)
                        {
                            _error = Resource.NewMapViewModel_this_Value_Required;
                        }
                        else if (int.TryParse(RangeRowStartingRowText, out var startingRowVal))
                        {
                            if (startingRowVal > 999)
                            {
                                _error = Resource.NewMapViewModel_this_Value_is_too_large;
                            }
                            else if (startingRowVal < 1)
                            {
                                _error = Resource.NewMapViewModel_this_Value_is_too_small;
                            }
                        }
                        else
                        {
                            _error = Resource.NewMapViewModel_this_Not_a_valid_number;
                        }
                        break;
                    // Only a plain 1 to 999 integer check is made here; the bounds taken from the
                    // parent map are enforced by ValidateSubmap through the converter.
                    case "SubmapStartingRange":
                        if (SubmapStartingRange == null)
                        {
                            _error = Resource.NewMapViewModel_this_Value_Required;
                        }
                        else if (int.TryParse(SubmapStartingRange, out var submapRange))
                        {
                            if (submapRange < 1)
                            {
                                _error = Resource.NewMapViewModel_this_Value_is_too_small;
                            }

                            else if (submapRange > 999)
                            {
                                _error = Resource.NewMapViewModel_this_Value_is_too_large;
                            }
                        }
                        else
                        {
                            _error = Resource.NewMapViewModel_this_Not_a_valid_number;
                        }
                        break;
                    case "SubmapStartingRow":
                        if (SubmapStartingRow == null)
                        {
                            _error = Resource.NewMapViewModel_this_Value_Required;
                        }
                        else if (int.TryParse(SubmapStartingRow, out var submapRow))
                        {
                            if (submapRow < 1)
                            {
                                _error = Resource.NewMapViewModel_this_Value_is_too_small;
                            }

                            else if (submapRow > 999)
                            {
                                _error = Resource.NewMapViewModel_this_Value_is_too_large;
                            }
                        }
                        else
                        {
                            _error = Resource.NewMapViewModel_this_Not_a_valid_number;
                        }
                        break;
                    // The parse and the 1 to 999 limits share one condition, so an out-of-range
                    // ending value reports "not a valid number". For example, start 5 with end 5
                    // gives "cannot equal Starting Range".
                    case "SubmapEndingRange":
                        if (SubmapEndingRange == null)
                        {
                            _error = Resource.NewMapViewModel_this_Value_Required;
                        }
                        else if (int.TryParse(SubmapEndingRange, out var submapEndingRange) &&
                                 submapEndingRange >= 1 && submapEndingRange <= 999)
                        {
                            if (int.TryParse(SubmapStartingRange, out var range) && range == submapEndingRange)
                            {
                                _error = Resource.NewMapViewModel_this_Cannot_equal_Starting_Range;
                            }
                        }
                        else
                        {
                            _error = Resource.NewMapViewModel_this_Not_a_valid_number;
                        }
                        break;
                    // Mirrors the ending-range rule for rows, comparing against the starting row.
                    case "SubmapEndingRow":
                        if (SubmapEndingRow == null)
                        {
                            _error = Resource.NewMapViewModel_this_Value_Required;
                        }
                        else if (int.TryParse(SubmapEndingRow, out var submapEndingRow) && 
                                 submapEndingRow >= 1 && submapEndingRow <= 999)
                        {
                            if (int.TryParse(SubmapStartingRow, out var row) && row == submapEndingRow)
                            {
                                _error = Resource.NewMapViewModel_this_Cannot_equal_Starting_Row;
                            }
                        }
                        else
                        {
                            _error = Resource.NewMapViewModel_this_Not_a_valid_number;
                        }
                        break;
                    // Standard plot ranges deep must be an integer from 1 to 999.
                    case "StandardPlotRangesDeep":
                        if (StandardPlotRangesDeep == null)
                        {
                            _error = Resource.NewMapViewModel_this_Value_Required;
                        }
                        else if (int.TryParse(StandardPlotRangesDeep, out var rangesDeepNum))
                        {
                            if (rangesDeepNum < 1)
                            {
                                _error = Resource.NewMapViewModel_this_Value_is_too_small;
                            }
                            else if (rangesDeepNum > 999)
                            {
                                _error = Resource.NewMapViewModel_this_Value_is_too_large;
                            }
                        }
                        else
                        {
                            _error = Resource.NewMapViewModel_this_Not_a_valid_number;
                        }
                        break;
                    // Standard plot rows wide must be an integer from 1 to 999.
                    case "StandardPlotRowsWide":
                        if (StandardPlotRowsWide == null)
                        {
                            _error = Resource.NewMapViewModel_this_Value_Required;
                        }
                        else if (int.TryParse(StandardPlotRowsWide, out var rowsWide))
                        {
                            if (rowsWide < 1)
                            {
                                _error = Resource.NewMapViewModel_this_Value_is_too_small;
                            }
                            else if (rowsWide > 999)
                            {
                                _error = Resource.NewMapViewModel_this_Value_is_too_large;
                            }
                        }
                        else
                        {
                            _error = Resource.NewMapViewModel_this_Not_a_valid_number;
                        }
                        break;
                    case "StandardPlotStartingID":
                        if (StandardPlotStartingId == null)
                        {
                            _error = Resource.NewMapViewModel_this_Value_Required;
                        }
                        else if (int.TryParse(StandardPlotStartingId,out var startingId))
                        {
                            // Besides being at least 1, the raw text may be at most five
                            // characters, so leading zeros count. For example, "123456" parses but
                            // is rejected, and "00101" passes.
                            if (startingId < 1)
                            {
                                _error = Resource.NewMapViewModel_this_Not_a_valid_number;
                            }
                            else if (StandardPlotStartingId.Length > 5)
                            {
                                _error = Resource.NewMapViewModel_this__5_digit_max;
                            }
                        }
                        else
                        {
                            _error = Resource.NewMapViewModel_this_Not_a_valid_number;
                        }
                        break;
                    // Plots per replication must be at least 1 and no more than ranges deep times
                    // rows wide. For example, 10 by 10 allows up to 100, so 150 gives "Cannot be
                    // larger than 100".
                    case "StandardPlotPlotsPerReplication":
                        if (StandardPlotPlotsPerReplication == null)
                        {
                            _error = Resource.NewMapViewModel_this_Value_Required;
                        }
                        else if (int.TryParse(StandardPlotPlotsPerReplication, out var plotsPerRep))
                        {
                            if (plotsPerRep < 1)
                            {
                                _error = Resource.NewMapViewModel_this_Not_a_valid_number;
                            }
                            else
                            {
                                // The parse results are ignored; a dimension that fails to parse
                                // stays 0, which makes maxPlots 0 and rejects any
                                // plots-per-replication value.
                                int.TryParse(StandardPlotRangesDeep,out var rangesDeep);
                                int.TryParse(StandardPlotRowsWide,out var rows);
                                var maxPlots = rangesDeep * rows;

                                //maximum number of plots on a map is 998001 (999x999)
                                if (maxPlots > 998001)
                                {
                                    maxPlots = 998001;
                                }
                                if (plotsPerRep > maxPlots)
                                {
                                    _error = string.Format(CultureInfo.CurrentCulture, Resource.NewMapViewModel_this_Cannot_be_larger_than__0_, maxPlots);
                                }
                            }
                        }
                        else
                        {
                            _error = Resource.NewMapViewModel_this_Not_a_valid_number;
                        }
                        break;
                    // The replication increment must be from 1 to 1000.
                    case "StandardPlotReplicationIncrement":
                        if (StandardPlotReplicationIncrement == null)
                        {
                            _error = Resource.NewMapViewModel_this_Value_Required;
                        }
                        else if (int.TryParse(StandardPlotReplicationIncrement, out var repIncr))
                        {
                            if (repIncr < 1 || repIncr > 1000)
                            {
                                _error = Resource.NewMapViewModel_this_Not_a_valid_number;
                            }
                        }
                        else
                        {
                            _error = Resource.NewMapViewModel_this_Not_a_valid_number;
                        }
                        break;
                    // The plot increment must be from 1 to 999.
                    case "StandardPlotPlotIncrement":
                        if (StandardPlotPlotIncrement == null)
                        {
                            _error = Resource.NewMapViewModel_this_Value_Required;
                        }
                        else if (int.TryParse(StandardPlotPlotIncrement, out var plotIncNum))
                        {

                            if (plotIncNum < 1 || plotIncNum > 999)
                            {
                                _error = Resource.NewMapViewModel_this_Not_a_valid_number;
                            }
                        }
                        else
                        {
                            _error = Resource.NewMapViewModel_this_Not_a_valid_number;
                        }
                        break;
                    // The description has no rule and so always yields string.Empty.
                    case "NewMapDescription":
                        break;
                    default:
                        _error = string.Empty;
                        break;
                }
                return _error;
            }
        }
        /// <summary>
        /// When true, a started import leaves the toolbox open instead of closing it.
        /// </summary>
        public bool FromHarvest { get; set; }

        public string LengthBoxText
        {
            get => _lengthBoxText;
            set
            {
                _lengthBoxText = value;
                RaisePropertyChanged(GetPropertyName(() => LengthBoxText));
            }
        }

        /// <summary>
        /// Rebuilds the header as the title, plus " - " and the name when there is one. Showing
        /// type selection collapses the name grid and every type grid, so this setter acts as the
        /// reset to the first step.
        /// </summary>
        [Localizable(false)]
        public Visibility NewMapTypeSelectionVisibility
        {
            get => _newMapTypeSelectionVisibility;
            set
            {
                _newMapTypeSelectionVisibility = value;
                ToolboxHeader = Resource.NewMapViewModel_ResetNewMap_New_Map;
                if (!string.IsNullOrEmpty(NewMapName))
                {
                    ToolboxHeader = ToolboxHeader + " - " + NewMapName;
                }

                if (_newMapTypeSelectionVisibility == Visibility.Visible)
                {
                    NewMapGridVisibility = Visibility.Collapsed;
                    RangeRowGridVisibility = Visibility.Collapsed;
                    StandardPlotGridVisibility = Visibility.Collapsed;
                    SubmapGridVisibility = Visibility.Collapsed;
                    FourRowGridVisibility = Visibility.Collapsed;
                }

                RaisePropertyChanged(GetPropertyName(() => NewMapTypeSelectionVisibility));
            }
        }

        /// <summary>
        /// Showing the name grid collapses the four type grids. A Collapsed value does not cascade,
        /// so the type-grid setters that collapse this grid do not recurse back.
        /// </summary>
        [Localizable(false)]
        public Visibility NewMapGridVisibility
        {
            get => _newMapGridVisibility;
            set
            {
                _newMapGridVisibility = value;
                ToolboxHeader = Resource.NewMapViewModel_ResetNewMap_New_Map;
                if (!string.IsNullOrEmpty(NewMapName))
                {
                    ToolboxHeader = ToolboxHeader + " - " + NewMapName;
                }

                if (NewMapGridVisibility == Visibility.Visible)
                {
                    RangeRowGridVisibility = Visibility.Collapsed;
                    StandardPlotGridVisibility = Visibility.Collapsed;
                    SubmapGridVisibility = Visibility.Collapsed;
                    FourRowGridVisibility = Visibility.Collapsed;
                }

                RaisePropertyChanged(GetPropertyName(() => NewMapGridVisibility));
            }
        }
        /// <summary>
        /// Every name change rebuilds the header. For example, typing "North" gives the title
        /// followed by " - North".
        /// </summary>
        [Localizable(false)]
        public string NewMapName
        {
            get => _newMapName;
            set
            {
                _newMapName = value;
                ToolboxHeader = Resource.NewMapViewModel_ResetNewMap_New_Map;
                if (!string.IsNullOrEmpty(_newMapName))
                {
                    ToolboxHeader = ToolboxHeader + " - " + _newMapName;
                }
                RaisePropertyChanged(GetPropertyName(() => NewMapName));
            }
        }

        [Localizable(false)]
        public string NewMapDescription
        {
            get => _newMapDescription;
            set
            {
                _newMapDescription = value;
                RaisePropertyChanged(GetPropertyName(() => NewMapDescription));
            }
        }

        /// <summary>
        /// The four type flags behave as one radio group: setting one true clears the other three
        /// through their setters, and those false writes stop the chain. Setting a flag false
        /// clears nothing else.
        /// </summary>
        [Localizable(false)]
        public bool NewMapRangeRowIsChecked
        {
            get => _newMapRangeRowIsChecked;
            set
            {
                _newMapRangeRowIsChecked = value;
                if (value)
                {
                    NewMapStandardPlotIsChecked = false;
                    NewMapSubmapIsChecked = false;
                    NewMapFourRowChecked = false;
                }
                RaisePropertyChanged(GetPropertyName(() => NewMapRangeRowIsChecked));
            }
        }

        [Localizable(false)]
        public bool NewMapFourRowChecked
        {
            get => _newMapFourRowChecked;
            set
            {
                _newMapFourRowChecked = value;
                if (value)
                {
                    NewMapRangeRowIsChecked = false;
                    NewMapSubmapIsChecked = false;
                    NewMapStandardPlotIsChecked = false;
                }
                RaisePropertyChanged(GetPropertyName(() => NewMapFourRowChecked));
            }
        }

        [Localizable(false)]
        public bool NewMapStandardPlotIsChecked
        {
            get => _newMapStandardPlotIsChecked;
            set
            {
                _newMapStandardPlotIsChecked = value;
                if (value)
                {
                    NewMapRangeRowIsChecked = false;
                    NewMapSubmapIsChecked = false;
                    NewMapFourRowChecked = false;
                }
                RaisePropertyChanged(GetPropertyName(() => NewMapStandardPlotIsChecked));
            }
        }

        [Localizable(false)]
        public bool NewMapSubmapIsChecked
        {
            get => _newMapSubmapIsChecked;
            set
            {
                _newMapSubmapIsChecked = value;
                if (value)
                {
                    NewMapStandardPlotIsChecked = false;
                    NewMapRangeRowIsChecked = false;
                    NewMapFourRowChecked = false;
                }
                RaisePropertyChanged(GetPropertyName(() => NewMapSubmapIsChecked));
            }
        }

        /// <summary>
        /// Must be set before Next on the submap path, since ValidateNewMap requires it and
        /// SelectNext opens its Path.
        /// </summary>
        [Localizable(false)]
        public SystemMapInfo NewMapSubmapItem
        {
            get => _newMapSubmapItem;
            set
            {
                _newMapSubmapItem = value;
                RaisePropertyChanged(GetPropertyName(() => NewMapSubmapItem));
            }
        }

        /// <summary>
        /// Kept as a notifying property so the view's description length limit comes from
        /// InitNewRangeRowMap.
        /// </summary>
        [Localizable(false)]
        public string DescriptionTextBoxMaxLen
        {
            get { return _descriptionTextBoxMaxLen; }
            set
            {
                _descriptionTextBoxMaxLen = value;
                RaisePropertyChanged(GetPropertyName(() => DescriptionTextBoxMaxLen));
            }
        }

        /// <summary>
        /// Returns the list field itself, so the change notification in SetupMapsList is what
        /// updates the binding.
        /// </summary>
        public IEnumerable<SystemMapInfo> NewMapSubmapItems => _parentMaps;

        /// <summary>
        /// The four-row grid reuses the range/row text fields. Showing it collapses the name grid
        /// and the other three type grids.
        /// </summary>
        [Localizable(false)]
        public Visibility FourRowGridVisibility
        {
            get { return _fourRowVisibility; }
            set
            {
                _fourRowVisibility = value;
                if (_fourRowVisibility == Visibility.Visible)
                {
                    NewMapGridVisibility = Visibility.Collapsed;
                    StandardPlotGridVisibility = Visibility.Collapsed;
                    SubmapGridVisibility = Visibility.Collapsed;
                    RangeRowGridVisibility = Visibility.Collapsed;
                }
                RaisePropertyChanged(GetPropertyName(() => FourRowGridVisibility));
            }
        }

        /// <summary>
        /// Showing the range/row grid collapses the name grid and the other three type grids.
        /// </summary>
        [Localizable(false)]
        public Visibility RangeRowGridVisibility
        {
            get { return _rangeRowGridVisibility; }
            set
            {
                _rangeRowGridVisibility = value;
                if (_rangeRowGridVisibility == Visibility.Visible)
                {
                    NewMapGridVisibility = Visibility.Collapsed;
                    StandardPlotGridVisibility = Visibility.Collapsed;
                    SubmapGridVisibility = Visibility.Collapsed;
                    FourRowGridVisibility = Visibility.Collapsed;
                }
                RaisePropertyChanged(GetPropertyName(() => RangeRowGridVisibility));
            }
        }

        /// <summary>
        /// Also notifies RangeRowRangesDeepMaxValue, which is the constant 999.
        /// </summary>
        public string RangeRowRangesDeepText
        {
            get => _rangeRowRangesDeepText;
            set
            {
                _rangeRowRangesDeepText = value;
                RaisePropertyChanged(GetPropertyName(() => RangeRowRangesDeepText));
                RaisePropertyChanged(GetPropertyName(() => RangeRowRangesDeepMaxValue));
            }
        }

        /// <summary>
        /// Also notifies RangeRowRowsWideMaxValue, which is the constant 999.
        /// </summary>
        public string RangeRowRowsWideText
        {
            get => _rangeRowRowsWideText;
            set
            {
                _rangeRowRowsWideText = value;
                RaisePropertyChanged(GetPropertyName(() => RangeRowRowsWideText));
                RaisePropertyChanged(GetPropertyName(() => RangeRowRowsWideMaxValue));
            }
        }

        public string RangeRowRangeIncrementText
        {
            get => _rangeRowRangeIncrementText;
            set
            {
                _rangeRowRangeIncrementText = value;
                RaisePropertyChanged(GetPropertyName(() => RangeRowRangeIncrementText));
            }
        }

        public string RangeRowRowIncrementText
        {
            get => _rangeRowRowIncrementText;
            set
            {
                _rangeRowRowIncrementText = value;
                RaisePropertyChanged(GetPropertyName(() => RangeRowRowIncrementText));
            }
        }

        public string RangeRowStartingRangeText
        {
            get => _rangeRowStartingRangeText;
            set
            {
                _rangeRowStartingRangeText = value;
                RaisePropertyChanged(GetPropertyName(() => RangeRowStartingRangeText));
            }
        }

        public string RangeRowStartingRowText
        {
            get => _rangeRowStaringRowText;
            set
            {
                _rangeRowStaringRowText = value;
                RaisePropertyChanged(GetPropertyName(() => RangeRowStartingRowText));
            }
        }

        /// <summary>
        /// Showing the submap grid collapses the name grid and the other three type grids.
        /// </summary>
        [Localizable(false)]
        public Visibility SubmapGridVisibility
        {
            get => _submapGridVisibility;
            set
            {
                _submapGridVisibility = value;
                if (_submapGridVisibility == Visibility.Visible)
                {
                    NewMapGridVisibility = Visibility.Collapsed;
                    RangeRowGridVisibility = Visibility.Collapsed;
                    StandardPlotGridVisibility = Visibility.Collapsed;
                    FourRowGridVisibility = Visibility.Collapsed;
                }
                RaisePropertyChanged(GetPropertyName(() => SubmapGridVisibility));
            }
        }

        /// <summary>
        /// Also notifies SubmapStartingRangeValue, which is derived from this text.
        /// </summary>
        public string SubmapStartingRange
        {
            get => _submapStartingRange;
            set
            {
                _submapStartingRange = value;
                RaisePropertyChanged(GetPropertyName(() => SubmapStartingRange));
                RaisePropertyChanged(GetPropertyName(() => SubmapStartingRangeValue));
            }
        }

        /// <summary>
        /// Also notifies SubmapStartingRowValue, which is derived from this text.
        /// </summary>
        public string SubmapStartingRow
        {
            get => _submapStartingRow;
            set
            {
                _submapStartingRow = value;
                RaisePropertyChanged(GetPropertyName(() => SubmapStartingRow));
                RaisePropertyChanged(GetPropertyName(() => SubmapStartingRowValue));
            }
        }

        public string SubmapEndingRange
        {
            get => _submapEndingRange;
            set
            {
                _submapEndingRange = value;
                RaisePropertyChanged(GetPropertyName(() => SubmapEndingRange));
            }
        }

        public string SubmapEndingRow
        {
            get => _submapEndingRow;
            set
            {
                _submapEndingRow = value;
                RaisePropertyChanged(GetPropertyName(() => SubmapEndingRow));
            }
        }
        /// <summary>
        /// Converts a physical row string to its display form with the parent-map converter, so it
        /// needs _positionConvert to have been built.
        /// </summary>
        private string RetrieveValidDisplayRow(string rowValue)
        {
            return _positionConvert.CalculateDisplayRowPosition(rowValue);
        }
        /// <summary>
        /// Showing the standard plot grid collapses the name grid and the other three type grids.
        /// </summary>
        [Localizable(false)]
        public Visibility StandardPlotGridVisibility
        {
            get => _standardPlotGridVisibility;
            set
            {
                _standardPlotGridVisibility = value;
                if (_standardPlotGridVisibility == Visibility.Visible)
                {
                    NewMapGridVisibility = Visibility.Collapsed;
                    RangeRowGridVisibility = Visibility.Collapsed;
                    SubmapGridVisibility = Visibility.Collapsed;
                    FourRowGridVisibility = Visibility.Collapsed;
                }
                RaisePropertyChanged(GetPropertyName(() => StandardPlotGridVisibility));
            }
        }

        public string StandardPlotRangesDeep
        {
            get => _standardPlotRangesDeep;
            set
            {
                _standardPlotRangesDeep = value;
                RaisePropertyChanged(GetPropertyName(() => StandardPlotRangesDeep));
            }
        }

        public string StandardPlotRowsWide
        {
            get => _standardPlotRowsWide;
            set
            {
                _standardPlotRowsWide = value;
                RaisePropertyChanged(GetPropertyName(() => StandardPlotRowsWide));
            }
        }

        public string StandardPlotStartingId
        {
            get => _standardPlotStartingId;
            set
            {
                _standardPlotStartingId = value;
                RaisePropertyChanged(GetPropertyName(() => StandardPlotStartingId));
            }
        }

        public string StandardPlotPlotsPerReplication
        {
            get => _standardPlotPlotsPerReplication;
            set
            {
                _standardPlotPlotsPerReplication = value;
                RaisePropertyChanged(GetPropertyName(() => StandardPlotPlotsPerReplication));
            }
        }

        public string StandardPlotReplicationIncrement
        {
            get => _standardPlotReplicationIncrement;
            set
            {
                _standardPlotReplicationIncrement = value;
                RaisePropertyChanged(GetPropertyName(() => StandardPlotReplicationIncrement));
            }
        }

        public string StandardPlotPlotIncrement
        {
            get => _standardPlotPlotIncrement;
            set
            {
                _standardPlotPlotIncrement = value;
                RaisePropertyChanged(GetPropertyName(() => StandardPlotPlotIncrement));
            }
        }

        /// <summary>
        /// Holds the localized label for the chosen numbering pattern and is set only by the two
        /// pattern checkbox setters.
        /// </summary>
        public string StandardPlotPattern
        {
            get => _standardPlotPattern;
            set
            {
                _standardPlotPattern = value;
                RaisePropertyChanged(GetPropertyName(()=>StandardPlotPattern));
            }
        }

        public string StandardPlotDirection
        {
            get => _standardPlotDirection;
            set
            {
                _standardPlotDirection = value;
                RaisePropertyChanged(GetPropertyName(() => StandardPlotDirection));
            }
        }

        /// <summary>
        /// Both pattern notifications are raised because the two checkboxes read one shared flag.
        /// </summary>
        public bool SerpintinePatternIsChecked
        {
            get => _serpintinePatternIsChecked;
            set
            {
                _serpintinePatternIsChecked = value;

                StandardPlotPattern = value ? Resource.NewMapViewModel_SerpintinePatternIsChecked_Serpentine : Resource.NewMapViewModel_SerpintinePatternIsChecked_Sequential;

                RaisePropertyChanged(GetPropertyName(() => SequentialPatternIsChecked));
                RaisePropertyChanged(GetPropertyName(() => SerpintinePatternIsChecked));
            }
        }

        public bool SequentialPatternIsChecked
        {
            get => !_serpintinePatternIsChecked;
            set
            {
                _serpintinePatternIsChecked = !value;

                StandardPlotPattern = value ? Resource.NewMapViewModel_SerpintinePatternIsChecked_Sequential : Resource.NewMapViewModel_SerpintinePatternIsChecked_Serpentine;

                RaisePropertyChanged(GetPropertyName(() => SequentialPatternIsChecked));
                RaisePropertyChanged(GetPropertyName(() => SerpintinePatternIsChecked));
            }
        }
        /// <summary>
        /// One flag drives both direction checkboxes, and the label follows it. For example, the
        /// constructor's false gives the Vertical label.
        /// </summary>
        public bool HorizontalIsChecked
        {
            get => _horizontalIsChecked;
            set
            {
                _horizontalIsChecked = value;

                StandardPlotDirection = value ? Resource.NewMapViewModel_HorizontalIsChecked_Horizontal : Resource.NewMapViewModel_HorizontalIsChecked_Vertical;

                RaisePropertyChanged(GetPropertyName(() => VerticalIsChecked));
                RaisePropertyChanged(GetPropertyName(() => HorizontalIsChecked));
            }
        }

        public bool VerticalIsChecked
        {
            get => !_horizontalIsChecked;
            set
            {
                _horizontalIsChecked = !value;

                StandardPlotDirection = value ? Resource.NewMapViewModel_HorizontalIsChecked_Vertical : Resource.NewMapViewModel_HorizontalIsChecked_Horizontal;

                RaisePropertyChanged(GetPropertyName(() => VerticalIsChecked));
                RaisePropertyChanged(GetPropertyName(() => HorizontalIsChecked));
            }
        }

        /// <summary>
        /// Only clears copy mode; no other state is changed here.
        /// </summary>
        public void InitNewMapFromImport()
        {
            IsCopy = false;
        }

        /// <summary>
        /// Returns the message from the last indexer call rather than an object-level error.
        /// </summary>
        public string Error
        {
            get
            {
                return _error;
            }
        }

        /// <summary>
        /// CanSelectOk runs on every command requery and, as a side effect, sets ShowOkButton.
        /// </summary>
        public ICommand OkCommand
        {
            get { return _okCommand ?? (_okCommand = new RelayCommand(SelectOk, CanSelectOk)); }
        }

        public ICommand NewMapCommand
        {
            get { return _newMapCommand ?? (_newMapCommand = new RelayCommand(CreateNewMap, CanCreateNewMap)); }
        }

        public bool CanCreateNewMap()
        {
            return true;
        }

        public void CreateNewMap()
        {
            InitNewMapGrid();
        }

        public ICommand ImportMapCommand
        {
            get { return _importMapCommand ?? (_importMapCommand = new RelayCommand(CreateNewMapFromFileImport, CanCreateNewMapFromFileImport)); }
        }
        public bool CanCreateNewMapFromFileImport()
        {
            return true;
        }
        /// <summary>
        /// Takes the paths chosen in the dialog and hands them to an ImportMapMessage. When the
        /// message is hidden, the list view is notified. Unless FromHarvest is set, the toolbox
        /// closes right after Show instead of waiting for the message to hide.
        /// </summary>
        public void CreateNewMapFromFileImport()
        {
            string[] newMap = GetFileFromFileExplorer();
            if(newMap!=null && newMap.Length >0)
            {
                var message = new ImportMapMessage(newMap);
                message.WhenHidden((m) => { NotifyListView(); });
                message.Show();
                if (!FromHarvest)
                {
                    ToolboxNavigation.Close();
                }
            }
        }

        /// <summary>
        /// Merges the file filters of every enabled import service into one dialog filter. The
        /// WinForms dialog opens at the imports folder and allows multiple files; null is returned
        /// when the dialog is cancelled.
        /// </summary>
        private string[] GetFileFromFileExplorer()
        {
            List<FileFilter> fileFilters = new List<FileFilter>();
            foreach (IMapImportServiceProvider service in _pluginHost.MapImportServices.EnabledServiceInterfaces)
            {
                fileFilters.AddRange(service.GetSupportedFileFilters());
            }
            var fileFilter = FileFilter.GetFilterString(fileFilters);

            var openFileFromFileExplorer = new System.Windows.Forms.OpenFileDialog
            {
                Filter = fileFilter,
                InitialDirectory = Locations.ImportsDataRoot,
                Multiselect = true
            };

            if (openFileFromFileExplorer.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    return openFileFromFileExplorer.FileNames;
                }
                catch (Exception exception)
                {
                    // A failure while reading the chosen names is logged and shown to the user,
                    // and null is returned, which the caller treats as no files chosen.
                    var exMessage = string.Format(string.Format(CultureInfo.CurrentCulture, Resource.NewMapViewModel_GetFileFromFileExplorer_Error_in_file_header____0___1_, openFileFromFileExplorer.FileName, exception.Message), "Melbevo");
                    ErrorLogger.Error(exception.Message, exception);
                    UserNotification.SendError(exMessage, exMessage);
                    return null;
                }
            }

            return null;
        }

        /// <summary>
        /// On the name grid, OK is hidden. On a type grid, the matching validator decides, and
        /// four-row reuses ValidateRangeRow because it shares those fields. The submap grid relies
        /// on SubmapErrors, which ValidateSubmap sets through the check-state commands. If no grid
        /// is visible, ShowOkButton keeps its previous value.
        /// </summary>
        public bool CanSelectOk()
        {
            // In copy mode, OK depends only on the name and parent checks in ValidateNewMap.
            if (IsCopy)
            {
                return ValidateNewMap();
            }
            if (NewMapGridVisibility == Visibility.Visible)
            {
                ShowOkButton = false;
                return false;
            }
            if (RangeRowGridVisibility == Visibility.Visible)
            {
                ShowOkButton = ValidateRangeRow();
            }
            if (SubmapGridVisibility == Visibility.Visible)
            {
                ShowOkButton = SubmapErrors == string.Empty;
            }
            if (StandardPlotGridVisibility == Visibility.Visible)
            {
                ShowOkButton = ValidateStandardPlot();
            }
            if (FourRowGridVisibility == Visibility.Visible)
            {
                ShowOkButton = ValidateRangeRow();
            }
            return ShowOkButton;
        }
        /// <summary>
        /// Gates Next and copy-mode OK. It checks the untrimmed name against the nested .hmf path
        /// only, so it is narrower than the indexer's check of four paths with a trimmed name.
        /// </summary>
        private bool ValidateNewMap()
        {
            if(string.IsNullOrEmpty(NewMapName))
            {
                return false;
            }
            // On the submap path a parent must be chosen, since SelectNext reads
            // NewMapSubmapItem.Path.
            if(NewMapSubmapIsChecked&&NewMapSubmapItem ==null)
            {
                return false;
            }
            if (Path.GetInvalidFileNameChars().Any(ch => NewMapName.Contains(ch)))
            {
                return false;
            }

            if (File.Exists(Path.Combine(Locations.MapsDataRoot, NewMapName, NewMapName + ".hmf")))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks fields in the order ranges deep, rows wide, range increment, row increment,
        /// starting range, starting row. The first failure writes its message to RangeRowMapErrors
        /// and returns false; success clears the message. Unlike the indexer, it does not compare
        /// the increments with the map size.
        /// </summary>
        private bool ValidateRangeRow()
        {
            if (RangeRowRangesDeepText == null || !int.TryParse(RangeRowRangesDeepText, out var rangesDeepNum))
            {
                RangeRowMapErrors = Resource.NewMapViewModel_ValidateRangeRow_Invalid_range_value;
                return false;
            }

            if (rangesDeepNum <= 0 || rangesDeepNum > 999)
            {
                RangeRowMapErrors = Resource.NewMapViewModel_ValidateRangeRow_Range_value_must_be_between_0_999;
                return false;
            }

            if (RangeRowRowsWideText == null || !int.TryParse(RangeRowRowsWideText, out var rowsWideNum))
            {
                RangeRowMapErrors = Resource.NewMapViewModel_ValidateRangeRow_Invalid_row_value;
                return false;
            }

            if (rowsWideNum <= 0 || rowsWideNum > 999)
            {
                RangeRowMapErrors = Resource.ImportToolboxViewModel_ValidateRangeRow_Row_value_must_be_between_0_999;
                return false;
            }

            if (RangeRowRangeIncrementText == null || !int.TryParse(RangeRowRangeIncrementText, out var rangeIncrNum))
            {
                RangeRowMapErrors = Resource.NewMapViewModel_ValidateRangeRow_Invalid_Range_increment_value;
                return false;
            }

            if (rangeIncrNum <= 0)
            {
                RangeRowMapErrors = Resource.NewMapViewModel_ValidateRangeRow_Invalid_Range_increment_value;
                return false;
            }

            if (!int.TryParse(RangeRowRangesDeepText, out rangesDeepNum))
            {
                RangeRowMapErrors = Resource.NewMapViewModel_ValidateRangeRow_Invalid_value_for_Ranges_deep;
                return false;
            }

            if (RangeRowRowIncrementText == null || !int.TryParse(RangeRowRowIncrementText, out var rowIncrNum))
            {
                RangeRowMapErrors = Resource.NewMapViewModel_ValidateRangeRow_Invalid_Row_increment_value;
                return false;
            }

            if (rowIncrNum <= 0)
            {
                RangeRowMapErrors = Resource.NewMapViewModel_ValidateRangeRow_Invalid_Row_increment_value;
                return false;
            }

            if (!int.TryParse(RangeRowRowsWideText, out rowsWideNum))
            {
                RangeRowMapErrors = Resource.NewMapViewModel_ValidateRangeRow_Invalid_value_for_Rows_wide;
                return false;
            }

            if (RangeRowStartingRangeText == null || !int.TryParse(RangeRowStartingRangeText, out var startRangeNum))
            {
                RangeRowMapErrors = Resource.NewMapViewModel_ValidateRangeRow_Invalid_starting_Range;
                return false;
            }

            // The bound is the constant 999 rather than the entered ranges deep, and 0 is accepted
            // here. For example, ranges deep 10 with starting range 50 passes this check.
            if (startRangeNum < 0 || startRangeNum > RangeRowRangesDeepMaxValue)
            {
                RangeRowMapErrors = string.Format(CultureInfo.CurrentCulture, Resource.NewMapViewModel_ValidateRangeRow_Starting_Range_must_be_between_0__0_, RangeRowRangesDeepMaxValue);
                return false;
            }

            if (RangeRowStartingRowText == null || !int.TryParse(RangeRowStartingRowText, out var startRowNum))
            {
                RangeRowMapErrors = Resource.NewMapViewModel_ValidateRangeRow_Invalid_starting_Row;
                return false;
            }

            // As for ranges, the starting row is checked against the constant 999 and may be 0
            // here.
            if (startRowNum < 0 || startRowNum > RangeRowRowsWideMaxValue)
            {
                RangeRowMapErrors = string.Format(CultureInfo.CurrentCulture, Resource.NewMapViewModel_ValidateRangeRow_Starting_Row_must_be_between_0__0_, RangeRowRowsWideMaxValue);
                return false;
            }

            RangeRowMapErrors = string.Empty;
            return true;
        }

        /// <summary>
        /// Requires the parent MapInfo and a chosen parent, then checks starting range, starting
        /// row, ending range and ending row in that order. A blank value or a blank bound reports
        /// "can not be blank", and a converter exception reports the same between-bounds message as
        /// an out-of-range value. On success the bounds are recomputed and SubmapErrors becomes
        /// empty, which enables OK.
        /// </summary>
        private bool ValidateSubmap()
        {
            if (_parentMapInfo == null)
            {
                SubmapErrors = Resource.NewMapViewModel_ValidateSubmap_Parent_map_could_not_be_determined_;
                return false;
            }

            if (NewMapSubmapItem == null)
            {
                return false;
            }

            if (!string.IsNullOrEmpty(SubmapStartingRange) &&
                !string.IsNullOrEmpty(SubmapMaxStartingRangeDisplayValue) &&
                !string.IsNullOrEmpty(SubmapMinStartingRangeDisplayValue))
            {
                try
                {
                    // Both the value and its bounds go through the same converter, so the
                    // comparison is between physical positions, not between display strings.
                    var subRange = _positionConvert.CalculatePhysicalRangePosition(SubmapStartingRange);
                    if (subRange > _positionConvert.CalculatePhysicalRangePosition(SubmapMaxStartingRangeDisplayValue) ||
                        subRange < _positionConvert.CalculatePhysicalRangePosition(SubmapMinStartingRangeDisplayValue))
                    {
                        SubmapErrors = string.Format(CultureInfo.InvariantCulture, Resource.NewMapViewModel_ValidateSubmap_Starting_Range_must_be_between__0___1_, SubmapMinStartingRangeDisplayValue, SubmapMaxStartingRangeDisplayValue);
                        return false;
                    }
                }
                catch (Exceptions.PlotPositionRangeException)
                {
                   
                    SubmapErrors = string.Format(CultureInfo.InvariantCulture, Resource.NewMapViewModel_ValidateSubmap_Starting_Range_must_be_between__0___1_, SubmapMinStartingRangeDisplayValue, SubmapMaxStartingRangeDisplayValue);
                    return false;
                }
            }
            else
            {
                SubmapErrors = Resource.NewMapViewModel_ValidateSubmap_Starting_range_can_not_be_blank_;
                return false;
            }

            if (!string.IsNullOrEmpty(SubmapStartingRow) &&
                !string.IsNullOrEmpty(SubmapMaxStartingRowDisplayValue) &&
                !string.IsNullOrEmpty(SubmapMinStartingRowDisplayValue))
            {
                try
                {
                    var subRow = _positionConvert.CalculatePhysicalRowPosition(SubmapStartingRow);
                    if (subRow > _positionConvert.CalculatePhysicalRowPosition(SubmapMaxStartingRowDisplayValue) ||
                        subRow < _positionConvert.CalculatePhysicalRowPosition(SubmapMinStartingRowDisplayValue))
                    {
                        SubmapErrors = string.Format(CultureInfo.InvariantCulture, Resource.NewMapViewModel_ValidateSubmap_Starting_Row_must_be_between__0___1_, SubmapMinStartingRowDisplayValue, SubmapMaxStartingRowDisplayValue);
                        return false;
                    }
                }
                catch (Exceptions.PlotPositionRowException)
                {
                    
                    SubmapErrors = string.Format(CultureInfo.InvariantCulture, Resource.NewMapViewModel_ValidateSubmap_Starting_Row_must_be_between__0___1_, SubmapMinStartingRowDisplayValue, SubmapMaxStartingRowDisplayValue);
                    return false;
                }
            }
            else
            {
                
                SubmapErrors = Resource.NewMapViewModel_ValidateSubmap_Starting_row_can_not_be_blank_;
                return false;
            }


            if (!string.IsNullOrEmpty(SubmapEndingRange) &&
                !string.IsNullOrEmpty(SubmapMaxEndingRangeDisplayValue) &&
                !string.IsNullOrEmpty(SubmapMinEndingRangeDisplayValue))
            {
                try
                {
                    var subRange = _positionConvert.CalculatePhysicalRangePosition(SubmapEndingRange);
                    if (subRange > _positionConvert.CalculatePhysicalRangePosition(SubmapMaxEndingRangeDisplayValue) ||
                        subRange < _positionConvert.CalculatePhysicalRangePosition(SubmapMinEndingRangeDisplayValue))
                    {
                        SubmapErrors = string.Format(CultureInfo.InvariantCulture, Resource.NewMapViewModel_ValidateSubmap_Ending_Range_must_be_between__0___1_, SubmapMinEndingRangeDisplayValue, SubmapMaxEndingRangeDisplayValue);
                        return false;
                    }
                }
                catch (Exceptions.PlotPositionRangeException)
                {
                    
                    SubmapErrors = string.Format(CultureInfo.InvariantCulture, Resource.NewMapViewModel_ValidateSubmap_Ending_Range_must_be_between__0___1_, SubmapMinEndingRangeDisplayValue, SubmapMaxEndingRangeDisplayValue);
                    return false;
                }
            }
            else
            {
                SubmapErrors = Resource.NewMapViewModel_ValidateSubmap_Ending_range_can_not_be_blank_;
                return false;
            }

            if (!string.IsNullOrEmpty(SubmapEndingRow) && 
                !string.IsNullOrEmpty(SubmapMaxEndingRowDisplayValue) && 
                !string.IsNullOrEmpty(SubmapMinEndingRowDisplayValue))
            {
                try
                {
                    var subRow = _positionConvert.CalculatePhysicalRowPosition(SubmapEndingRow);
                    if (subRow > _positionConvert.CalculatePhysicalRowPosition(SubmapMaxEndingRowDisplayValue) ||
                        subRow < _positionConvert.CalculatePhysicalRowPosition(SubmapMinEndingRowDisplayValue))
                    {
                        SubmapErrors = string.Format(CultureInfo.InvariantCulture, Resource.NewMapViewModel_ValidateSubmap_Ending_Row_must_be_between__0___1_, SubmapMinEndingRowDisplayValue, SubmapMaxEndingRowDisplayValue);
                        return false;
                    }
                }
                catch (Exceptions.PlotPositionRowException)
                {
                    
                    SubmapErrors = string.Format(CultureInfo.InvariantCulture, Resource.NewMapViewModel_ValidateSubmap_Ending_Row_must_be_between__0___1_, SubmapMinEndingRowDisplayValue, SubmapMaxEndingRowDisplayValue);
                    return false;
                }
            }
            else
            {
                SubmapErrors = Resource.NewMapViewModel_ValidateSubmap_Ending_row_can_not_be_blank_;
                return false;
            }

            // The bounds are recomputed only after all four values pass, so a failed check leaves
            // the previous bounds in place.
            UpdateSubmapMinMaxValues();
            SubmapErrors = string.Empty;
            return true;
        }

        /// <summary>
        /// Keeps each start below its end. The maximum start is one physical step before the
        /// current end, and the minimum end is one step after the current start. For example, an
        /// ending range at physical 8 sets the maximum starting range to the display of 7. A result
        /// of 0 or less, or an empty minimum, leaves the old bound unchanged.
        /// </summary>
        private void UpdateSubmapMinMaxValues()
        {
            if (!string.IsNullOrEmpty(SubmapEndingRange))
            {
                var subRange = _positionConvert.CalculatePhysicalRangePosition(SubmapEndingRange);
                subRange--;
                if (subRange > 0)
                {
                    SubmapMaxStartingRangeDisplayValue = _positionConvert.CalculateDisplayRangePosition(subRange.ToString(CultureInfo.CurrentCulture));
                }
            }

            if (!string.IsNullOrEmpty(SubmapEndingRow))
            {
                var subRow = _positionConvert.CalculatePhysicalRowPosition(SubmapEndingRow);
                subRow--;
                if (subRow > 0)
                {
                    SubmapMaxStartingRowDisplayValue = _positionConvert.CalculateDisplayRowPosition(subRow.ToString(CultureInfo.CurrentCulture));
                }
            }
            string validMinEndRow = CalculateValidSubmapMinEndingRowDisplayValue();
            if (!string.IsNullOrEmpty(validMinEndRow))
            {
                SubmapMinEndingRowDisplayValue = validMinEndRow;
            }

            string validMinEndRange = CaluclateValidSubmapMinEndingRangeDisplayValue();
            if (!string.IsNullOrEmpty(validMinEndRange))
            {
                SubmapMinEndingRangeDisplayValue = validMinEndRange;
            }

        }

        /// <summary>
        /// Returns only true or false and sets no message. It repeats the indexer's standard plot
        /// rules, except that it lets ranges deep and rows wide be 0. A 0 dimension still fails,
        /// because plots per replication must be at least 1 and then exceeds the product 0.
        /// </summary>
        private bool ValidateStandardPlot()
        {
            if (StandardPlotRangesDeep == null ||
                !int.TryParse(StandardPlotRangesDeep, out var rangesDeepNum))
            {
                return false;
            }
            if (rangesDeepNum < 0 || rangesDeepNum > 999)
            {
                return false;
            }

            if (StandardPlotRowsWide == null ||
                !int.TryParse(StandardPlotRowsWide, out var rowsWideNum))
            {
                return false;
            }
            if (rowsWideNum < 0 || rowsWideNum > 999)
            {
                return false;
            }

            if (StandardPlotStartingId == null ||
                !int.TryParse(StandardPlotStartingId, out var startingId))
            {
                return false;
            }

            if (StandardPlotStartingId.Length > 5 ||
                startingId < 1)
            {
                return false;
            }

            if (StandardPlotPlotsPerReplication == null ||
                !int.TryParse(StandardPlotPlotsPerReplication, out var plotsPerRep))
            {
                return false;
            }

            if (plotsPerRep < 1)
            {
                return false;
            }

            // The parse results are ignored here because both values already parsed above.
            int.TryParse(StandardPlotRangesDeep, out var rangesDeep);
            int.TryParse(StandardPlotRowsWide, out var rows);
            var maxPlots = rangesDeep * rows;
            if (maxPlots > 998001)
            {
                maxPlots = 999;
            }

            if (plotsPerRep > maxPlots)
            {
                return false;
            }

            // The replication increment must be from 1 to 1000, matching the indexer.
            if (StandardPlotReplicationIncrement == null ||
                !int.TryParse(StandardPlotReplicationIncrement, out var repIncr))
            {
                return false;
            }
            if (repIncr < 1 || repIncr > 1000)
            {
                return false;
            }

            if (StandardPlotPlotIncrement == null ||
                !int.TryParse(StandardPlotPlotIncrement, out var plotIncNum))
            {
                return false;
            }
            if (plotIncNum < 1 || plotIncNum > 999)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// In copy mode, the grid for the checked type is revealed first, so that the visibility
        /// tests below pick the right branch. Each branch builds its map info from the text fields
        /// with Convert.ToInt32, which relies on the validators having passed.
        /// </summary>
        public void SelectOk()
        {
            var pattern =
                SequentialPatternIsChecked ? LayoutPattern.Sequential : LayoutPattern.Serpentine;
            if (IsCopy)
            {
                if (NewMapRangeRowIsChecked)
                {
                    RangeRowGridVisibility = Visibility.Visible;
                }
                else if (NewMapStandardPlotIsChecked)
                {
                    StandardPlotGridVisibility = Visibility.Visible;
                }
                else if (NewMapFourRowChecked)
                {
                    FourRowGridVisibility = Visibility.Visible;
                }
            }
            // The trimmed name is used for both the folder and the file, giving
            // MapsDataRoot/name/name.hmf, the same path SaveMap registers.
            string nameTrimmed = NewMapName.Trim();
            if (RangeRowGridVisibility == Visibility.Visible)
            {
                var mapInfo = new MapInfo(nameTrimmed,
                     new MapSize(Convert.ToInt32(RangeRowRangesDeepText, CultureInfo.CurrentCulture),
                                 Convert.ToInt32(RangeRowRowsWideText, CultureInfo.CurrentCulture)),
                                 new PlotPosition(Convert.ToInt32(RangeRowStartingRangeText, CultureInfo.CurrentCulture),
                                                  Convert.ToInt32(RangeRowStartingRowText, CultureInfo.CurrentCulture)))
                {
                    LayoutPattern = pattern,
                    Description = NewMapDescription,
                    RangeIncrement = Convert.ToInt32(RangeRowRangeIncrementText, CultureInfo.CurrentCulture),
                    RowIncrement = Convert.ToInt32(RangeRowRowIncrementText, CultureInfo.CurrentCulture)
                };

                // The using block disposes the new storage before SaveMap registers the map in
                // system storage.
                using (var mapStorage =
                    _mapFactory.CreateMap(mapInfo,
                        Path.Combine(Locations.MapsDataRoot, nameTrimmed, nameTrimmed + ".hmf")))
                {
                    mapStorage.SaveIdentifier(ReservedIdentifiers.RangeRowIdentifier);
                }

                SaveMap();

                // The view returns to type selection before NotifyListView clears the fields and
                // raises ShowListView.
                NewMapTypeSelectionVisibility = Visibility.Visible;
                NewMapGridVisibility = Visibility.Collapsed;

                NotifyListView();
            }
            else if (FourRowGridVisibility == Visibility.Visible)
            {
                // Rows wide is doubled unless copying. For example, 10 rows wide entered becomes a
                // four-row map 20 rows wide.
                var mapInfo = new MapInfo(NewMapName.Trim(),
                    new MapSize(Convert.ToInt32(RangeRowRangesDeepText, CultureInfo.CurrentCulture),
                        Convert.ToInt32(RangeRowRowsWideText, CultureInfo.CurrentCulture) * (IsCopy ? 1 : 2)),
                    new PlotPosition(Convert.ToInt32(RangeRowStartingRangeText, CultureInfo.CurrentCulture),
                        Convert.ToInt32(RangeRowStartingRowText, CultureInfo.CurrentCulture)))
                {
                    LayoutPattern = pattern,
                    Description = NewMapDescription,
                    RangeIncrement = Convert.ToInt32(RangeRowRangeIncrementText, CultureInfo.CurrentCulture),
                    RowIncrement = Convert.ToInt32(RangeRowRowIncrementText, CultureInfo.CurrentCulture),
                    MapType = MapType.FourRow
                };

                using (var mapStorage =
                    _mapFactory.CreateMap(mapInfo,
                        Path.Combine(Locations.MapsDataRoot, nameTrimmed, nameTrimmed + ".hmf")))
                {
                    mapStorage.SaveIdentifier(ReservedIdentifiers.RangeRowIdentifier);
                }

                SaveMap();

                // The four-row branch does not reset the view here; OnFourRowGenerationComplete
                // does that once the generator finishes.
                StartFourRowGeneratorThread(mapInfo);
            }
            else if (SubmapGridVisibility == Visibility.Visible)
            {
                // Every submap created here is an easement.
                const SubMapType submapType = SubMapType.Easement;

                // A fresh converter built from the parent's MapInfo turns the four display strings
                // into the physical start and end positions stored in the SubMapInfo.
                var localizedInfo = new PhysicalToDisplayConverter(_parentMapInfo);

                var startingRange =
                    localizedInfo.CalculatePhysicalRangePosition(
                        SubmapStartingRange);
                
                var startingRow =
                    localizedInfo.CalculatePhysicalRowPosition(
                    SubmapStartingRow);
                
                var endingRange =
                    localizedInfo.CalculatePhysicalRangePosition(
                        SubmapEndingRange);
               
                var endingRow =
                    localizedInfo.CalculatePhysicalRowPosition(
                    SubmapEndingRow);
                
                

                var startingPosition = new PlotPosition(startingRange, startingRow);
                var endingPosition = new PlotPosition(endingRange, endingRow);

                var submapInfo = new SubMapInfo(NewMapName.Trim(), submapType, startingPosition, endingPosition)
                {
                    Description = NewMapDescription
                };

                // The submap is written into the parent's existing storage instead of a new file,
                // then recorded in system storage with the parent's name.
                using (var mapStorage = _mapFactory.OpenMap(NewMapSubmapItem.Path))
                {
                    mapStorage.SaveSubMapInfo(submapInfo);
                }

                _systemStorage.SaveSubMap(new SystemSubMapInfo(NewMapName.Trim(), NewMapSubmapItem.Name)
                {
                    Description = NewMapDescription
                });

                NewMapTypeSelectionVisibility = Visibility.Visible;
                NewMapGridVisibility = Visibility.Collapsed;

                NotifyListView();
            }
            else if (StandardPlotGridVisibility == Visibility.Visible)
            {
                // Standard plot maps always start at position 1,1. Numbering comes from the
                // starting id, the replication and plot increments, the pattern and the direction.
                var mapInfo = new MapInfo(NewMapName.Trim(),
                    new MapSize(Convert.ToInt32(StandardPlotRangesDeep, CultureInfo.CurrentCulture), 
                                Convert.ToInt32(StandardPlotRowsWide, CultureInfo.CurrentCulture)),
                    new PlotPosition(1,1))
                {
                    LayoutPattern = pattern,
                    Description = NewMapDescription,
                    StartingPlotIdentifier = Convert.ToInt32(StandardPlotStartingId, CultureInfo.CurrentCulture),
                    RepIncrement = Convert.ToInt32(StandardPlotReplicationIncrement, CultureInfo.CurrentCulture),
                    PlotsPerRep = Convert.ToInt32(StandardPlotPlotsPerReplication, CultureInfo.CurrentCulture),
                    MapType = MapType.StandardPlots,
                    PatternDirection = HorizontalIsChecked ? PatternDirection.Horizontal : PatternDirection.Vertical,
                    PlotIncrement =
                        Convert.ToInt32(StandardPlotPlotIncrement, CultureInfo.CurrentCulture)
                };

                using (var mapStorage =
                    _mapFactory.CreateMap(mapInfo,
                        Path.Combine(Locations.MapsDataRoot, NewMapName.Trim(), NewMapName.Trim() + ".hmf")))
                {
                    // Both the range/row identifier and the standard plot id identifier are saved
                    // for this map type.
                    mapStorage.SaveIdentifier(ReservedIdentifiers.RangeRowIdentifier);
                    mapStorage.SaveIdentifier(ReservedIdentifiers.StandardPlotIdIdentifier);
                }

                SaveMap();

                NewMapTypeSelectionVisibility = Visibility.Visible;
                NewMapGridVisibility = Visibility.Collapsed;

                NotifyListView();

            }
        }

        #endregion commands

        #region notifications

        /// <summary>
        /// Reacts only to the "FourRowGenerationComplete" notification. It marshals the work to the
        /// UI thread at Background priority, and does nothing when Application.Current is null.
        /// </summary>
        private void HandleNotificationMessage(NotificationMessage obj)
        {
            if (obj.Notification == "FourRowGenerationComplete")
            {
                if (Application.Current == null)
                {
                    return;
                }
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(OnFourRowGenerationComplete));
            }
        }

        /// <summary>
        /// Reached both from the messenger handler and at the end of StartFourRowGeneratorThread.
        /// It returns the view to type selection, notifies the list, and asks WPF to re-query every
        /// command's CanExecute, since this state changed outside user input.
        /// </summary>
        private void OnFourRowGenerationComplete()
        {
            ErrorLogger.Debug("Finished our row generation. Hiding new map view");
            NewMapTypeSelectionVisibility = Visibility.Visible;
            NewMapGridVisibility = Visibility.Collapsed;
            NotifyListView();
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Bundles the new map info, factory, system storage and logger into a FourRowSetup and
        /// awaits plot generation. A cancelled run clears copy mode before the view is reset.
        /// </summary>
        private async void StartFourRowGeneratorThread(MapInfo mapInfo)
        {
            var setup = new FourRowSetup(mapInfo, _mapFactory, _systemStorage, ErrorLogger.Logger);

            await FourRowGenerationViewModel.GeneratePlotRecordsAsync(setup);

            if (setup.CancelRequested)
            {
                IsCopy = false;
            }

            OnFourRowGenerationComplete();
        }

        /// <summary>
        /// Carries the name of the map just handled to the list view.
        /// </summary>
        public event EventHandler<ShowListViewArgs> ShowListView;

        #endregion notifications

        /// <summary>
        /// The name must be read before ClearFields empties NewMapName; otherwise the event would
        /// carry an empty name.
        /// </summary>
        private void NotifyListView()
        {
            var name = NewMapName;
            ClearFields();
            ShowListView?.Invoke(this, new ShowListViewArgs(name));
        }

        /// <summary>
        /// Restores the range/row defaults and selects range/row, whose setter clears the other
        /// type flags. Standard plot and submap fields become null; the standard plot defaults
        /// return when InitNewRangeRowMap next runs.
        /// </summary>
        private void ClearFields()
        {
            NewMapTypeSelectionVisibility = Visibility.Visible;
            NewMapDescription = "";
            NewMapName = "";
            NewMapRangeRowIsChecked = true;
            SetupMapsList();
            RangeRowRangeIncrementText = "1";
            RangeRowRangesDeepText = "10";
            RangeRowRowIncrementText = "1";
            RangeRowRowsWideText = "10";
            RangeRowStartingRangeText = "1";
            RangeRowStartingRowText = "1";
            StandardPlotPlotIncrement = null;
            StandardPlotPlotsPerReplication = null;
            StandardPlotRangesDeep = null;
            StandardPlotReplicationIncrement = null;
            StandardPlotRowsWide = null;
            StandardPlotStartingId = null;
            SubmapEndingRange = null;
            SubmapEndingRow = null;
            SubmapStartingRange = null;
            SubmapStartingRow = null;
        }

        /// <summary>
        /// Registers the name and its nested .hmf path in system storage. The path is built the
        /// same way as in SelectOk, so the entry points at the file CreateMap wrote.
        /// </summary>
        private void SaveMap()
        {
            string name = NewMapName.Trim();
            var mapInfo = new SystemMapInfo(name,
                        Path.Combine(Locations.MapsDataRoot, name, name + ".hmf"))
            {
                Description = NewMapDescription
            };
            _systemStorage.SaveMap(mapInfo);
        }

        public string ToolboxHeader
        {
            get { return _toolboxHeader; }
            set
            {
                _toolboxHeader = value;
                RaisePropertyChanged(GetPropertyName(() => ToolboxHeader));
            }
        }

        public ICommand NextCommand
        {
            get { return _nextCommand ?? (_nextCommand = new RelayCommand(SelectNext, CanSelectNext)); }
        }

        /// <summary>
        /// Notifies only on an actual change, since CanSelectOk writes this on every requery.
        /// </summary>
        [Localizable(false)]
        public bool ShowOkButton
        {
            get { return _showOkButton; }
            set
            {
                if (_showOkButton != value)
                {
                    _showOkButton = value;
                    RaisePropertyChanged((nameof(ShowOkButton)));
                }
            }
        }

        /// <summary>
        /// Also notifies IsTypeEditable, which is its inverse.
        /// </summary>
        [Localizable(false)]
        public bool IsCopy
        {
            get { return _isCopy; }
            set
            {
                _isCopy = value;
                RaisePropertyChanged(nameof(IsCopy));
                RaisePropertyChanged(nameof(IsTypeEditable));
            }
        }

        public bool IsTypeEditable
        {
            get { return !_isCopy; }
        }

        /// <summary>
        /// Fixed upper limit used in ValidateRangeRow messages and checks.
        /// </summary>
        public int RangeRowRowsWideMaxValue
        {
            get
            {
                return 999;
            }
        }

        public int RangeRowRangesDeepMaxValue
        {
            get { return 999; }
        }

        /// <summary>
        /// Shows the grid for the checked type and sets the header to the map name. Range/row and
        /// four-row also reload the defaults. The submap branch loads the parent map and seeds
        /// every submap bound first.
        /// </summary>
        private void SelectNext()
        {
            if (NewMapRangeRowIsChecked)
            {
                RangeRowGridVisibility = Visibility.Visible;
                ToolboxHeader = NewMapName;
                InitNewRangeRowMap();
            }
            else if (NewMapSubmapIsChecked)
            {
                // The parent storage is closed as soon as its MapInfo has been read. The
                // parent's MapInfo and the converter built from it drive every submap range and
                // row conversion until the map is created.
                _mapStorage = _mapFactory.OpenMap(NewMapSubmapItem.Path);
                _parentMapInfo = _mapStorage.GetMapInfo();
                _mapStorage.Dispose();
                // For a four-row parent, SubmapStartingRowValue strips "x" from the row text
                // before parsing.
                IsFourRow = _parentMapInfo.MapType == MapType.FourRow;
                ParentMapMaxRange = _parentMapInfo.MapSize.RangesDeep;
                ParentMapMaxRow = _parentMapInfo.MapSize.RowsWide;
                ParentStartRange = _parentMapInfo.StartPlotPosition.Range;
                ParentStartRow = _parentMapInfo.StartPlotPosition.Row;
                _positionConvert = new PhysicalToDisplayConverter(_parentMapInfo);
                ParentRangeIncrement = _parentMapInfo.RangeIncrement;
                ParentRowIncrement = _parentMapInfo.RowIncrement;

                SubmapGridVisibility = Visibility.Visible;
               
                // The backing fields are written first without notifications, so the bound
                // calculations below see the new start and end. The property setters at the end
                // then notify the view once every bound is ready. The start is the parent's start
                // position and the end is the display form of the parent's last range and row.
                var startingRange = _submapStartingRange = ParentStartRange.ToString(CultureInfo.CurrentCulture);
                var startingRow = _submapStartingRow = ParentStartRow.ToString(CultureInfo.CurrentCulture);
                var endingRange =_submapEndingRange = _positionConvert.CalculateDisplayRangePosition(ParentMapMaxRange.ToString(CultureInfo.CurrentCulture));
                var endingRow = _submapEndingRow = _positionConvert.CalculateDisplayRowPosition(ParentMapMaxRow.ToString(CultureInfo.CurrentCulture));

                // The minimum start is the parent's own start, and the maximum start is one before
                // the parent's last position. For example, a parent 10 ranges deep gets a maximum
                // starting range of the display of 9.
                SubmapMinStartingRangeDisplayValue = SubmapStartingRange;
                SubmapMaxStartingRangeDisplayValue = _positionConvert.CalculateDisplayRangePosition((ParentMapMaxRange - 1).ToString(CultureInfo.CurrentCulture));
                SubmapMinStartingRowDisplayValue = SubmapStartingRow;
                SubmapMaxStartingRowDisplayValue = _positionConvert.CalculateDisplayRowPosition((ParentMapMaxRow - 1).ToString(CultureInfo.CurrentCulture));

                // The minimum ending values are one physical step past the start, and the maximum
                // ending values are the parent's last range and row.
                SubmapMinEndingRowDisplayValue = CalculateValidSubmapMinEndingRowDisplayValue();
                SubmapMaxEndingRowDisplayValue = SubmapEndingRow;
                SubmapMinEndingRangeDisplayValue = CaluclateValidSubmapMinEndingRangeDisplayValue();
                SubmapMaxEndingRangeDisplayValue = SubmapEndingRange;
               
                SubmapStartingRange = startingRange;
                SubmapStartingRow = startingRow;
                SubmapEndingRange = endingRange;
                SubmapEndingRow = endingRow;

                ToolboxHeader = NewMapName;
            }
            else if (NewMapStandardPlotIsChecked)
            {
                StandardPlotGridVisibility = Visibility.Visible;
                ToolboxHeader = NewMapName;
            }
            else if (NewMapFourRowChecked)
            {
                FourRowGridVisibility = Visibility.Visible;
                ToolboxHeader = NewMapName;
                InitNewRangeRowMap();
            }
        }

        /// <summary>
        /// Converts the starting range to physical, adds 1, and returns its display form while that
        /// stays within the parent's ranges deep. For example, with 10 ranges deep, a start at
        /// physical 10 gives 11, so the result is empty. A blank start also gives empty.
        /// </summary>
        private string CaluclateValidSubmapMinEndingRangeDisplayValue()
        {
            if (!string.IsNullOrEmpty(SubmapStartingRange))
            {
                int validSubmapMinEndRange = _positionConvert.CalculatePhysicalRangePosition(SubmapStartingRange) + 1;

                if (validSubmapMinEndRange <= _parentMapInfo.MapSize.RangesDeep)
                {
                    return
                        _positionConvert.CalculateDisplayRangePosition(
                            validSubmapMinEndRange.ToString(CultureInfo.CurrentCulture));
                }
                return string.Empty;
            }
            return string.Empty;
        }

        /// <summary>
        /// Does the same for rows against the parent's rows wide, returning empty when the next row
        /// would pass the last row or when the start is blank.
        /// </summary>
        private string CalculateValidSubmapMinEndingRowDisplayValue()
        {
            if (!string.IsNullOrEmpty(SubmapStartingRow))
            {
                int validSubmapMinEndRow = _positionConvert.CalculatePhysicalRowPosition(SubmapStartingRow) + 1;

                if (validSubmapMinEndRow <= _parentMapInfo.MapSize.RowsWide)
                {
                    return
                        _positionConvert.CalculateDisplayRowPosition(
                            validSubmapMinEndRow.ToString(CultureInfo.CurrentCulture));
                }
                return string.Empty;
            }
            return string.Empty;
        }

        /// <summary>
        /// Next is offered only from the name grid, with a valid name, and not in copy mode.
        /// </summary>
        private bool CanSelectNext()
        {
            if (IsCopy) return false;
            return NewMapGridVisibility == Visibility.Visible && ValidateNewMap();
        }

        [Localizable(false)]
        public int ParentRowIncrement
        {
            get { return _parentRowIncrement; }
            set {
                _parentRowIncrement = value;
                RaisePropertyChanged(nameof(ParentRowIncrement));
            }
        }

        [Localizable(false)]
        public int ParentRangeIncrement
        {
            get { return _parentRangeIncrement; }
            set {
                _parentRangeIncrement = value;
                RaisePropertyChanged(nameof(ParentRangeIncrement));
            }
        }

        /// <summary>
        /// Backed by _parentMaxRange; it is set from the parent's rows wide in SelectNext.
        /// </summary>
        [Localizable(false)]
        public int ParentMapMaxRow
        {
            get => _parentMaxRange;
            set
            {
                _parentMaxRange = value;
                RaisePropertyChanged(nameof(ParentMapMaxRow));
            }
        }

        /// <summary>
        /// Backed by _parentMaxRow; it is set from the parent's ranges deep in SelectNext.
        /// </summary>
        [Localizable(false)]
        public int ParentMapMaxRange
        {
            get => _parentMaxRow;
            set
            {
                _parentMaxRow = value;
                RaisePropertyChanged(nameof(ParentMapMaxRange));
            }
        }

        [Localizable(false)]
        public int ParentStartRange
        {
            get => _parentStartRange;
            set
            {
                _parentStartRange = value;
                RaisePropertyChanged(nameof(ParentStartRange));
            }
        }

        [Localizable(false)]
        public int ParentStartRow
        {
            get => _parentStartRow;
            set
            {
                _parentStartRow = value;
                RaisePropertyChanged(nameof(ParentStartRow));
            }
        }
        /// <summary>
        /// One more than the parsed starting range, or 999 when the text does not parse. For
        /// example, "4" gives 5.
        /// </summary>
        public int SubmapStartingRangeValue
        {
            get
            {
                if (int.TryParse(SubmapStartingRange, out var parsedRange))
                {
                    return (parsedRange + 1);
                }

                return 999;
            }
        }

        /// <summary>
        /// For four-row parents, the "x" characters are removed before parsing. For example, "3x"
        /// gives 4; unparsable text gives 999.
        /// </summary>
        public int SubmapStartingRowValue
        {
            get
            {
                var startingRow = SubmapStartingRow;
                if (IsFourRow && SubmapStartingRow != null)
                {
                    startingRow = SubmapStartingRow.Replace("x", string.Empty);
                }

                if (int.TryParse(startingRow, out var parsedRow))
                {
                    return (parsedRow + 1);
                }

                return 999;
            }
        }
        /// <summary>
        /// CanSelectOk treats only string.Empty as valid. The initial null therefore keeps OK
        /// hidden on the submap grid until ValidateSubmap succeeds once.
        /// </summary>
        public string SubmapErrors
        {
            get => _subMapErrors;
            set { _subMapErrors = value;
                RaisePropertyChanged(GetPropertyName(() => SubmapErrors));
            }
        }

        public string RangeRowMapErrors
        {
            get => _rangeRowMapErrors;
            set
            {
                _rangeRowMapErrors = value;
                RaisePropertyChanged(GetPropertyName(() => RangeRowMapErrors));
            }
        }

        /// <summary>
        /// A notifying error string that no code here sets.
        /// </summary>
        public string SubMapStartingRangeError
        {
            get => _subMapStartingRangeError;
            set
            {
                _subMapStartingRangeError = value;
                RaisePropertyChanged(GetPropertyName(() => SubMapStartingRangeError));
            }
        }

        public string SubMapStartingRowError
        {
            get => _subMapStartingRowError;
            set
            {
                _subMapStartingRowError = value;
                RaisePropertyChanged(GetPropertyName(()=>SubMapStartingRowError));
            }
        }

        public string SubMapEndingRangeError
        {
            get => _subMapEndingRangeError;
            set
            {
                _subMapEndingRangeError = value;
                RaisePropertyChanged(GetPropertyName(() => SubMapEndingRangeError));
            }
        }

        public string SubMapEndingRowError
        {
            get => _subMapEndingRowError;
            set
            {
                _subMapEndingRowError = value;
                RaisePropertyChanged(GetPropertyName(() => SubMapEndingRowError));
            }
        }

        public bool IsFourRow
        {
            get => _isFourRow;
            set
            {
                _isFourRow = value;
                RaisePropertyChanged(GetPropertyName(() => IsFourRow));
            }
        }

        /// <summary>
        /// Each of the four check-state commands runs the full ValidateSubmap, whichever field
        /// triggered it.
        /// </summary>
        public ICommand StartingRangeCheckStateCommand
        {
            get { return _startingRangeCheckStateCommand ?? (_startingRangeCheckStateCommand = new RelayCommand(OnStartingRangeCheckState)); }
        }

        private void OnStartingRangeCheckState()
        {
            ValidateSubmap();
        }

        public ICommand StartingRowCheckStateCommand
        {
            get { return _startingRowcheckStateCommand ?? (_startingRowcheckStateCommand = new RelayCommand(OnStartingRowCheckState)); }
        }

        private void OnStartingRowCheckState()
        {
            ValidateSubmap();
        }
        public ICommand EndingRangeCheckStateCommand
        {
            get { return _endingRangeCheckStateCommand ?? (_endingRangeCheckStateCommand = new RelayCommand(OnEndingRangeCheckStateCommand)); }
        }

        private void OnEndingRangeCheckStateCommand()
        {
            ValidateSubmap();
        }

        public ICommand EndingRowCheckStateCommand
        {
            get { return _endingRowCheckStateCommand ?? (_endingRowCheckStateCommand = new RelayCommand(OnEndingRowCheckStateCommand)); }
        }

        private void OnEndingRowCheckStateCommand()
        {
            ValidateSubmap();
        }

        public ICommand IncrementStartingRangeValueCommand
        {
            get { return _incrementStartingRangeValueCommand ?? (_incrementStartingRangeValueCommand = new RelayCommand(OnIncrementStartingRangeValueCommand)); }
        }

        public ICommand DecrementStartingRangeValueCommand
        {
            get { return _decrementStartingRangeValueCommand ?? (_decrementStartingRangeValueCommand = new RelayCommand(OnDecrementStartingRangeValueCommand)); }
        }
        public ICommand DecrementStartingRowValueCommand
        {
            get { return _decrementStartingRowValueCommand ?? (_decrementStartingRowValueCommand = new RelayCommand(OnDecrementStartingRowValueCommand)); }
        }

        /// <summary>
        /// Steps the start one physical range forward, wrapping to 1 after the maximum start. For
        /// example, with a maximum start at physical 9, 9 becomes 1. The backing field is written
        /// before the bounds are recomputed, so the minimum end follows the new start; the setter
        /// then notifies. Converter exceptions become a between-bounds message.
        /// </summary>
        private void OnIncrementStartingRangeValueCommand()
        {
            try
            {
                var subRange = _positionConvert.CalculatePhysicalRangePosition(SubmapStartingRange);
                subRange++;
                if (subRange > _positionConvert.CalculatePhysicalRangePosition(SubmapMaxStartingRangeDisplayValue))
                {
                    subRange = 1;
                }

                var startingRange = _submapStartingRange = _positionConvert.CalculateDisplayRangePosition(subRange.ToString(CultureInfo.CurrentCulture));
                
                UpdateSubmapMinMaxValues();

                SubmapStartingRange = startingRange;
            }
            catch (Exceptions.PlotPositionRangeException)
            {

                SubmapErrors = string.Format(CultureInfo.CurrentCulture, Resource.NewMapViewModel_ValidateSubmap_Starting_Range_must_be_between__0___1_, SubmapMinStartingRangeDisplayValue, SubmapMaxStartingRangeDisplayValue);
            }
            catch (Exceptions.PlotPositionRowException)
            {
                
                SubmapErrors = string.Format(CultureInfo.CurrentCulture, Resource.NewMapViewModel_ValidateSubmap_Starting_Range_must_be_between__0___1_, SubmapMinStartingRangeDisplayValue, SubmapMaxStartingRangeDisplayValue);
            }
        }

        /// <summary>
        /// Steps the start one physical row forward, wrapping to 1 after the maximum start. It uses
        /// the same write-then-recompute-then-notify order as the range step.
        /// </summary>
        private void OnIncrementStartingRowValueCommand()
        {
            try
            {
                var subRow = _positionConvert.CalculatePhysicalRowPosition(SubmapStartingRow);
                subRow++;
                if (subRow > _positionConvert.CalculatePhysicalRowPosition(SubmapMaxStartingRowDisplayValue))
                {
                    subRow = 1;
                }

                var startingRow = _submapStartingRow = _positionConvert.CalculateDisplayRowPosition(subRow.ToString(CultureInfo.CurrentCulture));

                UpdateSubmapMinMaxValues();

                SubmapStartingRow = startingRow;
            }
            catch (Exceptions.PlotPositionRowException)
            {
                SubmapErrors = string.Format(CultureInfo.CurrentCulture, Resource.NewMapViewModel_OnDecrementStartingRowValueCommand_Starting_row_must_be_between__0___1_, SubmapMinStartingRowDisplayValue, SubmapMaxStartingRowDisplayValue);
            }
            catch (Exceptions.PlotPositionRangeException)
            {
                
                SubmapErrors = string.Format(CultureInfo.CurrentCulture, Resource.NewMapViewModel_OnDecrementStartingRowValueCommand_Starting_row_must_be_between__0___1_, SubmapMinStartingRowDisplayValue, SubmapMaxStartingRowDisplayValue);
            }
        }
        /// <summary>
        /// Steps the start one physical range back. Going below 1 wraps to the maximum start; for
        /// example, 1 becomes 0 and so jumps to the maximum.
        /// </summary>
        private void OnDecrementStartingRangeValueCommand()
        {
            try
            {
                var subRange = _positionConvert.CalculatePhysicalRangePosition(SubmapStartingRange);
                subRange--;
               
                if (subRange <= 0)
                    subRange = _positionConvert.CalculatePhysicalRangePosition(SubmapMaxStartingRangeDisplayValue);

                var startingRange = _submapStartingRange = _positionConvert.CalculateDisplayRangePosition(subRange.ToString(CultureInfo.CurrentCulture));

                UpdateSubmapMinMaxValues();

                SubmapStartingRange = startingRange;
            }
            catch (Exceptions.PlotPositionRangeException)
            {

                SubmapErrors = string.Format(CultureInfo.CurrentCulture, Resource.NewMapViewModel_ValidateSubmap_Starting_Range_must_be_between__0___1_, SubmapMinStartingRangeDisplayValue, SubmapMaxStartingRangeDisplayValue);
            }
            catch (Exceptions.PlotPositionRowException)
            {
                
                SubmapErrors = string.Format(CultureInfo.CurrentCulture, Resource.NewMapViewModel_ValidateSubmap_Starting_Range_must_be_between__0___1_, SubmapMinStartingRangeDisplayValue, SubmapMaxStartingRangeDisplayValue);
            }
        }

        /// <summary>
        /// Steps the start one physical row back, wrapping to the maximum start when the result
        /// drops to 0 or below.
        /// </summary>
        private void OnDecrementStartingRowValueCommand()
        {
            try
            {
                var subRow = _positionConvert.CalculatePhysicalRowPosition(SubmapStartingRow);
                subRow--;

                if (subRow <= 0)
                    subRow = _positionConvert.CalculatePhysicalRowPosition(SubmapMaxStartingRowDisplayValue);

                var startingRow = _submapStartingRow = _positionConvert.CalculateDisplayRowPosition(subRow.ToString(CultureInfo.CurrentCulture));

                UpdateSubmapMinMaxValues();

                SubmapStartingRow = startingRow;
            }
            catch (Exceptions.PlotPositionRowException)
            {
                SubmapErrors = string.Format(CultureInfo.CurrentCulture, Resource.NewMapViewModel_OnDecrementStartingRowValueCommand_Starting_row_must_be_between__0___1_, SubmapMinStartingRowDisplayValue, SubmapMaxStartingRowDisplayValue);
            }
            catch (Exceptions.PlotPositionRangeException)
            {

                SubmapErrors = string.Format(CultureInfo.CurrentCulture, Resource.NewMapViewModel_OnDecrementStartingRowValueCommand_Starting_row_must_be_between__0___1_, SubmapMinStartingRowDisplayValue, SubmapMaxStartingRowDisplayValue);
            }
        }

        public ICommand IncrementStartingRowValueCommand
        {
            get { return _incrementStartingRowValueCommand ?? (_incrementStartingRowValueCommand = new RelayCommand(OnIncrementStartingRowValueCommand)); }
        }

        public ICommand IncrementEndingRangeValueCommand
        {
            get { return _incrementEndingRangeValueCommand ?? (_incrementEndingRangeValueCommand = new RelayCommand(OnIncrementEndingRangeValueCommand)); }
        }

        public ICommand DecrementEndingRangeValueCommand
        {
            get { return _decrementEndingRangeValueCommand ?? (_decrementEndingRangeValueCommand = new RelayCommand(OnDecrementEndingRangeValueCommand)); }
        }

        public ICommand IncrementEndingRowValueCommand
        {
            get { return _incrementEndingRowValueCommand ?? (_incrementEndingRowValueCommand = new RelayCommand(OnIncrementEndingRowValue)); }
        }
        public ICommand DecrementEndingRowValueCommand
        {
            get { return _decrementEndingRowValueCommand ?? (_decrementEndingRowValueCommand = new RelayCommand(OnDecrementEndingRowValue)); }
        }

        /// <summary>
        /// Steps the end one physical row back. Dropping below the minimum end wraps to the
        /// parent's last row; for example, with a minimum of 4 and 10 rows wide, 4 becomes 3 and so
        /// jumps to 10.
        /// </summary>
        private void OnDecrementEndingRowValue()
        {
            try
            {
                var subRow = _positionConvert.CalculatePhysicalRowPosition(SubmapEndingRow);
                subRow--;

                if (subRow < _positionConvert.CalculatePhysicalRowPosition(SubmapMinEndingRowDisplayValue))
                {
                    subRow = _parentMapInfo.MapSize.RowsWide;
                }

                var endingRow = _submapEndingRow = _positionConvert.CalculateDisplayRowPosition(subRow.ToString(CultureInfo.CurrentCulture));

                UpdateSubmapMinMaxValues();

                SubmapEndingRow = endingRow;
            }
            catch (Exceptions.PlotPositionRowException)
            {
                SubmapErrors = string.Format(CultureInfo.CurrentCulture, Resource.NewMapViewModel_OnIncrementEndingRowValue_Ending_row_must_be_between__0___1_, SubmapMinEndingRowDisplayValue, SubmapMaxEndingRowDisplayValue);
            }
            catch (Exceptions.PlotPositionRangeException)
            {
                
                SubmapErrors = string.Format(CultureInfo.CurrentCulture, Resource.NewMapViewModel_OnIncrementEndingRowValue_Ending_row_must_be_between__0___1_, SubmapMinEndingRowDisplayValue, SubmapMaxEndingRowDisplayValue);
            }
        }

        /// <summary>
        /// Steps the end one physical row forward. Passing the parent's last row wraps to the
        /// minimum end, so the end never falls at or before the start.
        /// </summary>
        private void OnIncrementEndingRowValue()
        {
            try
            {
                var subRow = _positionConvert.CalculatePhysicalRowPosition(SubmapEndingRow);
                subRow++;

                if (subRow > _parentMapInfo.MapSize.RowsWide)
                {
                    subRow = _positionConvert.CalculatePhysicalRowPosition(SubmapMinEndingRowDisplayValue);
                }

                var endingRow = _submapEndingRow = _positionConvert.CalculateDisplayRowPosition(subRow.ToString(CultureInfo.CurrentCulture));

                UpdateSubmapMinMaxValues();

                SubmapEndingRow = endingRow;
            }
            catch (Exceptions.PlotPositionRowException)
            {
                SubmapErrors = string.Format(CultureInfo.CurrentCulture, Resource.NewMapViewModel_OnIncrementEndingRowValue_Ending_row_must_be_between__0___1_, SubmapMinEndingRowDisplayValue, SubmapMaxEndingRowDisplayValue);
            }
            catch (Exceptions.PlotPositionRangeException)
            {
                
                SubmapErrors = string.Format(CultureInfo.CurrentCulture, Resource.NewMapViewModel_OnIncrementEndingRowValue_Ending_row_must_be_between__0___1_, SubmapMinEndingRowDisplayValue, SubmapMaxEndingRowDisplayValue);
            }
        }


        /// <summary>
        /// Steps the end one physical range back, wrapping to the parent's last range once it drops
        /// below the minimum end.
        /// </summary>
        private void OnDecrementEndingRangeValueCommand()
        {
            try
            {
                var subRange = _positionConvert.CalculatePhysicalRangePosition(SubmapEndingRange);
                subRange--;
                if (subRange < _positionConvert.CalculatePhysicalRangePosition(SubmapMinEndingRangeDisplayValue))
                {
                    subRange = _parentMapInfo.MapSize.RangesDeep;
                }

                var endingRange = _submapEndingRange = _positionConvert.CalculateDisplayRangePosition(subRange.ToString(CultureInfo.CurrentCulture));

                UpdateSubmapMinMaxValues();

                SubmapEndingRange = endingRange;
            }
            catch (Exceptions.PlotPositionRangeException)
            {

                SubmapErrors = string.Format(CultureInfo.CurrentCulture, Resource.NewMapViewModel_ValidateSubmap_Ending_Range_must_be_between__0___1_, SubmapMinEndingRangeDisplayValue, SubmapMaxEndingRangeDisplayValue);
            }
            catch (Exceptions.PlotPositionRowException)
            {
                
                SubmapErrors = string.Format(CultureInfo.CurrentCulture, Resource.NewMapViewModel_ValidateSubmap_Ending_Range_must_be_between__0___1_, SubmapMinEndingRangeDisplayValue, SubmapMaxEndingRangeDisplayValue);
            }
        }

        /// <summary>
        /// Steps the end one physical range forward, wrapping to the minimum end after the parent's
        /// last range. For example, with 10 ranges deep and a minimum of 3, 10 becomes 3.
        /// </summary>
        private void OnIncrementEndingRangeValueCommand()
        {
            try
            {
                var subRange = _positionConvert.CalculatePhysicalRangePosition(SubmapEndingRange);
                subRange++;
                if (subRange > _parentMapInfo.MapSize.RangesDeep)
                {
                    subRange = _positionConvert.CalculatePhysicalRangePosition(SubmapMinEndingRangeDisplayValue);
                }

                var endingRange = _submapEndingRange = _positionConvert.CalculateDisplayRangePosition(subRange.ToString(CultureInfo.CurrentCulture));

                UpdateSubmapMinMaxValues();

                SubmapEndingRange = endingRange;
            }
            catch (Exceptions.PlotPositionRangeException)
            {
               
                SubmapErrors = string.Format(CultureInfo.CurrentCulture, Resource.NewMapViewModel_ValidateSubmap_Ending_Range_must_be_between__0___1_, SubmapMinEndingRangeDisplayValue, SubmapMaxEndingRangeDisplayValue);
            }
            catch (Exceptions.PlotPositionRowException)
            {
                
                SubmapErrors = string.Format(CultureInfo.CurrentCulture, Resource.NewMapViewModel_ValidateSubmap_Ending_Range_must_be_between__0___1_, SubmapMinEndingRangeDisplayValue, SubmapMaxEndingRangeDisplayValue);
            }
        }

    }


}
