/*
 * Lists the maps held in system storage as view models, each with its sub-maps as children, and
 * lets the user filter, sort, select and open one. Three lists are kept: _masterMapInfos holds
 * every top-level map, _masterSubMapInfos every sub-map, and _systemMapInfos is what Maps shows.
 * SetupMapCollection rebuilds the masters from storage. Changing SearchText or SelectedSorter runs
 * NarrowResults, which derives the shown list from the masters and then calls SortMaps. Selection
 * is tracked two ways: SelectedMap is the single current map, and SelectedMaps is rebuilt whenever
 * any map's IsSelected changes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using ELBELIA.Alta.Messaging;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Storage;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Storage.System;
using ELBELIA.Alta.Views;
using JS.Common.Logging;
using Mvvm.Overlay.Notification;

namespace ELBELIA.Alta.ViewModels
{
    public class MapListViewModel : ViewModelBase
    {
        /// <summary>
        /// SetupMapCollection runs before any sorter is chosen, so its NarrowResults passes skip
        /// sorting; the SelectedSorter assignment in SetupSorters then narrows again and sorts for
        /// the first time.
        /// </summary>
        public MapListViewModel(ISystemStorage systemStorage, IMapFactory mapFactory, IViewModelLocator locator)
        {
            _locator = locator;
            _systemStorage = systemStorage;
            _mapFactory = mapFactory;
            SetupMapCollection();
            SetupSorters();
        }

        public event EventHandler<SelectedMapChangedEventArgs> SelectedItemChanged;


        public ISystemStorage SystemStorage
        {
            get { return _systemStorage; }
        }

        public IMapFactory MapFactory
        {
            get { return _mapFactory; }
        }

        /// <summary>
        /// Restores the sorter whose Name equals the saved MapSort setting; if the setting is empty
        /// or matches none of the three, the first one added (by name) is used.
        /// </summary>
        private void SetupSorters()
        {
            _mapSorters.Add(MapInfoViewModel.SortByName);
            _mapSorters.Add(MapInfoViewModel.SortByDate);
            _mapSorters.Add(MapInfoViewModel.SortByUpdate);

            if (!string.IsNullOrEmpty(Settings.Default.MapSort))
            {
                foreach (IMapSorter sorter in _mapSorters)
                {
                    if (sorter.Name.Equals(Settings.Default.MapSort))
                    {
                        SelectedSorter = sorter;
                        return;
                    }
                }
            }

            SelectedSorter = _mapSorters.First();
        }

        /// <summary>
        /// Sorts the shown list in place, then copies it into a new list instance before raising
        /// Maps. Only the by-update sorter turns on each map's update sub-text; any other sorter
        /// turns it off.
        /// </summary>
        private void SortMaps()
        {
            if (_selectedSorter != null)
            {
                _systemMapInfos.Sort(_selectedSorter);
                List<MapInfoViewModel> updated = new List<MapInfoViewModel>();
                string updateName = MapInfoViewModel.SortByUpdate.Name;
                foreach (MapInfoViewModel map in _systemMapInfos)
                {
                    updated.Add(map);
                    map.ShowUpdateSubText = _selectedSorter.Name == updateName;
                }

                _systemMapInfos = updated;
                RaisePropertyChanged(() => Maps);
            }
        }

        private readonly ISystemStorage _systemStorage;
        private readonly IMapFactory _mapFactory;
        private MapInfoViewModel _selectedMap;
        private IMapSorter _selectedSorter;
        private string _searchText;
        private MapInfoViewModel _firstFound;
        private ICommand _okCommand;
        private ICommand _onLoad;

        /// <summary>
        /// The setter copies the given maps into the shown list and appends them to the master list
        /// without clearing it first.
        /// </summary>
        public IEnumerable<MapInfoViewModel> Maps
        {
            get { return _systemMapInfos; }
            set
            {
                _systemMapInfos = new List<MapInfoViewModel>(value);
                foreach (MapInfoViewModel systemMapInfo in _systemMapInfos)
                {
                    _masterMapInfos.Add(systemMapInfo);
                }

                RaisePropertyChanged("Maps");
            }
        }

        readonly List<MapInfoViewModel> _selectedMaps = new List<MapInfoViewModel>();

        public IReadOnlyList<MapInfoViewModel> SelectedMaps
        {
            get { return _selectedMaps; }
        }

        /// <summary>
        /// The event args capture the old and new values before the field changes, and the event
        /// fires only when they report a change. The old map is always deselected, but the new one
        /// is told it is selected only when this list is not opened from the main menu.
        /// </summary>
        public MapInfoViewModel SelectedMap
        {
            get { return _selectedMap; }
            set
            {
                SelectedMapChangedEventArgs args = new SelectedMapChangedEventArgs(_selectedMap, value);
                if (_selectedMap != null)
                {
                    _selectedMap.OnDeselected();
                }

                _selectedMap = value;

                if (_selectedMap != null)
                {
                    HasSubmaps = _selectedMap.IsSubMap || _selectedMap.HasChildren;
                    if (!FromMainMenu)
                    {
                        _selectedMap.OnSelected();
                    }
                }
                else
                {
                    HasSubmaps = false;
                }

                if (args.Changed && SelectedItemChanged != null)
                {
                    SelectedItemChanged(this, args);
                }

                RaisePropertyChanged("SelectedMap");
            }
        }

        private bool _hasSubmaps;

        public bool HasSubmaps
        {
            get { return _hasSubmaps; }
            set
            {
                _hasSubmaps = value;
                RaisePropertyChanged("HasSubmaps");
            }
        }

        /// <summary>
        /// Assigning a sorter re-runs the whole filter, which ends by sorting with the new sorter.
        /// </summary>
        public IMapSorter SelectedSorter
        {
            get { return _selectedSorter; }
            set
            {
                _selectedSorter = value;
                NarrowResults();
                RaisePropertyChanged("SelectedSorter");
            }
        }

        private readonly IList<IMapSorter> _mapSorters = new List<IMapSorter>();
        private List<MapInfoViewModel> _systemMapInfos = new List<MapInfoViewModel>();
        private readonly List<MapInfoViewModel> _masterMapInfos = new List<MapInfoViewModel>();
        private readonly List<MapInfoViewModel> _masterSubMapInfos = new List<MapInfoViewModel>();
        private IMapStorage _mapStorage;
        private readonly IViewModelLocator _locator;

        public IList<IMapSorter> MapSorters
        {
            get { return _mapSorters; }
        }

        /// <summary>
        /// An empty value, or one equal to HelperText, shows every map; any other value filters.
        /// </summary>
        public string SearchText
        {
            get { return _searchText; }
            set
            {
                _searchText = value;
                NarrowResults();
                RaisePropertyChanged("SearchText");
            }
        }

        private readonly object _locker = new object();

        public string HelperText
        {
            get { return Resource.MapListViewModel_HelperText_search_maps; }
        }

        /// <summary>
        /// Guarded by a lock because the parallel search in NarrowResults reads and writes it from
        /// several threads. The null check and the assignment there are separate locked steps, so
        /// which match ends up here depends on thread scheduling rather than list order.
        /// </summary>
        private MapInfoViewModel FirstMapFound
        {
            get
            {
                lock (_locker)
                {
                    return _firstFound;
                }
            }
            set
            {
                lock (_locker)
                {
                    _firstFound = value;
                }
            }
        }

        /// <summary>
        /// Created on first use; enabled only while SelectedMap is not null.
        /// </summary>
        public ICommand OkCommand
        {
            get
            {
                return _okCommand ?? (_okCommand = new RelayCommand(SelectOk, CanSelectOk));
            }
        }

        public ICommand OnLoad
        {
            get { return _onLoad ?? (_onLoad = new RelayCommand(SetupMapCollection)); }
        }

        public bool FromMainMenu { get; set; }

        private bool CanSelectOk()
        {
            return SelectedMap != null;
        }

        /// <summary>
        /// A sub-map is opened by its parent map's path plus the sub-map name. An ArgumentException
        /// from the factory is logged and shown to the user, and nothing else happens. Only after
        /// the map, and any sub-map, is found are the harvest-setup and close-toolbox messages
        /// sent.
        /// </summary>
        private void SelectOk()
        {
            try
            {
                _mapStorage = SelectedMap.IsSubMap
                                  ? _mapFactory.OpenMap(SelectedMap.MapInfo.Path, SelectedMap.SubMapInfo.Name)
                                  : _mapFactory.OpenMap(SelectedMap.MapInfo.Path);
            }
            catch (ArgumentException ex)
            {
                ErrorLogger.Error(ex.Message, ex);
                UserNotification.SendError(ex.Message, Resource.MapListViewModel_SelectOk_Error_opening_map);
                return;
            }

            if (SelectedMap.IsSubMap && _mapStorage.GetSubMapInfo(SelectedMap.SubMapInfo.Name) == null)
            {
                UserNotification.SendError(Resource.MapListViewModel_SelectOk_Could_not_find_sub_map_in_map_,
                    Resource.DiagnosticPropertyViewModel_WhenPropertyQueryErrorOccurs_Error);
                return;
            }

            Messenger.Default.Send(new GenericMessage<string>("HarvetSetup"), MainNavigation.Token);
            Messenger.Default.Send(new GenericMessage<string>("CloseToolbox"), ToolboxNavigation.Token);
        }

        /// <summary>
        /// Each master map is refreshed first; if any refresh reports a change, the unfiltered path
        /// rebuilds the shown list even when the counts still match.
        /// </summary>
        private void NarrowResults()
        {
            bool updated = false;
            foreach (MapInfoViewModel map in _masterMapInfos)
            {
                if (map.Refresh())
                {
                    updated = true;
                }
            }

            // With no filter, the shown list is reset to every top-level map, and the first one is
            // selected only if nothing is selected yet.
            if (string.IsNullOrEmpty(SearchText) || SearchText == HelperText)
            {
                if (_systemMapInfos.Count != _masterMapInfos.Count || updated)
                {
                    _systemMapInfos = new List<MapInfoViewModel>(_masterMapInfos);
                    if (SelectedMap == null)
                    {
                        SelectedMap = _systemMapInfos.FirstOrDefault();
                    }
                }

                SortMaps();

                RaisePropertyChanged(() => Maps);
                return;
            }

            // A parent that does not match stays visible if any child matches, and its
            // non-matching children are hidden. Example: searching "a" with parent "North" and
            // children "Field A" and "Field B" keeps North and hides Field B. A parent that
            // matches keeps all its children. FirstMapFound may end up as a child.
            FirstMapFound = null;
            ConcurrentBag<MapInfoViewModel> toRemove = new ConcurrentBag<MapInfoViewModel>();
            Parallel.ForEach(_masterMapInfos, (vm, state, i) =>
            {
                bool show = CheckSearchMatch(vm);

                if (show && FirstMapFound == null)
                {
                    FirstMapFound = vm;
                }

                if (vm.HasChildren && !show)
                {
                    List<MapInfoViewModel> toHide = new List<MapInfoViewModel>();
                    foreach (MapInfoViewModel child in vm.Children)
                    {
                        if (CheckSearchMatch(child))
                        {
                            show = true;
                            if (FirstMapFound == null)
                            {
                                FirstMapFound = child;
                            }
                        }
                        else
                        {
                            toHide.Add(child);
                        }
                    }

                    foreach (MapInfoViewModel hide in toHide)
                    {
                        vm.HideChild(hide);
                    }

                    if (show)
                    {
                        return;
                    }
                }

                if (!show)
                {
                    toRemove.Add(vm);
                }
            });

            // The shown list is the master list minus the rejected maps. SelectedMap becomes the
            // first match, or null when nothing matches.
            _systemMapInfos = new List<MapInfoViewModel>(_masterMapInfos);

            foreach (MapInfoViewModel map in toRemove)
            {
                _systemMapInfos.Remove(map);
            }

            RaisePropertyChanged(() => Maps);
            SelectedMap = FirstMapFound;
            SortMaps();
        }

        /// <summary>
        /// Matching is a case-insensitive substring test on the display name, on the creation date
        /// in both long and short culture-formatted forms, and on the description when present.
        /// Callers reach this only after ruling out an empty SearchText.
        /// </summary>
        private bool CheckSearchMatch(MapInfoViewModel child)
        {
            if (child.DisplayName.ToLower().Contains(SearchText.ToLowerInvariant()) ||
                child.CreationDate.ToLongDateString().ToLowerInvariant().Contains(SearchText.ToLowerInvariant()) ||
                child.CreationDate.ToShortDateString().ToLowerInvariant().Contains(SearchText.ToLowerInvariant()))
            {
                return true;
            }

            if (child.Description != null && child.Description.ToLowerInvariant().Contains(SearchText.ToLowerInvariant()))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Handlers are detached from the old sub-map view models before they are dropped. Every
        /// new view model is multi-selectable unless FromMainMenu is set.
        /// </summary>
        public void SetupMapCollection()
        {
            foreach (MapInfoViewModel subMap in _masterSubMapInfos)
            {
                subMap.PropertyChanged -= WhenMapPropertyChanges;
            }

            _masterSubMapInfos.Clear();
            _systemMapInfos.Clear();
            _masterMapInfos.Clear();
            foreach (SystemMapInfo map in _systemStorage.GetAllMaps())
            {
                MapInfoViewModel mapVm = _locator.GetFromKernel<MapInfoViewModel>(MelbevoViewContext.Maps);
                mapVm.Initialize(map);
                mapVm.IsMultiSelectable = !FromMainMenu;

                mapVm.PropertyChanged += WhenMapPropertyChanges;

                _masterMapInfos.Add(mapVm);
                var subMaps = _systemStorage.GetSubMaps(map.Name);
                if (subMaps != null && subMaps.Count > 0)
                {
                    foreach (SystemSubMapInfo subMap in subMaps)
                    {
                        MapInfoViewModel subMapVm = _locator.GetFromKernel<MapInfoViewModel>(MelbevoViewContext.Maps);
                        subMapVm.Initialize(map, subMap);
                        subMapVm.IsMultiSelectable = !FromMainMenu;
                        _masterSubMapInfos.Add(subMapVm);

                        mapVm.AddChild(subMapVm);

                        subMapVm.PropertyChanged += WhenMapPropertyChanges;
                    }
                }
            }

            // The masters are always kept in name order, whatever sorter is selected.
            _masterMapInfos.Sort(MapInfoViewModel.SortByName);
            _systemMapInfos = new List<MapInfoViewModel>(_masterMapInfos);
            RaisePropertyChanged("Maps");

            // Filtering by the old selection's name first makes NarrowResults select the first
            // matching map among the newly built view models. The following reset to HelperText
            // clears the filter but keeps that selection, because the unfiltered path only selects
            // when nothing is selected.
            if (SelectedMap != null)
            {
                SearchText = SelectedMap.DisplayName;
            }

            SearchText = HelperText;
        }

        /// <summary>
        /// Only IsSelected changes matter; other property changes from the maps are ignored.
        /// </summary>
        private void WhenMapPropertyChanges(object sender, PropertyChangedEventArgs e)
        {
            MapInfoViewModel vm = sender as MapInfoViewModel;
            if (vm == null)
            {
                return;
            }

            if (e.PropertyName.Equals(ExpressionExtensions.GetPropertyName(() => vm.IsSelected)))
            {
                InvalidateSelectedItems();
            }
        }

        /// <summary>
        /// Sub-maps are collected before top-level maps. If the current SelectedMap is no longer
        /// among the selected maps, it moves to the first entry, which can be a sub-map. If nothing
        /// was selected, it takes the first selected top-level map.
        /// </summary>
        public void InvalidateSelectedItems()
        {
            _selectedMaps.Clear();
            foreach (var map in _masterSubMapInfos)
            {
                if (map.IsSelected)
                {
                    _selectedMaps.Add(map);
                }
            }

            foreach (var map in _masterMapInfos)
            {
                if (map.IsSelected)
                {
                    _selectedMaps.Add(map);

                    if (SelectedMap == null)
                    {
                        SelectedMap = map;
                    }
                }
            }

            if (SelectedMap != null && !_selectedMaps.Contains(SelectedMap) && _selectedMaps.Count > 0)
            {
                SelectedMap = _selectedMaps.First();
            }
        }
    }
}
