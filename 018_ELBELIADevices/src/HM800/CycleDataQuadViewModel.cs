/*
 * Feeds the cycle data quad panel. It offers itself only when the active plot collector is an
 * IHMGrainGage in Arm mode, or one with more than one subsample, and it then listens to that gage
 * and to the plot data persistence notifier. Start events from the gage drive the status text, the
 * busy and icon flags and the cycle color. Saved-data events from the notifier format weight,
 * moisture and test weight and add or merge rows in CycleData. SupportsConfiguration has to
 * succeed before events arrive, because the handlers read _grainGage and _mapStorage set during
 * it, and Cleanup detaches all handlers.
 */
using GalaSoft.MvvmLight;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Views;
using ELBELIA.Devices;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Plugins.Hosting;
using ELBELIA.Plugins.Services;
using JS.Common.Logging;
using Mvvm.Overlay.Notification;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace ELBELIA.Devices.HM800
{
    public class CycleDataQuadViewModel : ViewModelBase, IQuadView, ISortOrder
    {
        #region Data Members
        /// <summary>
        /// Rows shown in the grid, oldest first. The append paths trim it back to 500 rows by
        /// dropping the first entry, while observer 2 subsample rows are inserted mid-list instead.
        /// </summary>
        private ObservableCollection<CycleInfo> _cycleData = new ObservableCollection<CycleInfo>();
        private bool _isVisible = true;
        private string _cycleColor;
        private IPlotDataPersistenceNotifier _dataNotifier;
        private IHMGrainGage _grainGage;
        private IMapStorageAccess _mapStorage;
        private string _plotId;
        private string _plotMoisture;
        /// <summary>
        /// Counts OnPlotStarted events since construction and is never reset, so every row built
        /// afterwards is stamped with the current count and rows of one plot share a number.
        /// </summary>
        private int _plotNumber;
        private string _plotTestWeight;
        private string _plotWeight;
        private bool _showCycleBusy;
        private bool _showCycleIcon;
        private bool _showPlotColumn;
        private bool _showStatus;
        private string _status;
        #endregion

        #region Public Properties

        public static string QuadViewName => "cycledata";


        public ObservableCollection<CycleInfo> CycleData
        {
            get { return _cycleData; }
            set
            {
                Set(() => CycleData, ref _cycleData, value); 
            }
        }

        public bool ShowPlotColumn
        {
            get { return _showPlotColumn; }
            set
            {
                Set(() => ShowPlotColumn, ref _showPlotColumn, value);
            }
        }

        public bool ShowStatus
        {
            get { return _showStatus; }
            set
            {
                Set(() => ShowStatus, ref _showStatus, value);
            }
        }

        public string Status
        {
            get { return _status; }
            set
            {
                Set(() => Status, ref _status, value);
            }
        }

        public string PlotWeight
        {
            get { return _plotWeight; }
            set
            {
                Set(() => PlotWeight, ref _plotWeight, value);
            }
        }

        public string PlotMoisture
        {
            get { return _plotMoisture; }
            set
            {
                Set(() => PlotMoisture, ref _plotMoisture, value);
            }
        }

        public string PlotTestWeight
        {
            get { return _plotTestWeight; }
            set
            {
                Set(() => PlotTestWeight, ref _plotTestWeight, value);
            }
        }

        public string CycleColor
        {
            get { return _cycleColor; }
            set
            {
                Set(() => CycleColor, ref _cycleColor, value);
            }
        }

        public bool ShowCycleBusy
        {
            get { return _showCycleBusy; }
            set
            {
                // Busy and icon exclude each other: turning one on turns the other off through its
                // setter. The nested call stops because Set returns false when the value is
                // unchanged. IsIdle is raised only when busy really changes, so setting
                // ShowCycleIcon to true also notifies IsIdle through this setter.
                if (Set(() => ShowCycleBusy, ref _showCycleBusy, value))
                {
                    if (value == true)
                    {
                        ShowCycleIcon = false;
                    }

                    RaisePropertyChanged(() => IsIdle);
                }
            }
        }

        /// <summary>
        /// Inverse view of ShowCycleBusy with no field of its own; setting IsIdle to true clears
        /// busy and leaves the icon unchanged.
        /// </summary>
        public bool IsIdle
        {
            get { return ShowCycleBusy == false; }
            set
            {
                ShowCycleBusy = !value;
            }
        }

        public bool ShowCycleIcon
        {
            get { return _showCycleIcon; }
            set
            {
                if (Set(() => ShowCycleIcon, ref _showCycleIcon, value))
                {
                    if (value == true)
                    {
                        ShowCycleBusy = false;
                    }
                }
            }
        }

        public string PlotId
        {
            get { return _plotId; }
            set
            {
                Set(() => PlotId, ref _plotId, value);
            }
        }

        /// <summary>
        /// Falls back to 1 when no gage is set or the gage is not an ISubSampleDevice; the value is
        /// passed into every CycleInfo row built here.
        /// </summary>
        public int MaxSubSampleCount
        {
            get
            {
                ISubSampleDevice subSampleDevice = _grainGage as ISubSampleDevice;
                if (subSampleDevice != null)
                {
                    return subSampleDevice.MaxSubSampleCount;
                }
                return 1;
            }
        }

        #endregion

        #region Overriden Implementations

        public bool IsSingleInstance => true;

        public override void Cleanup()
        {
            base.Cleanup();

            // Removes the notifier and gage handlers so the view model stops receiving events; the
            // fields keep their references.
            Unsubscribe(_grainGage);
        }

        public string Name => QuadViewName;

        public object Icon => ButtonIcons.Data;

        public string DisplayName => Resource.CycleData;

        /// <summary>
        /// Each call asks the factory for a CycleDataQuadView bound to this same instance, so every
        /// view created shares one CycleData collection; the locator, service provider and logger
        /// are not used.
        /// </summary>
        public IView CreateView(IViewFactory viewFactory, IViewModelLocator locator, Alta.IApplicationServiceProvider serviceProvider, ILogger logger)
        {
            var view = viewFactory.GetView<CycleDataQuadView>();
            view.DataContext = this;
            return view;
        }

        /// <summary>
        /// Answers whether the panel applies and, on a true result, also moves every subscription
        /// to the active gage.
        /// </summary>
        public bool SupportsConfiguration(IPluginHost pluginHost, Alta.IApplicationServiceProvider serviceProvider)
        {
            // The as-cast yields null when the active collector is null or is not an IHMGrainGage,
            // which ends the check with false.
            var grainGage = pluginHost.PlotCollectorPlugins.ActivePlotCollectorInterface as IHMGrainGage;
            if (grainGage == null)
            {
                return false;
            }

            // Arm mode always qualifies; any other mode qualifies only for a subsample device with
            // MaxSubSampleCount above 1. For example, a count of 1 returns false and leaves the
            // current subscriptions untouched.
            if (grainGage.CollectionMode != CollectionMode.Arm)
            {
                var subSampleDevice = grainGage as ISubSampleDevice;
                if (subSampleDevice == null || subSampleDevice.MaxSubSampleCount <= 1)
                {
                    return false;
                }
            }

            if (_grainGage != null)
            {
                // The old gage must be detached here, before the field changes, because the
                // Unsubscribe call inside Subscribe reads _grainGage and would by then see the new
                // gage.
                Unsubscribe(_grainGage);
            }

            // Handlers read _grainGage when they run, so it must hold the new gage before
            // Subscribe attaches them.
            _grainGage = grainGage;

            Subscribe(grainGage, serviceProvider);

            return true;
        }

        #endregion

        #region IQuadView Implementation

        /// <summary>
        /// Panel-level visibility flag from IQuadView, starting true; it is separate from any
        /// created view's own Visibility.
        /// </summary>
        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                Set(() => IsVisible, ref _isVisible, value);
            }
        }

        public int Order => 0;

        #endregion

        #region Private Implementations

        /// <summary>
        /// Fetches map storage and the persistence notifier from the service provider, attaches
        /// handlers to both, and resets the display to idle with the plot column hidden.
        /// </summary>
        protected void Subscribe(IHMGrainGage gg, Alta.IApplicationServiceProvider serviceProvider)
        {
            // Detaching first stops notifier handlers from being attached twice when Subscribe
            // runs again; removing a handler that was never added has no effect.
            Unsubscribe(_grainGage);

            _mapStorage =
                serviceProvider.GetService<IMapStorageAccess>();

            _dataNotifier = serviceProvider.GetService<IPlotDataPersistenceNotifier>();

            // These three handlers build grid rows, while the gage events below only drive the
            // status text and indicators.
            _dataNotifier.SubSampleDataSaved += OnSubSampleDataSaved;
            _dataNotifier.CycleDataSaved += OnCycleDataSaved;
            _dataNotifier.PlotDataSaved += OnPlotDataSaved;


            // SubSampleStarted exists only on subsample devices, so it is attached conditionally,
            // and Unsubscribe repeats the same check.
            var subSampleDevice = gg as ISubSampleDevice;
            if (subSampleDevice != null)
            {
                subSampleDevice.SubSampleStarted += OnSubSampleStarted;
            }

            gg.PlotStarted += OnPlotStarted;
            gg.CycleStarted += OnCycleStarted;
            gg.CycleCompleted += OnCycleCompleted;
            gg.CollectionEnabledChanged += OnCollectionModeChange;

            ShowPlotColumn = false;
            Status = Resource.CycleDataQuadViewModel_Subscribe_Idle;
            ShowStatus = true;
            ShowCycleBusy = false;
            ShowCycleIcon = false;
        }

        private void OnCollectionModeChange(object sender, EventArgs e)
        {
            System.Windows.Application.Current.BeginInvokeOnUI(() =>
            {
                // Enabling collection in Arm mode shows the awaiting-trip text. Enabling it in any
                // other mode leaves Status as it was, and disabling always returns to the idle
                // text.
                if (_grainGage.CollectionEnabled == true)
                {
                    if (_grainGage.CollectionMode == CollectionMode.Arm)
                    {
                        Status = Resource.CycleDataQuadViewModel_OnCollectionModeChange_Awaiting_Trip;
                    }
                }
                else
                {
                    Status = Resource.CycleDataQuadViewModel_Subscribe_Idle;
                }
            });
        }

        /// <summary>
        /// With a null gage only the notifier handlers are removed, and a null notifier is skipped,
        /// so calling this before any configuration changes nothing.
        /// </summary>
        private void Unsubscribe(IHMGrainGage gg)
        {
            if (_dataNotifier != null)
            {
                _dataNotifier.SubSampleDataSaved -= OnSubSampleDataSaved;
                _dataNotifier.CycleDataSaved -= OnCycleDataSaved;
                _dataNotifier.PlotDataSaved -= OnPlotDataSaved;
            }

            if (gg == null)
            {
                return;
            }

            var subSampleDevice = gg as ISubSampleDevice;
            if (subSampleDevice != null)
            {
                subSampleDevice.SubSampleStarted -= OnSubSampleStarted;
            }

            gg.PlotStarted -= OnPlotStarted;
            gg.CycleStarted -= OnCycleStarted;
            gg.CycleCompleted -= OnCycleCompleted;
            gg.CollectionEnabledChanged -= OnCollectionModeChange;
        }

        private void OnSubSampleStarted(object sender, SubSampleEventArgs e)
        {
            System.Windows.Application.Current.BeginInvokeOnUI(() =>
            {
                ISubSampleDevice subSampleDevice = _grainGage as ISubSampleDevice;
                // The subsample counter text, built from CurrentSubCycle and MaxSubSampleCount,
                // appears only when the device takes more than one subsample. Busy is turned on in
                // every case, which also hides the cycle icon.
                if (subSampleDevice != null && subSampleDevice.MaxSubSampleCount != 1)
                {
                    Status = string.Format(Devices.Properties.Resource.CycleDataQuadViewModel_OnSubSampleStarted_Sub_Sample__0___1_, subSampleDevice.CurrentSubCycle, subSampleDevice.MaxSubSampleCount);
                }

                ShowCycleBusy = true;
            });
        }

        private void OnCycleStarted(object sender, CollectionEventArgs e)
        {
            System.Windows.Application.Current.BeginInvokeOnUI(() =>
            {
                // Cycle-number text is set only when the gage is a PlotCollector, because
                // CurrentCycle is read from that type.
                var grainGage = _grainGage as PlotCollector;
                if (grainGage != null)
                {
                    // With two or more observers, observer 1 gets the left text and every other
                    // observer the right text; a single observer gets the unlabelled text.
                    if (_grainGage.TotalObservers >= 2)
                    {
                        Status = string.Format(e.Observer == 1
                            ? Resource.CycleDataQuadViewModel_OnCycleStarted_Left_Cycle__0__Started
                            : Resource.CycleDataQuadViewModel_OnCycleStarted_Right_Cycle__0__Started,
                            grainGage.CurrentCycle);
                    }
                    else
                    {
                        Status = string.Format(Resource.CycleDataQuadViewModel_OnCycleStarted_Cycle__0__Started, grainGage.CurrentCycle);
                    }
                }
                ShowCycleBusy = true;
                // Flush cycles overwrite the status just written with flush text and choose a
                // color by side; both writes happen in the same UI callback.
                if (e.FlushCycle)
                {
                    if (_grainGage.TotalObservers >= 2)
                    {
                        if (e.Observer == 1)
                        {
                            CycleColor = "#f44336";
                            Status = Resource.CycleDataQuadViewModel_OnCycleStarted_Left_Flush_Started;
                        }
                        else
                        {
                            CycleColor = "#4CAF50";
                            Status = Resource.CycleDataQuadViewModel_OnCycleStarted_Right_Flush_started;
                        }
                    }
                    else
                    {
                        CycleColor = "#4CAF50";
                        Status = Resource.CycleDataQuadViewModel_OnCycleStarted_Flush_started;
                    }
                }
                else
                {
                    // Non-flush cycles use one fixed color, whatever the side.
                    CycleColor = "#FFC107";
                }
            });
        }

        private void OnCycleCompleted(object sender, CollectionEventArgs e)
        {
            System.Windows.Application.Current.BeginInvokeOnUI(() =>
            {
                // Showing the icon also clears busy through the ShowCycleIcon setter. The count
                // shown comes from e.CompletedCycles, not from the gage.
                ShowCycleIcon = true;
                if (_grainGage.TotalObservers >= 2)
                {
                    Status = string.Format(e.Observer == 1
                        ? Resource.CycleDataQuadViewModel_OnCycleCompleted_Left_Cycle__0__completed
                        : Resource.CycleDataQuadViewModel_OnCycleCompleted_Right_Cycle__0__completed,
                        e.CompletedCycles);
                }
                else
                {
                    Status = string.Format(Resource.CycleDataQuadViewModel_OnCycleCompleted_Cycle__0__completed, e.CompletedCycles);
                }
            });
        }

        private void OnPlotStarted(object sender, CollectionEventArgs e)
        {
            // Incremented on the raising thread before dispatch, so rows saved after this event
            // carry the new plot number even if this UI update has not run yet.
            _plotNumber++;

            System.Windows.Application.Current.BeginInvokeOnUI(() =>
            {
                ShowStatus = true;
                Status = Resource.CycleDataQuadViewModel_OnPlotStarted_Plot_Started;

                ShowCycleIcon = true;
                // Here the color depends only on the flush flag, not on the observer.
                if (e.FlushCycle)
                {
                    CycleColor = "#4CAF50";
                }
                else
                {
                    CycleColor = "#FFC107";
                }
            });
        }

        /// <summary>
        /// Updates the plot summary fields and then adds or merges a plot row. When PlotData is
        /// null, only ShowStatus and PlotId change and no row is added.
        /// </summary>
        private void OnPlotDataSaved(object sender, PlotDataSavedEventArgs e)
        {
            // ShowStatus stays false until the next PlotStarted or Subscribe sets it true again.
            ShowStatus = false;
            PlotId = e.PlotPosition.ToDisplay(_mapStorage);

            if (e.PlotData != null)
            {
                if (e.PlotData.Weight != null)
                {
                    PlotWeight = DevicePropertyFormatter.GetConvertedValueAsStringInDisplayUnits(_grainGage.WeightDataSource,
                        e.PlotData.Weight.Data);
                }
                else
                {
                    // A missing measurement shows the not-available resource text, whereas cycle
                    // and subsample rows get an empty string from GetDisplayValues.
                    PlotWeight = Resource.DiagnosticPropertyViewModel_NotifyDisconnected_N_A;
                }

                if (e.PlotData.Moisture != null)
                {
                    PlotMoisture = DevicePropertyFormatter.GetConvertedValueAsStringInDisplayUnits(_grainGage.MoistureDataSource,
                        e.PlotData.Moisture.Data);
                }
                else
                {
                    PlotMoisture = Resource.DiagnosticPropertyViewModel_NotifyDisconnected_N_A;
                }

                if (e.PlotData.TestWeight != null)
                {
                    PlotTestWeight = DevicePropertyFormatter.GetConvertedValueAsStringInDisplayUnits(
                        _grainGage.TestWeightDataSource,
                        e.PlotData.TestWeight.Data);
                }
                else
                {
                    PlotTestWeight = Resource.DiagnosticPropertyViewModel_NotifyDisconnected_N_A;
                }

                // The plot position text is passed twice. The row takes the summary strings set
                // just above, the current _plotNumber and ShowPlotColumn as they stand now.
                var data = new CycleInfo(
                    e.PlotPosition.ToDisplay(_mapStorage),
                    e.PlotPosition.ToDisplay(_mapStorage),
                    PlotWeight,
                    PlotMoisture,
                    PlotTestWeight,
                    false,
                    true,
                    ShowPlotColumn,
                    _plotNumber,
                    CycleInfo.CycleType.Plot,
                    MaxSubSampleCount,
                    e.Observer,
                    _grainGage.TotalObservers);

                // Only the collection change is posted to the UI thread; the summary properties
                // above were set on the thread that raised the event.
                System.Windows.Application.Current.BeginInvokeOnUI(() =>
                {
                    // Side 2 fills the second columns of the latest plot row if that row has no
                    // side 2 values yet. Otherwise side 2 gets its own row with only the second columns.
                    var lastData = e.Observer == 2
                        ? CycleData.LastOrDefault(info => info.Type == CycleInfo.CycleType.Plot)
                        : null;
                    // Example: observer 1 saves plot A and a row is added. Observer 2 then saves,
                    // lastData is that row with an empty DisplayCycleNumber2, and its second
                    // columns are filled. A second observer 2 save before observer 1 adds another
                    // plot row finds DisplayCycleNumber2 filled and takes the else branch.
                    if (lastData != null && string.IsNullOrEmpty(lastData.DisplayCycleNumber2))
                    {
                        lastData.DisplayCycleNumber2 = data.DisplayCycleNumber;
                        lastData.Weight2 = data.Weight;
                        lastData.Moisture2 = data.Moisture;
                        lastData.TestWeight2 = data.TestWeight;
                    }
                    else
                    {
                        if (e.Observer == 2)
                        {
                            data.DisplayCycleNumber2 = data.DisplayCycleNumber;
                            data.Weight2 = data.Weight;
                            data.Moisture2 = data.Moisture;
                            data.TestWeight2 = data.TestWeight;
                            // After the values move to the second columns, the first columns are
                            // null and the row is relabelled as observer 1.
                            data.Weight = data.Moisture = data.TestWeight = null;
                            data.Observer = 1;
                        }
                        CycleData.Add(data);
                        // Keeps at most 500 rows on this path by dropping the oldest row after
                        // each append.
                        if (CycleData.Count > 500)
                        {
                            CycleData.Remove(CycleData.First());
                        }
                    }
                });
            }
        }

        private void OnCycleDataSaved(object sender, CycleDataSavedEventArgs e)
        {
            string weightDisplay, moistureDisplay, testWeightDisplay;
            // The display strings and the minimum-weight flag are computed on the raising thread,
            // before dispatch.
            var minimumWeightSatisfied = GetDisplayValues(e.CycleData, out weightDisplay, out moistureDisplay,
                out testWeightDisplay);
            var cycleData = new CycleInfo(e.PlotPosition.ToDisplay(_mapStorage),
                e.CycleNumber.ToString(),
                weightDisplay,
                moistureDisplay,
                testWeightDisplay,
                e.Flush,
                minimumWeightSatisfied,
                ShowPlotColumn,
                _plotNumber,
                CycleInfo.CycleType.Cycle,
                MaxSubSampleCount,
                e.Observer,
                _grainGage.TotalObservers);

            System.Windows.Application.Current.BeginInvokeOnUI(() =>
            {
                // Side 2 values are written into the latest cycle row with the same label if that
                // row has no side 2 values yet. Otherwise side 2 gets its own row with only the
                // second columns.
                var lastData = e.Observer == 2
                    ? CycleData.LastOrDefault(p => p.Type == CycleInfo.CycleType.Cycle
                                                   && p.DisplayCycleNumber == cycleData.DisplayCycleNumber)
                    : null;
                // The merge test looks at Weight2, not at the label column. For example, observer
                // 1 adds row "3", and observer 2's cycle 3 then writes Weight2, Moisture2 and
                // TestWeight2 into it. If observer 2's weight text was empty, Weight2 stays empty
                // and a later observer 2 save for cycle 3 writes into the same row again.
                if (lastData != null && string.IsNullOrEmpty(lastData.Weight2))
                {
                    lastData.Weight2 = cycleData.Weight;
                    lastData.Moisture2 = cycleData.Moisture;
                    lastData.TestWeight2 = cycleData.TestWeight;
                }
                else
                {
                    // An observer 2 save with no open matching row becomes its own row holding
                    // only second-column values.
                    if (e.Observer == 2)
                    {
                        cycleData.Weight2 = cycleData.Weight;
                        cycleData.Moisture2 = cycleData.Moisture;
                        cycleData.TestWeight2 = cycleData.TestWeight;
                        cycleData.Weight = cycleData.Moisture = cycleData.TestWeight = null;
                        cycleData.Observer = 1;
                    }
                    CycleData.Add(cycleData);
                    if (CycleData.Count > 500)
                    {
                        CycleData.Remove(CycleData.First());
                    }
                }
            });
        }

        private void OnSubSampleDataSaved(object sender, SubSampleDataSavedEventArgs e)
        {
            ISubSampleDevice subSampleDevice = _grainGage as ISubSampleDevice;
            // Only a subsample device reporting exactly one subsample skips the event; a gage that
            // is not a subsample device still gets rows.
            if (subSampleDevice != null && subSampleDevice.MaxSubSampleCount == 1)
            {
                return;
            }

            string weightDisplay, moistureDisplay, testWeightDisplay;
            var minimumWeightSatisfied = GetDisplayValues(e.Data, out weightDisplay, out moistureDisplay, out testWeightDisplay);
            // The label joins the cycle and subsample numbers with a dot: cycle 4, subsample 2
            // gives "4.2", which is also the key observer 2 matches on.
            var cycleData =  new CycleInfo(
                e.PlotPosition.ToDisplay(_mapStorage),
                string.Format("{0}.{1}", e.CycleNumber, e.SubSampleNumber),
                weightDisplay,
                moistureDisplay,
                testWeightDisplay,
                e.Flush,
                minimumWeightSatisfied,
                ShowPlotColumn,
                _plotNumber,
                CycleInfo.CycleType.SubSample,
                MaxSubSampleCount,
                e.Observer,
                _grainGage.TotalObservers);

            System.Windows.Application.Current.BeginInvokeOnUI(() =>
            {
                try
                {
                    // Observer 2 never appends. It merges into the matching row or inserts a new
                    // one, and neither of these paths trims the list.
                    if (e.Observer == 2)
                    {
                        var lastData = CycleData.LastOrDefault(p => p.Type == CycleInfo.CycleType.SubSample 
                                                                    && p.DisplayCycleNumber == cycleData.DisplayCycleNumber);
                        if (lastData == null)
                        {
                            // Add them as new data for Observer = 1
                            var lastDataFromObserver1 = CycleData.Last(p => p.Type == CycleInfo.CycleType.SubSample);
                            // The new row goes directly after the newest subsample row. Last
                            // throws when no subsample row exists, and the catch below reports
                            // that as an error toast without adding the row.
                            var lastDataFromObserver1Index = CycleData.IndexOf(lastDataFromObserver1);

                            cycleData.Weight2 = cycleData.Weight;
                            cycleData.Moisture2 = cycleData.Moisture;
                            cycleData.TestWeight2 = cycleData.TestWeight;
                            cycleData.Weight = cycleData.Moisture = cycleData.TestWeight = null;
                            cycleData.Observer = 1;

                            CycleData.Insert(lastDataFromObserver1Index + 1, cycleData);
                        }
                        else
                        {
                            // Unlike the plot and cycle paths, this writes into a matching row
                            // even when its second columns are already filled.
                            lastData.Weight2 = cycleData.Weight;
                            lastData.Moisture2 = cycleData.Moisture;
                            lastData.TestWeight2 = cycleData.TestWeight;
                        }
                    }
                    else
                    {
                        // Any observer other than 2 appends, with the same 500-row trim as the
                        // other append paths.
                        CycleData.Add(cycleData);
                        if (CycleData.Count > 500)
                        {
                            CycleData.Remove(CycleData.First());
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception in the UI update is shown as an error notification instead of
                    // reaching the dispatcher.
                    ToastNotification.SendError(ex.Message, "Failed to update cycle data screen");
                }
            });
        }

        /// <summary>
        /// Formats a cycle's weight, moisture and test weight through the gage's data sources,
        /// using empty strings for missing parts, and returns the minimum-weight flag.
        /// </summary>
        private bool GetDisplayValues(Alta.Logging.CycleData cycleData, out string weightDisplay, out string moistureDisplay, out string testWeightDisplay)
        {
            var minimumWeightSatisfied = true;
            if (cycleData != null)
            {
                // Moisture's flag takes precedence over weight's; with neither flag set, or no
                // cycleData, the result stays true. Example: a null moisture flag and a false
                // weight flag give false.
                if (cycleData.Moisture?.MinimumWeightSatisfied != null)
                {
                    minimumWeightSatisfied = cycleData.Moisture.MinimumWeightSatisfied.Value;
                }
                else if (cycleData.Weight?.MinimumWeightSatisfied != null)
                {
                    minimumWeightSatisfied = cycleData.Weight.MinimumWeightSatisfied.Value;
                }
            }

            if (cycleData?.Weight != null)
            {
                weightDisplay = DevicePropertyFormatter.GetConvertedValueAsStringInDisplayUnits(_grainGage.WeightDataSource,
                    cycleData.Weight.Data);
            }
            else
            {
                weightDisplay = string.Empty;
            }

            if (cycleData?.Moisture != null)
            {
                moistureDisplay =
                    DevicePropertyFormatter.GetConvertedValueAsStringInDisplayUnits(_grainGage.MoistureDataSource,
                        cycleData.Moisture.Data);
            }
            else
            {
                moistureDisplay = string.Empty;
            }

            if (cycleData?.TestWeight != null)
            {
                testWeightDisplay = DevicePropertyFormatter.GetConvertedValueAsStringInDisplayUnits(
                    _grainGage.TestWeightDataSource,
                    cycleData.TestWeight.Data);
            }
            else
            {
                testWeightDisplay = string.Empty;
            }

            return minimumWeightSatisfied;
        }

        #endregion
    }
}
