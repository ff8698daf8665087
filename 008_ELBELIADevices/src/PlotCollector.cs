/*
 * Runs plot collection on a scripted device. StartCollection enables collecting in a mode, and
 * Cycle starts a cycle for the current observer and queues the mode's cycle script. The script
 * runner's start and completion events then drive the cycle and plot events. A plot spans cycles
 * numbered from 1 until CanProceed says it is done, after which the observer advances round-robin.
 * Attachment hooks run through ForEachAttachment, which logs failures and turns them into
 * warnings, while enabled modules add their settings, diagnostics and info. The module, attachment
 * and wait-handle lists are each guarded by locking the list itself, and the module and attachment
 * lists hand out copies.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.Scripting;

namespace ELBELIA.Devices
{
    /// <summary>
    /// A device that collects plots: each plot is one or more cycles per observer, each cycle run
    /// by the cycle script of the collection mode. Modules and attachments are held here.
    /// </summary>
    public abstract class PlotCollector : ScriptedDevice, IPlotCollector
    {
        /// <summary>
        /// Locked on itself in every access; DeviceModules hands out a copy, so callers can iterate
        /// while modules are added or removed.
        /// </summary>
        private readonly List<IDeviceModule> _modules = new List<IDeviceModule>();
        private readonly List<IPlotCollectorAttachment> _attachments = new List<IPlotCollectorAttachment>();
        /// <summary>
        /// Handles created for attachments; closed or already-set ones are pruned each time a new
        /// one is added.
        /// </summary>
        private readonly List<EventWaitHandle> _externalWaitHandles = new List<EventWaitHandle>();
        private CollectionMode _collectionMode = CollectionMode.Normal;
        private bool _collectionEnabled;
        /// <summary>
        /// Observers count from 1; _currentCycle is 0 between plots and is incremented as each
        /// cycle starts.
        /// </summary>
        private int _currentObserver = 1;
        private int _currentCycle;
        private bool _isCollectionHalted;

        protected PlotCollector(IDeviceScriptRunner scriptRunner, IDeviceLogger logger)
            : base(scriptRunner, logger)
        {
            // Without a runner no script events arrive, and Cycle completes each cycle at once
            // because QueueScript returns false.
            if (ScriptRunner != null)
            {
                ScriptRunner.CycleScriptStarting += OnCycleScriptStarted;
                ScriptRunner.CycleScriptCompleted += WhenCycleScriptCompletes;
            }
        }

        /// <summary>
        /// Restarted as each cycle starts and stopped as it completes, so between cycles it holds
        /// the last cycle's duration.
        /// </summary>
        public Stopwatch CycleTimer { get; } = new Stopwatch();

        public override ReadOnlyCollection<IDeviceModule> DeviceModules
        {
            get
            {
                lock (_modules)
                {
                    return _modules.ToList().AsReadOnly();
                }
            }
        }

        public IList<IPlotCollectorAttachment> AttachedDevices
        {
            get
            {
                lock (_attachments)
                {
                    return _attachments.ToList();
                }
            }
        }

        public virtual CollectionMode CollectionMode
        {
            get => _collectionMode;
            set
            {
                // Handlers run only on a real change; the same holds for CollectionEnabled, whose
                // event also carries the mode.
                if (_collectionMode == value)
                {
                    return;
                }

                _collectionMode = value;
                CollectionModeChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool CollectionEnabled
        {
            get => _collectionEnabled;
            protected set
            {
                if (_collectionEnabled == value)
                {
                    return;
                }

                _collectionEnabled = value;
                CollectionEnabledChanged?.Invoke(this, new CollectionEnabledChangedArgs(value, CollectionMode));
            }
        }

        public virtual int TotalObservers => 1;

        public int CurrentObserver
        {
            get => _currentObserver;
            protected set => _currentObserver = value;
        }

        public int CurrentCycle
        {
            get => _currentCycle;
            protected set => _currentCycle = value;
        }

        public bool IsCycling { get; protected internal set; }

        public bool IsPlotInProgress { get; protected set; }

        public virtual bool IsManualCycleAllowed => true;

        public virtual CycleQueuingMode CycleQueuingMode => CycleQueuingMode.ManualRequest;

        public virtual bool SupportsCountdown => false;

        public virtual bool SkipSettingsRefresh { get; set; }

        public bool IsCollectionHalted
        {
            get => _isCollectionHalted;
            protected internal set => _isCollectionHalted = value;
        }

        public string CollectionHaltedMessage { get; protected internal set; }

        /// <summary>The lock that guards cycle queuing on this device.</summary>
        public object Locker { get; } = new object();

        public event EventHandler<CollectionEventArgs> PlotStarted;

        public event EventHandler<CollectionEventArgs> PlotCompleted;

        public event EventHandler<CollectionEventArgs> CycleStarted;

        public event EventHandler<CollectionEventArgs> CycleCompleted;

        public event EventHandler CycleRequested;

        public event EventHandler CollectionModeChanged;

        public event EventHandler<CollectionEnabledChangedArgs> CollectionEnabledChanged;

        public event EventHandler CollectionHaltedChanged;

        public event EventHandler IsCollectionHaltedChanged;

        public event EventHandler<HaltedEventArgs> Halted;

        public event EventHandler Resumed;

        public event EventHandler CountdownTimerStarted;

        #region Enabling

        /// <summary>After the device is enabled its settings are refreshed, then overridden.</summary>
        protected override void OnEnabled()
        {
            // Settings are read from the device first, so OverrideSettings, which always runs,
            // gets the last word.
            if (!SkipSettingsRefresh)
            {
                RefreshSettings();
            }

            OverrideSettings();
        }

        /// <summary>Lets a device force settings after they were read from it.</summary>
        protected virtual void OverrideSettings()
        {
        }

        protected override void DisableDevice()
        {
            // Stops the mode's collection before the base disables the device; unlike the public
            // StopCollection, this leaves IsCycling and IsPlotInProgress as they are.
            if (CollectionEnabled)
            {
                StopCollection(CollectionMode);
                CollectionEnabled = false;
            }

            base.DisableDevice();
        }

        #endregion

        #region Modules

        protected virtual void AddModule(DeviceModule deviceModule)
        {
            lock (_modules)
            {
                // Adding a module twice keeps one entry; removing one that is not present does
                // nothing.
                if (!_modules.Contains(deviceModule))
                {
                    _modules.Add(deviceModule);
                }
            }
        }

        protected virtual void RemoveModule(DeviceModule deviceModule)
        {
            lock (_modules)
            {
                _modules.Remove(deviceModule);
            }
        }

        public override IList<CategorizedPropertyContainer<IDeviceSetting>> Settings => Combine(base.Settings, m => m.Settings);

        public override IList<CategorizedPropertyContainer<IDeviceDiagnostic>> Diagnostics => Combine(base.Diagnostics, m => m.Diagnostics);

        public override IList<CategorizedPropertyContainer<IDeviceProperty>> Info => Combine(base.Info, m => m.Info);

        /// <summary>
        /// Data sources come from every module, enabled or not, and Distinct drops any source
        /// listed twice.
        /// </summary>
        public override IList<IDataSourceProperty> DataSources => base.DataSources.Concat(DeviceModules.SelectMany(m => m.DataSources)).Distinct().ToList();

        private IList<CategorizedPropertyContainer<T>> Combine<T>(IList<CategorizedPropertyContainer<T>> own, Func<IDeviceModule, IList<CategorizedPropertyContainer<T>>> select)
            where T : IDeviceProperty
        {
            // Starts from a copy of the device's own categories, merges in each enabled module's
            // categories through the Combine extension, then orders by SortOrder. OrderBy keeps
            // the merge order among equal SortOrders.
            var categories = own.ToList<CategorizedPropertyContainer<T>>();
            foreach (var module in DeviceModules.Where(m => m.IsEnabled))
            {
                categories.Combine(select(module));
            }

            return categories.OrderBy(c => c.SortOrder).ToList();
        }

        public override void SaveSettings()
        {
            // The device's own settings go first, then each enabled module's.
            base.SaveSettings();
            foreach (var module in DeviceModules.Where(m => m.IsEnabled))
            {
                module.SaveSettings();
            }
        }

        public override void RefreshSettings()
        {
            base.RefreshSettings();
            foreach (var module in DeviceModules.Where(m => m.IsEnabled))
            {
                module.RefreshSettings();
            }
        }

        public override void EnableDiagnostics()
        {
            // Modules are enabled before the device. Disabling runs the other way round and also
            // reaches disabled modules.
            foreach (var module in DeviceModules.Where(m => m.IsEnabled))
            {
                module.EnableDiagnostics();
            }

            base.EnableDiagnostics();
        }

        public override void DisableDiagnostics()
        {
            foreach (var module in DeviceModules)
            {
                module.DisableDiagnostics();
            }

            base.DisableDiagnostics();
        }

        #endregion

        #region Attachments

        public virtual void AttachAttachment(IPlotCollectorAttachment device)
        {
            lock (_attachments)
            {
                // A second attach of the same device returns without calling AttachToCollector
                // again.
                if (_attachments.Contains(device))
                {
                    return;
                }

                _attachments.Add(device);
            }

            // The attachment is told outside the lock, once it is already in the list.
            device.AttachToCollector(this);
        }

        public virtual void DetachAttachment(IPlotCollectorAttachment device)
        {
            lock (_attachments)
            {
                // Only a device that was actually removed is told to detach.
                if (!_attachments.Remove(device))
                {
                    return;
                }
            }

            device.DetachFromCollector(this);
        }

        protected void ForEachAttachment(Action<IPlotCollectorAttachment> action)
        {
            // Iterates a snapshot, so attachments added or removed meanwhile do not disturb the
            // loop. An exception from one attachment is logged and raised as a warning, and the
            // rest still run.
            foreach (var attachment in AttachedDevices)
            {
                try
                {
                    action(attachment);
                }
                catch (Exception exception)
                {
                    Logger.Error(exception.Message, exception);
                    RaiseWarningOccurred(new WarningEventArgs(exception.Message));
                }
            }
        }

        /// <summary>
        /// Creates a handle an attachment sets once it has processed data; the script modules wait
        /// on <see cref="AttachedDataProcessingHandle"/> for it.
        /// </summary>
        public EventWaitHandle CreateExternalWaitHandle(bool initialState)
        {
            // A ManualResetEvent stays set once signalled, so a waiter that arrives late still
            // passes.
            var handle = new ManualResetEvent(initialState);
            lock (_externalWaitHandles)
            {
                // IsClosed is tested first because WaitOne on a closed handle throws
                // ObjectDisposedException; handles already set are dropped as finished.
                _externalWaitHandles.RemoveAll(h => h.SafeWaitHandle.IsClosed || h.WaitOne(0));
                _externalWaitHandles.Add(handle);
            }

            return handle;
        }

        /// <summary>The handle of the attachment processing still outstanding; null when none.</summary>
        public WaitHandle AttachedDataProcessingHandle
        {
            get
            {
                lock (_externalWaitHandles)
                {
                    // Returns the most recently created handle that is still open and unset. Once
                    // all are set this is null, and waiters have nothing to block on.
                    return _externalWaitHandles.LastOrDefault(h => !h.SafeWaitHandle.IsClosed && !h.WaitOne(0));
                }
            }
        }

        #endregion

        #region Collection

        public virtual bool CanCollectInMode(CollectionMode collectionMode)
        {
            // Flush, Strip and other modes are refused by default, so StartCollection throws in
            // them unless a device widens this.
            return collectionMode == CollectionMode.Normal || collectionMode == CollectionMode.Legacy || collectionMode == CollectionMode.Standard;
        }

        /// <summary>Runs the collection-setup script, then sets up the attachments.</summary>
        public virtual void SetupForCollect()
        {
            RunDeviceScript(DeviceScriptType.CollectionSetup);
            SetupAttachmentsForCollect();
        }

        /// <summary>Sets up each attachment for collection.</summary>
        protected void SetupAttachmentsForCollect()
        {
            ForEachAttachment(a => a.SetupForCollect());
        }

        /// <summary>Starts collecting plots in the current collection mode.</summary>
        public virtual void StartCollection()
        {
            if (!CanCollectInMode(CollectionMode))
            {
                throw new InvalidOperationException(string.Format(Properties.Resource.CannotCollectInMode, DisplayName, CollectionMode));
            }

            // Collection always restarts at observer 1 with no cycle. CollectionEnabled is set
            // only after the mode-specific start returns, so an exception there leaves collection
            // disabled.
            CurrentObserver = 1;
            CurrentCycle = 0;
            StartCollection(CollectionMode);
            CollectionEnabled = true;
        }

        public virtual void StopCollection()
        {
            if (!CollectionEnabled)
            {
                return;
            }

            // The mode-specific stop runs first; the cycle and plot flags are then cleared so a
            // stale IsCycling cannot make the next Cycle call return early.
            StopCollection(CollectionMode);
            IsCycling = false;
            IsPlotInProgress = false;
            CollectionEnabled = false;
        }

        /// <summary>
        /// These run the synchronous methods on the thread pool; an exception surfaces through the
        /// returned Task.
        /// </summary>
        Task IPlotCollector.StartCollection() => Task.Run(StartCollection);

        Task IPlotCollector.StopCollection() => Task.Run(StopCollection);

        public Task EnableCollection() => Task.Run(StartCollection);

        public Task DisableCollection() => Task.Run(StopCollection);

        protected virtual void StartCollection(CollectionMode collectionMode)
        {
        }

        protected virtual void StopCollection(CollectionMode collectionMode)
        {
        }

        /// <summary>Starts the next cycle, when collection is enabled and no cycle runs.</summary>
        public void Cycle()
        {
            // A halted collection ignores cycle requests just as a disabled one does.
            if (!CollectionEnabled || IsCollectionHalted)
            {
                return;
            }

            Cycle(CollectionMode);
        }

        /// <summary>
        /// Starts a cycle: the cycle script of the mode runs for the current observer, and its
        /// completion completes the cycle and the plot.
        /// </summary>
        protected virtual void Cycle(CollectionMode collectionMode)
        {
            // A request during a running cycle is dropped, not queued.
            if (IsCycling)
            {
                return;
            }

            var observer = CurrentObserver;
            var flush = collectionMode == CollectionMode.Flush;
            // The cycle is marked started before the script is queued. When the runner raises its
            // starting event, OnCycleScriptStarted sees IsCycling and does not start a second
            // cycle.
            StartCycle(observer, flush);
            var scriptType = GetCycleScriptType(collectionMode);
            if (!QueueScript(scriptType, observer))
            {
                // With no script for this mode and observer, the cycle completes at once and still
                // raises every hook and event.
                CompleteCycle(observer, flush);
            }
        }

        protected virtual CycleScriptType GetCycleScriptType(CollectionMode collectionMode)
        {
            // Flush maps to the flush script; Strip, StripPlot and Shake share the strip script;
            // every other mode, Normal included, uses the plot script.
            switch (collectionMode)
            {
                case CollectionMode.Flush:
                    return CycleScriptType.Flush;
                case CollectionMode.Strip:
                case CollectionMode.StripPlot:
                case CollectionMode.Shake:
                    return CycleScriptType.Strip;
                default:
                    return CycleScriptType.Plot;
            }
        }

        private void StartCycle(int observer, bool flush)
        {
            IsCycling = true;
            // The first cycle of a plot (0 becomes 1) also starts the plot, so PlotStarted comes
            // before CycleStarted.
            CurrentCycle++;
            if (CurrentCycle == 1)
            {
                OnPlotStarted(observer, CurrentCycle);
            }

            OnCycleStarted(observer, CurrentCycle, flush);
        }

        /// <summary>A cycle script the device queued by itself (not through Cycle) starts a cycle.</summary>
        protected virtual void OnCycleScriptStarted(object sender, CycleScriptStartingEventArgs e)
        {
            // A script queued without Cycle for the current observer starts a cycle here. For
            // another observer, or when a cycle is already running, only the pre-script hooks run.
            if (!IsCycling && e.Observer == CurrentObserver)
            {
                StartCycle(e.Observer, e.ScriptType == CycleScriptType.Flush);
            }

            ForEachAttachment(a => a.PreScriptHook(e.Observer, e.ScriptType));
        }

        protected virtual void WhenCycleScriptCompletes(object sender, CycleScriptCompletedEventArgs e)
        {
            // Attachments get the post-script hook first, with the script's status and error. An
            // error is then reported, and HandleCycleScriptCompletion runs regardless.
            ForEachAttachment(a => a.PostScriptHook(e.Observer, e.ScriptType, e.ScriptStatus, 0, e.Exception));
            if (e.Exception != null)
            {
                RaiseErrorOccurred(new ErrorEventArgs(e.Exception.Message, e.Exception));
            }

            HandleCycleScriptCompletion(e);
        }

        protected virtual void HandleCycleScriptCompletion(CycleScriptCompletedEventArgs e)
        {
            // A completion for another observer, or after collection stopped and cleared
            // IsCycling, is ignored.
            if (!IsCycling || e.Observer != CurrentObserver)
            {
                return;
            }

            CompleteCycle(e.Observer, IsFlushComplete(e));
        }

        protected virtual bool IsFlushComplete(CycleScriptCompletedEventArgs e)
        {
            return e.ScriptType == CycleScriptType.Flush;
        }

        private void CompleteCycle(int observer, bool flush)
        {
            // The cycle number is read before the cycle-completed handlers run, and is passed to
            // CanProceed as both the current cycle and the cycle count.
            var cycle = CurrentCycle;
            OnCycleCompleted(observer, cycle, flush);
            if (CanProceed(observer, cycle, cycle, flush))
            {
                OnPlotCompleted(observer, cycle);
            }
        }

        /// <summary>Whether the plot is complete after this cycle (one cycle per plot by default).</summary>
        protected virtual bool CanProceed(int observer, int currentCycle, int cycleCount, bool flush)
        {
            // Returning false keeps the plot open, so the next Cycle adds cycle 2 to the same plot
            // for the same observer.
            return true;
        }

        protected virtual void OnPlotStarted(int observer, int currentCycle)
        {
            IsPlotInProgress = true;
            // Start events pass the cycle and the one before it, so the first cycle starts with
            // (1, 0); completion events pass the cycle twice, as (1, 1).
            ForEachAttachment(a => a.PrePlotHook(observer, currentCycle, currentCycle - 1));
            PlotStarted?.Invoke(this, new CollectionEventArgs(observer, currentCycle, currentCycle - 1));
        }

        protected virtual void OnCycleStarted(int observer, int currentCycle, bool flush)
        {
            CycleTimer.Restart();
            ForEachAttachment(a => a.PreCycleHook(observer, currentCycle, currentCycle - 1, flush));
            CycleStarted?.Invoke(this, new CollectionEventArgs(observer, currentCycle, currentCycle - 1, flush));
        }

        protected virtual void OnCycleCompleted(int observer, int currentCycle, bool flush)
        {
            CycleTimer.Stop();
            // IsCycling is cleared before any hook or handler runs, so they see the cycle as
            // finished and the IsCycling check no longer drops a new Cycle call.
            IsCycling = false;
            ForEachAttachment(a => a.PostCycleHook(observer, currentCycle, currentCycle, flush));
            ForEachAttachment(a => a.CompleteCycle(observer, currentCycle, currentCycle, flush));
            CycleCompleted?.Invoke(this, new CollectionEventArgs(observer, currentCycle, currentCycle, flush));
        }

        /// <summary>Completes the plot of the observer and moves on to the next observer.</summary>
        protected virtual void OnPlotCompleted(int observer, int currentCycle)
        {
            IsPlotInProgress = false;
            ForEachAttachment(a => a.PostPlotHook(observer, currentCycle, currentCycle));
            ForEachAttachment(a => a.CompletePlot(observer, currentCycle, currentCycle));
            // Observers rotate from 1 to TotalObservers and back: with 3 observers, observer 3
            // gives 3 % 3 + 1 = 1 and observer 2 gives 3. Math.Max keeps a TotalObservers of 0 or
            // below from dividing by zero and leaves observer 1. The cycle resets to 0 so the next
            // cycle opens a new plot.
            CurrentObserver = observer % Math.Max(1, TotalObservers) + 1;
            CurrentCycle = 0;
            PlotCompleted?.Invoke(this, new CollectionEventArgs(observer, currentCycle, currentCycle));
        }

        public Task NotifyCountdownTimerStarted()
        {
            // The start notice runs synchronously and returns an already-completed task, while the
            // expiry below runs on the thread pool.
            NotifyCountdownTimerStarted(CollectionMode);
            return Task.CompletedTask;
        }

        protected virtual void NotifyCountdownTimerStarted(CollectionMode collectionMode)
        {
            CountdownTimerStarted?.Invoke(this, EventArgs.Empty);
        }

        public Task NotifyCountdownTimerExpired()
        {
            return Task.Run(() => OnCountdownTimerExpired(CollectionMode));
        }

        /// <summary>By default the countdown ends by starting a cycle.</summary>
        protected virtual void OnCountdownTimerExpired(CollectionMode collectionMode)
        {
            // Goes through the public Cycle, so an expiry while collection is disabled or halted
            // does nothing.
            Cycle();
        }

        #endregion

        #region Scripts

        /// <summary>Queues the cycle script of an observer; false when the device has none.</summary>
        protected internal bool QueueScript(CycleScriptType cycleScriptType, int observer)
        {
            // False when there is no runner or it has no script of this type for the observer;
            // callers then complete the cycle themselves.
            if (ScriptRunner == null || !ScriptRunner.HasCycleScript(cycleScriptType, observer))
            {
                return false;
            }

            ScriptRunner.QueueCycleScript(cycleScriptType, observer);
            return true;
        }

        /// <summary>Queues the plot countdown script; false when the device has none.</summary>
        protected bool QueueCountdownScript()
        {
            if (ScriptRunner == null || !ScriptRunner.HasDeviceScript(DeviceScriptType.PlotCountdown))
            {
                return false;
            }

            ScriptRunner.QueueDeviceScript(DeviceScriptType.PlotCountdown);
            return true;
        }

        /// <summary>
        /// Runs a device script to its end. Returns the error it raised, or null when it completed
        /// or the device has no such script.
        /// </summary>
        protected internal Exception RunDeviceScript(DeviceScriptType deviceScriptType)
        {
            if (ScriptRunner == null || !ScriptRunner.HasDeviceScript(deviceScriptType))
            {
                return null;
            }

            // A DeviceScriptRunner runs the script through its own RunDeviceScript; any other
            // runner is driven through its queue and completion event below.
            if (ScriptRunner is DeviceScriptRunner runner)
            {
                return runner.RunDeviceScript(deviceScriptType);
            }

            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                void Completed(object sender, DeviceScriptCompletedEventArgs e)
                {
                    if (e.ScriptType == deviceScriptType)
                    {
                        error = e.Exception;
                        done.Set();
                    }
                }

                // The handler is attached before queuing so that a script which finishes at once
                // is not missed, and it ignores completions of other script types. Wait has no
                // timeout, so the caller blocks until this type completes; finally always detaches
                // the handler.
                ScriptRunner.DeviceScriptCompleted += Completed;
                try
                {
                    ScriptRunner.QueueDeviceScript(deviceScriptType);
                    done.Wait();
                }
                finally
                {
                    ScriptRunner.DeviceScriptCompleted -= Completed;
                }
            }

            return error;
        }

        #endregion

        #region Raising

        protected internal void RaiseCycleRequested()
        {
            CycleRequested?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Halts or resumes collection, raising Halted or Resumed.</summary>
        protected internal void SetCollectionHalted(bool halted, string message = null)
        {
            // The message is kept only while halted. Both changed events, then Halted or Resumed,
            // are raised on every call, even when the state did not change.
            IsCollectionHalted = halted;
            CollectionHaltedMessage = halted ? message : null;
            RaiseIsCollectionHaltedChanged();
        }

        protected internal void RaiseIsCollectionHaltedChanged()
        {
            IsCollectionHaltedChanged?.Invoke(this, EventArgs.Empty);
            CollectionHaltedChanged?.Invoke(this, EventArgs.Empty);
            if (IsCollectionHalted)
            {
                RaiseHalted(new HaltedEventArgs(true, CollectionHaltedMessage));
            }
            else
            {
                RaiseResumed();
            }
        }

        protected internal void RaiseHalted(HaltedEventArgs e) => Halted?.Invoke(this, e);

        protected internal void RaiseResumed() => Resumed?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// Hides the base method so it is callable as protected internal; it only forwards.
        /// </summary>
        protected internal new void RaiseSettingsChanged()
        {
            base.RaiseSettingsChanged();
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            // The base is disposed first; the runner's events are then released so the runner no
            // longer holds this collector.
            base.Dispose(disposing);
            if (disposing)
            {
                if (ScriptRunner != null)
                {
                    ScriptRunner.CycleScriptStarting -= OnCycleScriptStarted;
                    ScriptRunner.CycleScriptCompleted -= WhenCycleScriptCompletes;
                }
            }
        }
    }
}
