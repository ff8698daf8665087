/*
 * Backs one map or sub-map entry in a settings-panel list and loads that map's details when the
 * entry is selected. Initialize fixes the entry's identity once: its name, description, creation
 * date and whether it is a sub-map. A parent entry holds sub-map children, which HideChild can
 * move onto a stack and Refresh can put back. OnSelected opens the map storage on a background
 * task, then reads progress, last navigation, map dimensions and provider buttons before setting
 * IsLoaded; OnDeselected cancels a pending open. The nested comparers give sort orders by name,
 * creation date or file write time.
 */
using ELBELIA.Alta.Exceptions;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Setup;
using ELBELIA.Alta.Spatial;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Storage.System;
using ELBELIA.Alta.Views;
using ELBELIA.Plugins.Hosting;
using ELBELIA.Plugins.Services;
using JS.Common.Logging;
using Mvvm.Overlay;
using Mvvm.Overlay.Notification;
using GalaSoft.MvvmLight;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ELBELIA.Alta.ViewModels
{
    public class MapInfoViewModel : ViewModelBase, ISettingPanelItem, IMapInfoViewModel
    {
        #region Internal classes

        /// <summary>
        /// Sorts newest first: y is passed before x to DateTime.Compare, so an entry created later
        /// compares as smaller and comes ahead of an older one.
        /// </summary>
        public class DateComparer : IMapSorter, IComparer<MapInfoViewModel>
        {
            public int Compare(MapInfoViewModel x, MapInfoViewModel y)
            {
                return DateTime.Compare(y.CreationDate, x.CreationDate);
            }

            public string DisplayName { get { return Resource.Creation; } }
            /// <summary>
            /// Name is a fixed string, unlike DisplayName, which comes from the resources.
            /// </summary>
            public string Name { get { return "creation"; } }
        }

        /// <summary>
        /// Sorts by the last write time of each entry's map file at MapInfo.Path, newest first,
        /// again by comparing y to x. Each comparison reads file information from disk for both
        /// entries.
        /// </summary>
        public class UpdatedComparer : IMapSorter, IComparer<MapInfoViewModel>
        {
            public int Compare(MapInfoViewModel x, MapInfoViewModel y)
            {
                var xLastUpdateTime = new FileInfo(x.MapInfo.Path);
                var yLastUpdateTime = new FileInfo(y.MapInfo.Path);
                return yLastUpdateTime.LastWriteTime.CompareTo(xLastUpdateTime.LastWriteTime);
            }

            public string DisplayName { get { return Resource.Updated; } }
            public string Name { get { return "update"; } }
        }

        public class NameComparer : IMapSorter, IComparer<MapInfoViewModel>
        {
            /// <summary>
            /// Compares DisplayName ascending, ignoring case under the invariant culture, so
            /// "alpha" and "Alpha" compare equal.
            /// </summary>
            public int Compare(MapInfoViewModel x, MapInfoViewModel y)
            {
                CaseInsensitiveComparer caseInsensitiveComparer = new CaseInsensitiveComparer(CultureInfo.InvariantCulture);
                return caseInsensitiveComparer.Compare(x.DisplayName, y.DisplayName);
            }

            public string DisplayName { get { return Resource.Name; } }
            public string Name { get { return "name"; } }
        }

        #endregion


        #region Fields

        /// <summary>
        /// Visible sub-map entries; AddChild only lets in entries that pass its sub-map check.
        /// </summary>
        private readonly IList<MapInfoViewModel> _children = new List<MapInfoViewModel>();
        /// <summary>
        /// Entries removed by HideChild; Refresh pops them back, so the last one hidden is the
        /// first one restored.
        /// </summary>
        private readonly Stack<MapInfoViewModel> _hiddenChildren = new Stack<MapInfoViewModel>();
        private IEnumerable<IconButtonViewModel> _buttons;
        private DateTime _creationDate;
        private string _description;
        private bool _isLastSelected;
        /// <summary>
        /// Entries start multi-selectable until IsMultiSelectable is set otherwise.
        /// </summary>
        private bool _isMultiSelectable = true;
        private bool _isLoaded;
        private bool _isLoading;
        private bool _isSelected;
        private MapContext _mapContext;
        private NavigationData _navigationData;
        private readonly IMapFactoryFactory _mapFactoryFactory;
        private int _percentCompleteEstimate;
        private readonly IPluginHost _pluginManager;
        private readonly IApplicationServiceProvider _serviceProvider;
        /// <summary>
        /// Sub-map info read from the opened storage in OnSelected. LastDisplayPosition and the
        /// sub-map bounds check use it; it stays null for a full map.
        /// </summary>
        private SubMapInfo _storageSubMapInfo;
        private readonly ISystemStorage _systemStorage;
        /// <summary>
        /// Created anew on each load attempt in OnSelected and cancelled and cleared by
        /// OnDeselected.
        /// </summary>
        private CancellationTokenSource _tokenSource;
        private readonly IViewModelLocator _viewModelLocator;

        #endregion


        #region Constructors

        public MapInfoViewModel(ISystemStorage systemStorage, IPluginHost pluginManager, IMapFactoryFactory mapFactoryFactory, IViewModelLocator locator, IApplicationServiceProvider serviceProvider)
        {
            this._pluginManager = pluginManager;
            this._mapFactoryFactory = mapFactoryFactory;
            this._systemStorage = systemStorage;
            this._viewModelLocator = locator;
            this._serviceProvider = serviceProvider;
        }

        #endregion


        #region Properties

        /// <summary>
        /// Becomes true only at the end of a successful Initialize.
        /// </summary>
        public bool Initialized { get; private set; }

        public DateTime CreationDate
        {
            get
            {
                return this._creationDate;
            }
            set
            {
                this._creationDate = value;
                base.RaisePropertyChanged(() => this.CreationDate);
            }
        }

        public string Description
        {
            get
            {
                return this._description;
            }
            set
            {
                this._description = value;
                base.RaisePropertyChanged(() => this.Description);
            }
        }

        /// <summary>
        /// Null until OnSelected has read map info from the opened storage.
        /// </summary>
        public ELBELIA.Alta.Map.MapInfo StorageMapInfo { get; private set; }

        /// <summary>
        /// Each access returns a new comparer instance.
        /// </summary>
        public static IMapSorter SortByName { get { return new NameComparer(); } }

        public static IMapSorter SortByDate { get { return new DateComparer(); } }

        public static IMapSorter SortByUpdate { get { return new UpdatedComparer(); } }

        public int PercentCompleteEstimate
        {
            get
            {
                return this._percentCompleteEstimate;
            }
            set
            {
                this._percentCompleteEstimate = value;
                base.RaisePropertyChanged(() => this.PercentCompleteEstimate);
            }
        }

        private IPluginHost PluginManager { get { return this._pluginManager; } }

        public NavigationOrder NavigationOrder { get { return this._pluginManager.NavigationOrder; } }

        public bool IsLoading
        {
            get
            {
                return this._isLoading;
            }
            set
            {
                this._isLoading = value;
                base.RaisePropertyChanged(() => this.IsLoading);
            }
        }

        public bool IsLoaded
        {
            get
            {
                return this._isLoaded;
            }
            set
            {
                this._isLoaded = value;
                base.RaisePropertyChanged(() => this.IsLoaded);
            }
        }

        public NavigationData NavigationData
        {
            get
            {
                return this._navigationData;
            }
            set
            {
                this._navigationData = value;
                base.RaisePropertyChanged(() => this.NavigationData);
            }
        }

        /// <summary>
        /// Gives a value only after loading, and only when navigation data survived OnSelected. The
        /// stored current plot position goes through a physical-to-display converter built from the
        /// storage map and sub-map info. The two items of the resulting pair are joined with a
        /// comma, so a display plot of (3, 7) yields "3, 7".
        /// </summary>
        public string LastDisplayPosition
        {
            get
            {
                if (this.IsLoaded && this.NavigationData != null)
                {
                    var converter = new PhysicalToDisplayConverter(this.StorageMapInfo, this._storageSubMapInfo);

                    var displayPlot = GridSpatial.GetDisplayPlot(new PlotKey(this.NavigationData.CurrentPlotPosition), new MapContext(this.StorageMapInfo.Name, this.StorageMapInfo.MapSize, this.StorageMapInfo.MapType), converter);

                    return string.Format("{0}, {1}", displayPlot.Item1, displayPlot.Item2);
                }

                return null;
            }
        }

        /// <summary>
        /// Uses the attached sub-map's ranges when there is one, otherwise the whole map's ranges.
        /// It is 0 until OnSelected sets MapContext.
        /// </summary>
        public int RangesDeep
        {
            get
            {
                if (this.MapContext == null)
                {
                    return 0;
                }
                if (this.MapContext.SubmapContext == null)
                {
                    return this.MapContext.Ranges;
                }
                return this.MapContext.SubmapContext.Ranges;
            }
        }

        /// <summary>
        /// Follows the same choice as RangesDeep, using rows instead of ranges.
        /// </summary>
        public int RowsWide
        {
            get
            {
                if (this.MapContext == null)
                {
                    return 0;
                }
                if (this.MapContext.SubmapContext == null)
                {
                    return this.MapContext.Rows;
                }
                return this.MapContext.SubmapContext.Rows;
            }
        }

        /// <summary>
        /// The setter also raises RangesDeep and RowsWide because both are computed from this
        /// context and have no setters of their own.
        /// </summary>
        protected MapContext MapContext
        {
            get
            {
                return this._mapContext;
            }
            set
            {
                this._mapContext = value;
                base.RaisePropertyChanged(() => this.MapContext);
                base.RaisePropertyChanged(() => this.RangesDeep);
                base.RaisePropertyChanged(() => this.RowsWide);
            }
        }

        public bool IsSubMap { get; private set; }

        public SystemMapInfo MapInfo { get; private set; }

        public SystemSubMapInfo SubMapInfo { get; private set; }

        #endregion


        #region ISettingPanelItem Members

        public IEnumerable<ISettingPanelItem> Children { get { return _children; } }

        public bool HasChildren
        {
            get { return _children != null && _children.Count() > 0; }
        }

        public bool IsLastSelected
        {
            get
            {
                return this._isLastSelected;
            }
            set
            {
                this._isLastSelected = value;
                base.RaisePropertyChanged(() => this.IsLastSelected);
            }
        }

        /// <summary>
        /// The panel name mirrors DisplayName.
        /// </summary>
        public string Name => DisplayName;

        /// <summary>
        /// Disposing runs the view model Cleanup inherited from ViewModelBase.
        /// </summary>
        public void Dispose() => Cleanup();

        /// <summary>
        /// A sub-map's own name takes precedence over its parent map's name. The value is null
        /// before Initialize.
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (SubMapInfo != null) { return SubMapInfo.Name; }
                if (MapInfo != null) { return MapInfo.Name; }
                return null;
            }
        }

        public object View
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        public bool IsVisible
        {
            get
            {
                return true;
            }
        }

        public IEnumerable<IconButtonViewModel> Buttons
        {
            get
            {
                return this._buttons;
            }
            set
            {
                this._buttons = value;
                base.RaisePropertyChanged(() => this.Buttons);
            }
        }

        public bool IsSelected
        {
            get { return this._isSelected; }
            // MvvmLight's Set stores the value and raises PropertyChanged only when the new value
            // differs from the old one.
            set { this.Set(ref this._isSelected, value); }
        }

        /// <summary>
        /// Switches SubTextHeader and SubText between last-update mode and creation mode. Changing
        /// it raises no notification, so bound text refreshes only when it is read again.
        /// </summary>
        public bool ShowUpdateSubText { get; set; }

        /// <summary>
        /// Update-mode text stands alone, so it gets no header; creation-mode text is prefixed by
        /// the created label.
        /// </summary>
        public string SubTextHeader
        {
            get
            {
                if (ShowUpdateSubText)
                {
                    return string.Empty;
                }
                return Resource.CreatedColon;
            }
        }

        /// <summary>
        /// In update mode the file's last write time is read on every access. A change 45 minutes
        /// ago falls past the 2-minute step and under the 1-hour step, so MinutesAgo is formatted
        /// with 45.0. Later steps are one hour, hours up to 25, days up to 14, a long date up to 30
        /// days and a short date after that.
        /// </summary>
        public string SubText
        {
            get
            {
                if (ShowUpdateSubText)
                {
                    FileInfo fi = new FileInfo(MapInfo.Path);
                    TimeSpan updateDateDif = DateTime.Now - fi.LastWriteTime;

                    // Show Updated very photo like time.
                    if (updateDateDif < TimeSpan.FromMinutes(2))
                    {
                        return Resource.SecondsAgo;
                    }
                    else if (updateDateDif < TimeSpan.FromHours(1))
                    {
                        return string.Format(Resource.MinutesAgo, updateDateDif.TotalMinutes);
                    }
                    else if (updateDateDif < TimeSpan.FromHours(2))
                    {
                        return Resource.OneHourAgo;
                    }
                    else if (updateDateDif < TimeSpan.FromHours(25))
                    {
                        return string.Format(Resource.HoursAgo, updateDateDif.TotalHours);
                    }
                    else if (updateDateDif < TimeSpan.FromDays(14))
                    {
                        return string.Format(Resource.DaysAgo, updateDateDif.TotalDays);
                    }
                    else if (updateDateDif < TimeSpan.FromDays(30))
                    {
                        return fi.LastWriteTime.ToLongDateString();
                    }
                    return fi.LastWriteTime.ToShortDateString();
                }
                // Creation mode uses the same "now minus time" difference, with steps of one day
                // and one week.
                var dif = DateTime.Now - CreationDate;

                if (dif < TimeSpan.FromDays(1))
                {
                    return CreationDate.ToLongTimeString();
                } 
                if (dif < TimeSpan.FromDays(7))
                {
                    // The pattern gives the weekday name, a 12-hour clock time and the AM/PM
                    // designator, for example "Tuesday 02:30 PM".
                    return CreationDate.ToString("dddd hh:mm tt");
                }
                return CreationDate.ToShortDateString();
            }
        }

        public bool IsMultiSelectable
        {
            get { return this._isMultiSelectable; }
            set { this.Set(ref this._isMultiSelectable, value); }
        }

        #endregion


        #region Methods
        /// <summary>
        /// Calling it a second time throws once MapInfo is set, so an entry's identity cannot
        /// change. Sub-map values win over map values when a sub-map is given. DisplayName is
        /// raised by hand because it has no setter to do so.
        /// </summary>
        public void Initialize(SystemMapInfo mapInfo, SystemSubMapInfo subMapInfo = null)
        {
            if (MapInfo != null)
            {
                throw new InvalidOperationException("MapInfoViewModel is not designed to re-initialize once it has already been initialized.");
            }

            this.MapInfo = mapInfo;
            SubMapInfo = subMapInfo;
            RaisePropertyChanged(() => DisplayName);

            Description = subMapInfo != null ? subMapInfo.Description : mapInfo.Description;
            CreationDate = subMapInfo != null ? subMapInfo.CreationDate : mapInfo.CreationDate;
            IsSubMap = subMapInfo != null;
            Initialized = true;
        }

        /// <summary>
        /// Accepts only a sub-map entry whose MapInfo matches this entry's MapInfo under the !=
        /// comparison; anything else throws with both names. The same child can be added more than
        /// once.
        /// </summary>
        public void AddChild(MapInfoViewModel child)
        {
            if (!child.IsSubMap || child.MapInfo != MapInfo)
            {
                throw new InvalidOperationException(string.Format(Resource.MapInfoViewModel_AddChild__0__is_not_a_child_of__1_, child.DisplayName, DisplayName));
            }
            _children.Add(child);
            RaisePropertyChanged(() => Children);
        }

        /// <summary>
        /// The child is pushed onto the hidden stack even if it was not in the visible list.
        /// </summary>
        public void HideChild(MapInfoViewModel child)
        {
            _children.Remove(child);
            _hiddenChildren.Push(child);
            RaisePropertyChanged(() => Children);
            RaisePropertyChanged(() => HasChildren);
        }

        /// <summary>
        /// Returns false when nothing is hidden. Otherwise every hidden entry is appended to the
        /// end of the visible list, in reverse order of hiding, so the original order is not
        /// restored.
        /// </summary>
        public bool Refresh()
        {
            if (_hiddenChildren == null || _hiddenChildren.Count == 0) { return false; }

            while (_hiddenChildren.Count > 0)
            {
                _children.Add(_hiddenChildren.Pop());
            }

            RaisePropertyChanged(() => Children);
            RaisePropertyChanged(() => HasChildren);

            return true;
        }

        /// <summary>
        /// Returns at once if a load is running or has finished. IsLoading is set before the first
        /// await, so a second call during a load does nothing.
        /// </summary>
        public async ValueTask OnSelected()
        {
            if (IsLoading || IsLoaded) { return; }

            var mapFactory = _mapFactoryFactory.CreateMapFactory();

            // The token passed to Task.Run only stops the task from starting. A cancel before it
            // starts raises TaskCanceledException, which is logged here; once OpenMap is running,
            // it runs to completion.
            _tokenSource = new CancellationTokenSource();

            IsLoading = true;
            IMapStorage mapStorage = null;

            try
            {
                mapStorage = await Task.Run(() =>
                {
                    return this.OpenMap(mapFactory);
                }, _tokenSource.Token);
            }
            catch (TaskCanceledException canceledException)
            {
                ErrorLogger.DebugFormatted("Open selected map {0} cancelled. {1}", DisplayName, canceledException);
            }

            // A null result means the open failed or was cancelled. IsLoaded stays false, so
            // selecting the entry again retries the load.
            if (mapStorage == null)
            {
                IsLoading = false;
                RaisePropertyChanged(() => LastDisplayPosition);
                return;
            }

            try
            {
                StorageMapInfo = mapStorage.GetMapInfo(); //This can throw an exception too
                if (StorageMapInfo == null)
                {
                    ErrorLogger.WarnFormatted("Failed to find map storage for map: {0}", MapInfo.Name);
                    IsLoading = false;
                    return;
                }
                else
                {
                    if (IsSubMap)
                    {
                        // For a sub-map, its storage-side info is kept for LastDisplayPosition and
                        // the bounds check below.
                        this._storageSubMapInfo = mapStorage.GetSubMapInfo(SubMapInfo.Name);
                    }

                    int count = mapStorage.GetLastSequenceNumber(PluginManager.NavigationOrder);
                    // This is the share of plots covered by the last sequence number for the
                    // current navigation order. For example, 250 of 1000 plots gives 25. Counts
                    // above the total are capped at 100.
                    PercentCompleteEstimate = (int)(((double)count / (double)StorageMapInfo.TotalPlots) * 100);

                    if (PercentCompleteEstimate > 100)
                    {
                        PercentCompleteEstimate = 100;
                    }

                    INavigationServiceProvider nav;
                    ExecutedNavigationData lastExecuted;

                    // When a last executed navigation is found, the provider it returns
                    // deserializes its stored data. For a sub-map, that data is then dropped if
                    // its current plot lies outside the sub-map.
                    if (HarvestRestarter.FindLastExecutedNavigation(_pluginManager,
                                                                    mapStorage,
                                                                    out nav,
                                                                    out lastExecuted))
                    {
                        this.NavigationData = nav.DeserializeNavigationData(lastExecuted.SerializedNavigationData);
                    }

                    //This can be null if there is no navigation for this map.
                    if (this.IsSubMap &&
                        this.NavigationData != null &&
                        (this.SubMapInfo == null ||
                         GridSpatial.IsOutSideSubMap(new PlotKey(this.NavigationData.CurrentPlotPosition),
                                                     new MapContext(this._storageSubMapInfo.Name,
                                                                    this._storageSubMapInfo.MapSize,
                                                                    this.StorageMapInfo.MapType))))
                    {
                        //We only care about the navigation data that is +/- the map context.
                        this.NavigationData = null;
                    }

                    // Failures while building the context or the buttons are caught here, so the
                    // load still finishes and IsLoaded is still set.
                    try
                    {
                        var mapButtonManager = this._pluginManager.MapButtonProviderServices;
                        MapProjectContext mapContext = new MapProjectContext(StorageMapInfo.Name, StorageMapInfo.MapSize, StorageMapInfo.MapType);

                        // The sub-map info is read from storage again and attached, so RangesDeep
                        // and RowsWide report the sub-map's size.
                        if (IsSubMap)
                        {
                            mapContext.AttachSubmap(mapStorage.GetSubMapInfo(SubMapInfo.Name));
                        }

                        MapContext = mapContext;

                        if (mapButtonManager != null &&
                            mapButtonManager.EnabledServiceInterfaces != null)
                        {
                            // Existing buttons are kept and provider buttons are appended to a
                            // copy. Buttons is replaced only if the copy grew, so no change is
                            // raised when no provider adds anything.
                            if (Buttons == null)
                            {
                                Buttons = new List<IconButtonViewModel>();
                            }
                            var buttons = new List<IconButtonViewModel>(Buttons);

                            foreach (var serviceProvider in mapButtonManager.EnabledServiceInterfaces)
                            {
                                // Providers are awaited one at a time, in the order the plugin
                                // host lists them.
                                var buttonViewModels = await serviceProvider.GetButtons(mapContext);
                                if (buttonViewModels.Count > 0)
                                {
                                    // The providers give the program's buttons; this list shows them as setup buttons.
                                    buttons.AddRange(buttonViewModels.Select(button => new IconButtonViewModel(button.Command, null)
                                    {
                                        DisplayName = button.DisplayName,
                                        CustomContent = button.CustomContent
                                    }));
                                }
                            }

                            if (buttons.Count > Buttons.Count())
                            {
                                Buttons = buttons;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // The error is logged and the user is shown a notification; the load still
                        // goes on to set IsLoaded.
                        ErrorLogger.Error(ex.Message, ex);

                        UserNotification.SendError(Resource.FailedToLoadMapButtons,
                                                   Resource.Error);
                    }

                    RaisePropertyChanged(() => StorageMapInfo);

                    // The storage is released once everything is read, before the entry is marked
                    // loaded.
                    mapStorage.Dispose();
                    IsLoaded = true;
                }
            }
            catch (Exception ex)
            {
                // Any failure reading from storage leaves IsLoaded false and clears IsLoading, so
                // a later selection tries again.
                ErrorLogger.ErrorFormatted("An error occurred while retrieving info from the {0} map.", MapInfo.Name);
                ErrorLogger.Error(ex.Message, ex);
                IsLoading = false;
                return;
            }

            IsLoading = false;

            // Raised after loading so bound views read the position, which depends on both
            // IsLoaded and NavigationData.
            RaisePropertyChanged(() => LastDisplayPosition);
        }

        /// <summary>
        /// Any exception from the factory is logged as a warning and turned into null, which
        /// OnSelected treats the same as a cancelled open.
        /// </summary>
        private IMapStorage OpenMap(IMapFactory factory)
        {
            try
            {
                return factory.OpenMap(MapInfo.Path);
            }
            catch (Exception ex)
            {
                ErrorLogger.Warn(ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// Does nothing when no load token exists. Cancelling only prevents a background open that
        /// has not started yet.
        /// </summary>
        public void OnDeselected()
        {
            if (_tokenSource != null)
            {
                _tokenSource.Cancel();
                _tokenSource = null;
            }
        }

        #endregion
    }
}
