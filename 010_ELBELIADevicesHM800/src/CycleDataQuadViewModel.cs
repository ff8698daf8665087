/*
 * Backs a quad-view panel that shows the active grain gage's progress as a status line, a
 * busy/done indicator and a table of plot, cycle and sub-sample results. SupportsConfiguration
 * decides whether the panel applies and, if so, stores the gage and subscribes both to its events
 * and to the persistence notifier taken from the service provider. Gage "started/completed" events
 * drive Status, CycleColor and the busy/icon flags. Notifier "saved" events format readings into
 * display units and add CycleInfo rows; a second observer's values are merged into the second
 * column of a matching row. Most updates are queued onto the UI thread with BeginInvokeOnUI, and
 * Cleanup detaches every handler.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight;
using ELBELIA.Alta;
using ELBELIA.Alta.Logging;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Views;
using ELBELIA.Devices;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Plugins.Services;
using Mvvm.Overlay;
using Mvvm.Overlay.Notification;
using DevicesResource = ELBELIA.Devices.Properties.Resource;

namespace ELBELIA.Devices.HM800
{
   public class CycleDataQuadViewModel : ViewModelBase, IQuadView, ISortOrder
   {
      /// <summary>
      /// Rows shown in the table, newest last; an Add that pushes the count past 500 drops the
      /// oldest row.
      /// </summary>
      private ObservableCollection<CycleInfo>   _cycleData = new ObservableCollection<CycleInfo>();
      private string                            _cycleColor;
      private IPlotDataPersistenceNotifier      _dataNotifier;
      private IHMGrainGage                      _grainGage;
      private IMapStorageAccess                 _mapStorage;
      private string                            _plotId;
      private string                            _plotMoisture;
      /// <summary>
      /// Only ever incremented, once per PlotStarted event; each new row is stamped with it so rows
      /// can be related to the plot they belong to.
      /// </summary>
      private int                               _plotNumber;
      private string                            _plotTestWeight;
      private string                            _plotWeight;
      private bool                              _showCycleBusy;
      private bool                              _showCycleIcon;
      private bool                              _showPlotColumn;
      private bool                              _showStatus;
      private string                            _status;
      private bool _isVisible = true;

      public static string QuadViewName => "cycledata";

      public ObservableCollection<CycleInfo> CycleData
      {
         get { return _cycleData; }
         set { Set(ref _cycleData, value); }
      }

      public bool ShowPlotColumn
      {
         get { return _showPlotColumn; }
         set { Set(ref _showPlotColumn, value); }
      }

      public bool ShowStatus
      {
         get { return _showStatus; }
         set { Set(ref _showStatus, value); }
      }

      public string Status
      {
         get { return _status; }
         set { Set(ref _status, value); }
      }

      public string PlotWeight
      {
         get { return _plotWeight; }
         set { Set(ref _plotWeight, value); }
      }

      public string PlotMoisture
      {
         get { return _plotMoisture; }
         set { Set(ref _plotMoisture, value); }
      }

      public string PlotTestWeight
      {
         get { return _plotTestWeight; }
         set { Set(ref _plotTestWeight, value); }
      }

      public string CycleColor
      {
         get
         {
            return _cycleColor;
         }
         set { Set(ref _cycleColor, value); }
      }

      public bool ShowCycleBusy
      {
         get
         {
            return _showCycleBusy;
         }
         set
         {
            // Set returns true only on a real change, so clearing the icon and notifying IsIdle
            // happen only then. Busy and the icon are never both turned on by these setters.
            if (Set(ref _showCycleBusy, value))
            {
               if (value) ShowCycleIcon = false;
               RaisePropertyChanged(() => IsIdle);
            }
         }
      }

      /// <summary>
      /// Has no field of its own; its change notification comes from the ShowCycleBusy setter.
      /// </summary>
      public bool IsIdle
      {
         get { return !ShowCycleBusy; }
         set
         {
            ShowCycleBusy = !value;
         }
      }

      public bool ShowCycleIcon
      {
         get
         {
            return _showCycleIcon;
         }
         set
         {
            if (Set(ref _showCycleIcon, value))
            {
               // Turning the icon on clears busy, but turning it off leaves busy as it is.
               if (value)
                  ShowCycleBusy = false;
            }
         }
      }

      public string PlotId
      {
         get { return _plotId; }
         set { Set(ref _plotId, value); }
      }

      public int MaxSubSampleCount
      {
         // Falls back to 1 when no gage is set or the gage is not a sub-sample device.
         get { return (_grainGage as ISubSampleDevice)?.MaxSubSampleCount ?? 1; }
      }

      public bool IsSingleInstance => true;

      public string Name => QuadViewName;

      public object Icon => ButtonIcons.Replay;

      public string DisplayName => Resource.CycleData;

      /// <summary>
      /// The view is bound to this same instance; the locator, service provider and logger are not
      /// used.
      /// </summary>
      public IView CreateView(IViewFactory viewFactory, IViewModelLocator locator, IApplicationServiceProvider serviceProvider, JS.Common.Logging.ILogger logger)
      {
         var view = viewFactory.GetView<CycleDataQuadView>();
         view.DataContext = this;
         return view;
      }

      /// <summary>
      /// Accepts only an active IHMGrainGage that is in Trip mode, or in another mode but reporting
      /// more than one sub-sample. For example, a non-trip gage with MaxSubSampleCount 3 is
      /// accepted, while one with 1 is rejected. On acceptance it also rewires this view model to
      /// the new gage, so this call is what starts event delivery.
      /// </summary>
      public bool SupportsConfiguration(ELBELIA.Plugins.Hosting.IPluginHost pluginHost, ELBELIA.Alta.IApplicationServiceProvider serviceProvider)
      {
         var gg = pluginHost.PlotCollectorPlugins.ActivePlotCollectorInterface as IHMGrainGage;
         if (gg == null)
            return false;
         if (gg.CollectionMode != CollectionMode.Trip)
         {
            var sub = gg as ISubSampleDevice;
            if (sub == null || sub.MaxSubSampleCount <= 1)
               return false;
         }

         // This must run before _grainGage is replaced. Subscribe's own Unsubscribe call already
         // sees the new gage, so this is the only place the old gage's handlers are removed.
         if (_grainGage != null)
            Unsubscribe(_grainGage);

         _grainGage = gg;
         Subscribe(gg, serviceProvider);

         return true;
      }

      public bool IsVisible
      {
         get { return _isVisible; }
         set { Set(ref _isVisible, value); }
      }

      public int Order => 0;

      /// <summary>
      /// Detaches the handlers but leaves _grainGage set.
      /// </summary>
      public override void Cleanup()
      {
         base.Cleanup();

         Unsubscribe(_grainGage);
      }

      protected void Subscribe(IHMGrainGage gg, IApplicationServiceProvider serviceProvider)
      {
         // Unsubscribe all events
         Unsubscribe(_grainGage);

         // The notifier handlers were removed just above, so a repeat call does not attach them
         // twice to the same notifier instance.
         _mapStorage = serviceProvider.GetService<IMapStorageAccess>();
         _dataNotifier = serviceProvider.GetService<IPlotDataPersistenceNotifier>();
         _dataNotifier.SubSampleDataSaved += OnSubSampleDataSaved;
         _dataNotifier.CycleDataSaved += OnCycleDataSaved;
         _dataNotifier.PlotDataSaved += OnPlotDataSaved;

         // Sub-sample start events exist only on devices that implement ISubSampleDevice.
         var sub = gg as ISubSampleDevice;
         if (sub != null)
            sub.SubSampleStarted += OnSubSampleStarted;

         gg.PlotStarted += OnPlotStarted;
         gg.CycleStarted += OnCycleStarted;
         gg.CycleCompleted += OnCycleCompleted;
         gg.CollectionEnabledChanged += OnCollectionModeChange;

         // Puts the panel back into its idle state: status shown, neither busy nor done icon.
         ShowPlotColumn = false;
         Status = Resource.CycleDataQuadViewModel_Subscribe_Idle;
         ShowStatus = true;

         ShowCycleBusy = false;
         ShowCycleIcon = false;
      }

      private void OnCollectionModeChange(object sender, EventArgs e)
      {
         // While collection is enabled, only Trip mode gets a new status ("awaiting trip"); other
         // modes keep whatever status was last shown.
         Application.Current.BeginInvokeOnUI(() =>
         {
            if (_grainGage.CollectionEnabled)
            {
               if (_grainGage.CollectionMode == CollectionMode.Trip)
                  Status = Resource.CycleDataQuadViewModel_OnCollectionModeChange_Awaiting_Trip;
            }
            else
            {
               Status = Resource.CycleDataQuadViewModel_Subscribe_Idle;
            }
         });
      }


      /// <summary>
      /// Notifier handlers are removed even when gg is null. For ordinary C# events, removing a
      /// handler that was never added has no effect, so repeated calls do no harm.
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
            return;

         var sub = gg as ISubSampleDevice;
         if (sub != null)
            sub.SubSampleStarted -= OnSubSampleStarted;

         gg.PlotStarted -= OnPlotStarted;
         gg.CycleStarted -= OnCycleStarted;
         gg.CycleCompleted -= OnCycleCompleted;
         gg.CollectionEnabledChanged -= OnCollectionModeChange;
      }

      private void OnSubSampleStarted(object sender, SubSampleEventArgs e)
      {
         Application.Current.BeginInvokeOnUI(() =>
         {
            var subSampleDevice = _grainGage as ISubSampleDevice;
            // The "n of max" text appears only when the device does not report exactly one
            // sub-sample, e.g. CurrentSubCycle 2 and MaxSubSampleCount 4. Busy is set in every
            // case.
            if (subSampleDevice != null && subSampleDevice.MaxSubSampleCount != 1)
            {
               Status = String.Format(DevicesResource.CycleDataQuadViewModel_OnSubSampleStarted_Sub_Sample__0___1_,
                  subSampleDevice.CurrentSubCycle, subSampleDevice.MaxSubSampleCount);
            }
            ShowCycleBusy = true;
         });
      }

      private void OnCycleStarted(object sender, CollectionEventArgs e)
      {
         Application.Current.BeginInvokeOnUI(() =>
         {
            // The cycle-number status is written only when the gage is a PlotCollector. With two
            // or more observers, observer 1 gets the left text and any other observer gets the
            // right text.
            var plotCollector = _grainGage as PlotCollector;
            if (plotCollector != null)
            {
               if (_grainGage.TotalObservers >= 2)
               {
                  Status = string.Format(e.Observer == 1
                     ? Resource.CycleDataQuadViewModel_OnCycleStarted_Left_Cycle__0__Started
                     : Resource.CycleDataQuadViewModel_OnCycleStarted_Right_Cycle__0__Started, plotCollector.CurrentCycle);
               }
               else
               {
                  Status = String.Format(Resource.CycleDataQuadViewModel_OnCycleStarted_Cycle__0__Started,
                                                                              plotCollector.CurrentCycle);
               }
            }

            ShowCycleBusy = true;

            // A flush cycle overwrites the status just set. With two or more observers, observer 1
            // gets "#f44336" and any other observer gets "#4CAF50"; a single observer gets
            // "#4CAF50". A non-flush cycle keeps the status and uses "#FFC107".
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
               CycleColor = "#FFC107";
         });
      }

      private void OnCycleCompleted(object sender, CollectionEventArgs e)
      {
         Application.Current.BeginInvokeOnUI(() =>
         {
            // Showing the icon also clears busy through the ShowCycleIcon setter. The text uses
            // e.CompletedCycles, not the collector's current cycle.
            ShowCycleIcon = true;

            if (_grainGage.TotalObservers >= 2)
            {
               Status = string.Format(e.Observer == 1
                  ? Resource.CycleDataQuadViewModel_OnCycleCompleted_Left_Cycle__0__completed
                  : Resource.CycleDataQuadViewModel_OnCycleCompleted_Right_Cycle__0__completed, e.CompletedCycles);
            }
            else
            {
               Status = String.Format(Resource.CycleDataQuadViewModel_OnCycleCompleted_Cycle__0__completed, e.CompletedCycles);
            }
         });
      }

      private void OnPlotStarted(object sender, CollectionEventArgs e)
      {
         // Incremented at once on the raising thread, before the queued UI work, so save events
         // that follow build their rows with the new plot number.
         _plotNumber++;
         Application.Current.BeginInvokeOnUI(() =>
         {
            ShowStatus = true;
            Status = Resource.CycleDataQuadViewModel_OnPlotStarted_Plot_Started;
            ShowCycleIcon = true;

            if (e.FlushCycle)
               CycleColor = "#4CAF50";
            else
               CycleColor = "#FFC107";
         });
      }

      private void OnPlotDataSaved(object sender, PlotDataSavedEventArgs e)
      {
         // These summary properties are set directly on the raising thread, not queued. The status
         // line stays hidden until the next PlotStarted or Subscribe turns it back on.
         ShowStatus = false;

         PlotId = e.PlotPosition.ToDisplay(_mapStorage);
         if (e.PlotData != null)
         {
            // A missing measurement shows the N/A text here, whereas cycle and sub-sample rows use
            // an empty string.
            if (e.PlotData.Weight != null)
               PlotWeight = _grainGage.WeightDataSource.GetConvertedValueAsStringInDisplayUnits(e.PlotData.Weight.Data);
            else PlotWeight = Resource.DiagnosticPropertyViewModel_NotifyDisconnected_N_A;

            if (e.PlotData.Moisture != null)
               PlotMoisture = _grainGage.MoistureDataSource.GetConvertedValueAsStringInDisplayUnits(e.PlotData.Moisture.Data);
            else PlotMoisture = Resource.DiagnosticPropertyViewModel_NotifyDisconnected_N_A;

            if (e.PlotData.TestWeight != null)
               PlotTestWeight = _grainGage.TestWeightDataSource.GetConvertedValueAsStringInDisplayUnits(e.PlotData.TestWeight.Data);
            else PlotTestWeight = Resource.DiagnosticPropertyViewModel_NotifyDisconnected_N_A;

            // A plot row puts the plot's display text in both the plot and the cycle-number
            // columns, with flush false and minimum weight satisfied true. Its DisplayCycleNumber
            // is what the merge below copies into the second column.
            var data = new CycleInfo(e.PlotPosition.ToDisplay(_mapStorage), e.PlotPosition.ToDisplay(_mapStorage), PlotWeight, PlotMoisture, PlotTestWeight, false, true, ShowPlotColumn, _plotNumber, CycleInfo.CycleType.Plot, MaxSubSampleCount, e.Observer, _grainGage.TotalObservers);

            Application.Current.BeginInvokeOnUI(() =>
            {
               // Observer 2 data fills the second column of the last plot row if that row has none
               // yet; otherwise it gets its own row with only the second column.
               var lastData = e.Observer == 2 ? CycleData.LastOrDefault(info => info.Type == CycleInfo.CycleType.Plot) : null;
               // Example: observer 1's plot save adds row A with an empty second column. Observer
               // 2's save then fills A's second column. A further observer 2 save finds A's
               // DisplayCycleNumber2 set and adds a new row.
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
                     // The values move to the second column, the first is left blank, and the row
                     // is marked with Observer 1.
                     data.Weight = data.Moisture = data.TestWeight = null;
                     data.Observer = 1;
                  }
                  CycleData.Add(data);
                  // Keeps the table from growing without bound by trimming the oldest row.
                  if (CycleData.Count > 500)
                     CycleData.Remove(CycleData.First());
               }
            });
         }
      }

      private void OnCycleDataSaved(object sender, CycleDataSavedEventArgs e)
      {
         string weightDisplay, moistureDisplay, testWeightDisplay;
         var minWgtSatisfied = GetDisplayValues(e.CycleData, out weightDisplay, out moistureDisplay, out testWeightDisplay);

         // The cycle number becomes the row's DisplayCycleNumber. This is the key that observer
         // 2's merge matches on.
         var cycleData = new CycleInfo(e.PlotPosition.ToDisplay(_mapStorage), e.CycleNumber.ToString(), weightDisplay, moistureDisplay, testWeightDisplay, e.Flush, minWgtSatisfied, ShowPlotColumn, _plotNumber, CycleInfo.CycleType.Cycle, MaxSubSampleCount, e.Observer, _grainGage.TotalObservers);

         Application.Current.BeginInvokeOnUI(() =>
         {
            // Observer 2 cycle data goes into the second column of the latest row of the same cycle
            // if that row has none yet; otherwise it gets its own row with only the second column.
            var last = e.Observer == 2
               ? CycleData.LastOrDefault(p => p.Type == CycleInfo.CycleType.Cycle && p.DisplayCycleNumber == cycleData.DisplayCycleNumber)
               : null;
            // Example: observer 1 saves cycle 3 as row R, then observer 2's cycle 3 fills R's
            // second column. The emptiness test is on Weight2 only, so if observer 2 had no weight
            // reading, Weight2 stays empty and a later observer 2 save for cycle 3 merges into R
            // again.
            if (last != null && string.IsNullOrEmpty(last.Weight2))
            {
               last.Weight2 = cycleData.Weight;
               last.Moisture2 = cycleData.Moisture;
               last.TestWeight2 = cycleData.TestWeight;
            }
            else
            {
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
                  CycleData.Remove(CycleData.First());
            }
         });
      }

      private void OnSubSampleDataSaved(object sender, SubSampleDataSavedEventArgs e)
      {
         var subSampleDevice = _grainGage as ISubSampleDevice;
         // Skipped only when the device reports exactly one sub-sample. A gage that is not a
         // sub-sample device gets past this check.
         if (subSampleDevice != null && subSampleDevice.MaxSubSampleCount == 1)
            return;

         string weightDisplay, moistureDisplay, testWeightDisplay;
         var minWgtSatisfied = GetDisplayValues(e.Data, out weightDisplay, out moistureDisplay, out testWeightDisplay);

         var cycleData = new CycleInfo(
            e.PlotPosition.ToDisplay(_mapStorage),
            string.Format("{0}.{1}", e.CycleNumber, e.SubSampleNumber),
            weightDisplay,
            moistureDisplay,
            testWeightDisplay,
            e.Flush,
            minWgtSatisfied,
            ShowPlotColumn,
            _plotNumber,
            CycleInfo.CycleType.SubSample, MaxSubSampleCount, e.Observer, _grainGage.TotalObservers);

         Application.Current.BeginInvokeOnUI(() =>
         {
            try
            {
               // Observer 2 never appends. It fills the second column of the latest sub-sample row
               // with the same number, overwriting any earlier value. If there is none, it inserts
               // a second-column-only row right after the last sub-sample row, so it stays next to
               // its group.
               if (e.Observer == 2)
               {
                  var last = CycleData.LastOrDefault(p => p.Type == CycleInfo.CycleType.SubSample && p.DisplayCycleNumber == cycleData.DisplayCycleNumber);
                  if (last == null)
                  {
                     // If the table has no sub-sample rows, Last throws. The catch below then
                     // reports it as an error toast and the row is not added.
                     var lastitem = CycleData.Last(p => p.Type == CycleInfo.CycleType.SubSample);
                     var cycIndex = CycleData.IndexOf(lastitem);
                     cycleData.Weight2 = cycleData.Weight;
                     cycleData.Moisture2 = cycleData.Moisture;
                     cycleData.TestWeight2 = cycleData.TestWeight;
                     cycleData.Weight = cycleData.Moisture = cycleData.TestWeight = null;
                     cycleData.Observer = 1;
                     CycleData.Insert(cycIndex + 1, cycleData);
                  }
                  else
                  {
                     last.Weight2 = cycleData.Weight;
                     last.Moisture2 = cycleData.Moisture;
                     last.TestWeight2 = cycleData.TestWeight;
                  }
               }
               else
               {
                  CycleData.Add(cycleData);
                  if (CycleData.Count > 500)
                     CycleData.Remove(CycleData.First());
               }
            }
            catch (Exception exception)
            {
               // Any failure while updating the table is shown to the user as a toast rather than
               // escaping the dispatcher callback.
               ToastNotification.SendError(exception.Message, "Failed to update cycle data screen");
            }
         });
      }

      /// <summary>
      /// Returns whether minimum weight was met. The moisture reading's flag is used first, then
      /// the weight reading's, and it defaults to true when neither has a value. A null cycleData
      /// gives three empty strings and true; each present reading is converted to display units by
      /// its matching data source on the gage.
      /// </summary>
      private bool GetDisplayValues(CycleData cycleData, out string weightDisplay, out string moistureDisplay, out string testWeightDisplay)
      {
         var minWgtSatisfied = true;
         if (cycleData != null)
         {
            if (cycleData.Moisture != null && cycleData.Moisture.MinimumWeightSatisfied.HasValue)
               minWgtSatisfied = cycleData.Moisture.MinimumWeightSatisfied.Value;
            else if (cycleData.Weight != null && cycleData.Weight.MinimumWeightSatisfied.HasValue)
               minWgtSatisfied = cycleData.Weight.MinimumWeightSatisfied.Value;
         }

         if (cycleData?.Weight != null)
            weightDisplay = _grainGage.WeightDataSource.GetConvertedValueAsStringInDisplayUnits(cycleData.Weight.Data);
         else weightDisplay = String.Empty;

         if (cycleData?.Moisture != null)
            moistureDisplay = _grainGage.MoistureDataSource.GetConvertedValueAsStringInDisplayUnits(cycleData.Moisture.Data);
         else moistureDisplay = String.Empty;

         if (cycleData?.TestWeight != null)
            testWeightDisplay = _grainGage.TestWeightDataSource.GetConvertedValueAsStringInDisplayUnits(cycleData.TestWeight.Data);
         else testWeightDisplay = String.Empty;

         return minWgtSatisfied;
      }
   }
}
