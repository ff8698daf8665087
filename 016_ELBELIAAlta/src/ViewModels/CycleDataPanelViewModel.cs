/*
 * Keeps a newest-first list of saved cycle readings for display while a manual plot collector is
 * active. The constructor sets up the list and its handlers only when navigation has an order and
 * the active collector is in manual mode. Those handlers cover the list's changes, the persistence
 * notifier's save event, and the collector's plot start and completion events. Otherwise the list
 * stays null and the panel shows nothing. Saved readings become list items that are inserted
 * through the UI dispatcher. Completion events are counted per observer, and once all observers
 * have finished a plot, the next plot start clears the list.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Devices;

namespace ELBELIA.Alta.ViewModels
{
    public class CycleDataPanelViewModel : ViewModelBase
    {
        /// <summary>
        /// Null unless the constructor reached the manual-mode branch; members that can run without
        /// those subscriptions check it for null first.
        /// </summary>
        private readonly ObservableCollection<CycleDataListItem> _cycleDataList;
        private readonly IMapStorageAccess _mapStorageAccess;
        private readonly IPlotDataPersistenceNotifier _persistenceNotifier;
        private readonly INavigator _navigator;
        private readonly ELBELIA.Plugins.Hosting.IPluginHost _pluginHost;
        /// <summary>
        /// Number of completions that must arrive before the list is marked for clearing; it is
        /// read once here, so later changes to the collector's count are not seen.
        /// </summary>
        private readonly int _totalObservers;
        private ICommand _clearCmd;
        /// <summary>
        /// Set once every observer has completed a plot; the next plot start consumes it.
        /// </summary>
        private bool _clearNext;
        private int _plotCompleteCount;

        public CycleDataPanelViewModel(ELBELIA.Plugins.Hosting.IPluginHost pluginHost, IMapStorageAccess mapStorageAccess, IPlotDataPersistenceNotifier persistenceNotifier, INavigator navigator)
        {
            if (pluginHost == null)
                throw new ArgumentNullException("pluginHost");
            if (mapStorageAccess == null)
                throw new ArgumentNullException("mapStorageAccess");
            if (persistenceNotifier == null)
                throw new ArgumentNullException("persistenceNotifier");
            if (navigator == null)
                throw new ArgumentNullException("navigator");

            _pluginHost = pluginHost;
            _mapStorageAccess = mapStorageAccess;
            _persistenceNotifier = persistenceNotifier;
            _navigator = navigator;

            // With no navigation order the view model stays inert: no list and no subscriptions.
            if (_navigator.NavigationOrder == NavigationOrder.None)
                return;

            if (_pluginHost.PlotCollectorPlugins.ActivePlotCollectorInterface.CollectionMode ==
                            CollectionMode.Manual)
            {
                _cycleDataList = new ObservableCollection<CycleDataListItem>();
                _plotCompleteCount = 0;
                _totalObservers = _pluginHost.PlotCollectorPlugins.ActivePlotCollectorInterface.TotalObservers;
                _cycleDataList.CollectionChanged += OnCollectionChanged;
                _persistenceNotifier.CycleDataSaved += OnCycleDataSaved;
                _pluginHost.PlotCollectorPlugins.ActivePlotCollectorInterface.PlotCompleted += OnPlotCompleted;
                _pluginHost.PlotCollectorPlugins.ActivePlotCollectorInterface.PlotStarted += OnPlotStarted;
            }
        }

        public ICommand ClearAllCommand
        {
            get { return _clearCmd = _clearCmd ?? new RelayCommand(Clear); }
        }

        public ObservableCollection<CycleDataListItem> CycleDataList
        {
            get { return _cycleDataList; }
        }

        public bool HasCycleData
        {
            get { return _cycleDataList != null && _cycleDataList.Count > 0; }
        }
        /// <summary>
        /// Unsubscribes only when the list exists and the collector is still manual, matching the
        /// conditions under which the constructor subscribed.
        /// </summary>
        public override void Cleanup()
        {
            if (_cycleDataList != null
                && _pluginHost.PlotCollectorPlugins.ActivePlotCollectorInterface != null
                && _pluginHost.PlotCollectorPlugins.ActivePlotCollectorInterface.CollectionMode == CollectionMode.Manual)
            {
                _cycleDataList.CollectionChanged -= OnCollectionChanged;
                _persistenceNotifier.CycleDataSaved -= OnCycleDataSaved;
                _pluginHost.PlotCollectorPlugins.ActivePlotCollectorInterface.PlotCompleted -= OnPlotCompleted;
                _pluginHost.PlotCollectorPlugins.ActivePlotCollectorInterface.PlotStarted -= OnPlotStarted;
            }
        }

        private void Clear()
        {
            if (CycleDataList != null)
                CycleDataList.Clear();
        }

        [Localizable(false)]
        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Every add, insert or clear can change whether data exists, so the HasCycleData
            // binding is refreshed on each change.
            RaisePropertyChanged("HasCycleData");
        }

        /// <summary>
        /// May run off the UI thread, so values are read here and only the list insert goes through
        /// the dispatcher; without a running WPF application the reading is dropped.
        /// </summary>
        private void OnCycleDataSaved(object sender, CycleDataSavedEventArgs e)
        {
            var application= Application.Current;
            if (application == null)
                return;
            var dispatcher = application.Dispatcher;
            // Each of the three readings is optional; a missing key gives null rather than zero.
            var weight = e.DataMap.ContainsKey("Weight") ? (double?)Convert.ToDouble(e.DataMap["Weight"]) : null;
            var moisture = e.DataMap.ContainsKey("Moisture") ? (double?)Convert.ToDouble(e.DataMap["Moisture"]) : null;
            var testWeight = e.DataMap.ContainsKey("TestWeight")
                ? (double?)Convert.ToDouble(e.DataMap["TestWeight"])
                : null;

            // A save that carries none of the three readings adds no row.
            if (weight == null && moisture == null && testWeight == null)
                return;

            var displayConverter = _mapStorageAccess.PlotDisplayConverter;

            var displayPosition = displayConverter.CalculateDisplayPosition(e.PlotPosition);

            dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                // Inserting at index 0 keeps the newest reading at the top.
                CycleDataList.Insert(0,
                    new CycleDataListItem(weight, moisture, testWeight, displayPosition, e.Observer,
                        e.CycleNumber, e.Flush));
            }));
        }

        private void OnPlotCompleted(object sender, CollectionEventArgs e)
        {
            // Example with two observers: the first completion leaves the count at 1; the second
            // reaches 2, sets the clear flag and resets the count to 0. With zero observers, the
            // first completion sets the flag.
            _plotCompleteCount++;

            if (_plotCompleteCount >= _totalObservers)
            {
                _clearNext = true;
                _plotCompleteCount = 0;
            }
        }

        private void OnPlotStarted(object sender, CollectionEventArgs e)
        {
            // The clear is queued on the dispatcher so the list is emptied on the UI thread; if no
            // application is running, the method returns early and the flag stays set.
            if (_clearNext)
            {
                var application = Application.Current;
                if (application == null)
                    return;
                application.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)Clear);
                _clearNext = false;
            }
        }
    }
}
