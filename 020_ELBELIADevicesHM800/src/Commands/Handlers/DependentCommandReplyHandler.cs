/*
 * Collects parsed data from this handler and from a set of dependency handlers, grouped by a
 * nonzero synchronization value, and calls FinalizeParse once every handler has contributed to the
 * same value. Data arrives by two paths: this handler's own ParseCanData, and the dependencies'
 * SyncValueChanged events. Both paths add to one dictionary keyed by sync value, and that
 * dictionary object is the lock for all shared state. While a group is incomplete, a single
 * one-shot Timer acts as a watchdog. When it fires, the subclass's OnWatchdogTimeout receives the
 * partial group, and if it returns false a timeout error goes to HandleError. A sync value of 0
 * means no synchronization, and such data is never grouped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ELBELIA.Devices.HM800.Modules;

namespace ELBELIA.Devices.HM800.Commands.Handlers
{
    /// <summary>
    /// Subclasses supply Parse, FinalizeParse and OnWatchdogTimeout. A group is complete when it
    /// holds dependencies.Length + 1 entries; with two dependencies, for example, three entries are
    /// needed.
    /// </summary>
    public abstract class DependentCommandReplyHandler<T> : SynchronizableCommandHandler<T> where T : DeviceModule
    {
        /// <summary>
        ///     NOTE: this is the time to wait across both the receipt of the first dependent command and all other dependent
        ///     commands
        /// </summary>
        protected const int DefaultWatchdogTimeout = 4000;

        /// <summary>
        /// Maps a sync value to the events received for it. Locking this object also guards
        /// _watchDog.
        /// </summary>
        private readonly Dictionary<int, List<SynchronizableHandlerEventArgs>> _dataDictionary =
            new Dictionary<int, List<SynchronizableHandlerEventArgs>>();
        /// <summary>
        /// The handlers whose data must carry the same sync value as this handler's. The
        /// constructor subscribes to each one's SyncValueChanged.
        /// </summary>
        private readonly ISynchronizableHandler[] _dependencies;

        /// <summary>
        /// The one-shot watchdog timer. It is null whenever no group is being waited on.
        /// </summary>
        private Timer _watchDog;

        protected DependentCommandReplyHandler(int commandKey, IEnumerable<short> commandIds, T module,
            params ISynchronizableHandler[] dependencies) : base(commandKey, commandIds, module)
        {
            _dependencies = dependencies;
            WatchdogTimeout = DefaultWatchdogTimeout;

            // A null dependency array skips subscription entirely.
            if (_dependencies == null) return;

            foreach (ISynchronizableHandler handler in _dependencies)
            {
                handler.SyncValueChanged += WhenDependencySyncValueChanges;
            }
        }

        protected DependentCommandReplyHandler(int commandKey, short commandId, T module,
            params ISynchronizableHandler[] dependencies)
            : this(commandKey, new[] {commandId}, module, dependencies)
        {
        }

        /// <summary>
        /// Delay in milliseconds before an incomplete group times out; it defaults to 4000.
        /// </summary>
        protected int WatchdogTimeout { get; set; }

        /// <summary>
        /// Drops every cached group and disposes any running watchdog, both under the dictionary
        /// lock.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            lock (_dataDictionary)
            {
                _dataDictionary.Clear();

                if (_watchDog == null) return;

                _watchDog.Dispose();
                _watchDog = null;
            }
        }

        /// <summary>
        /// Event path taken when a dependency parses new data.
        /// </summary>
        private void WhenDependencySyncValueChanges(object sender, SynchronizableHandlerEventArgs e)
        {
            // Dependency data with sync value 0 is logged and never cached.
            if (e.SyncValue == 0)
            {
                Module.Logger.DebugFormatted(
                    "Dependent data {0}:{1} will not be used for {2} because the sync value was 0",
                    e.Handler.GetType().Name, e.Data, GetType().Name);
                return;
            }

            lock (_dataDictionary)
            {
                // A repeated delivery of the same handler and equal data is ignored, so it neither
                // re-adds data nor restarts the watchdog.
                if (HasReceivedData(e.Data, e.Handler)) return;

                // AddHandlerData returns true only when this event completed the group and
                // FinalizeParse has run.
                if (AddHandlerData(e)) return;

                // we didn't find all the data in this synchronization for this callback, setup the watchdog
                StartWatchdog(e.SyncValue);
            }
        }

        /// <summary>
        /// Sealed so that subclasses implement Parse instead. This method adds the grouping on top
        /// of that parse.
        /// </summary>
        protected sealed override bool ParseCanData(bool unsolicited, CanData data,
            IModuleCommandFinalizer commandFinalizer, out ISynchronizationHandlerData parsedData)
        {
            var isParsed = Parse(unsolicited, data, commandFinalizer, out parsedData);

            // A false result from Parse is returned unchanged, and nothing is cached.
            if (!isParsed) return false;

            if (parsedData.SynchronizationValue == 0)
            {
                // no synchronization, single command 
                return true;
            }

            lock (_dataDictionary)
            {
                // The same data for this handler and sync value was already grouped, so it is
                // accepted without further work.
                if (HasReceivedData(parsedData, this))
                    // we already parsed the data for this handler using the expected synchronization
                    return true;

                if (AddHandlerData(new SynchronizableHandlerEventArgs(this, parsedData, commandFinalizer)))
                    // we got all the data we need on just this handler
                    return true;

                // count of the remaining dependents after checking cached data
                int dependentsRemaining = _dependencies.Length;

                // Dependencies may have parsed before this handler did. Each dependency's
                // LastParsedData is pulled into the group if its sync value matches. For example,
                // with this handler at sync 5, a dependency whose last data is at 5 is added,
                // while one still at 4 is left to arrive later.
                foreach (ISynchronizableHandler dependentHandler in _dependencies)
                {
                    ISynchronizationHandlerData dependentHandlerData = dependentHandler.LastParsedData;

                    if (dependentHandlerData != null &&
                        dependentHandlerData.SynchronizationValue == parsedData.SynchronizationValue)
                    {
                        // this dependent handler already has data for this sync value, process it now
                        Module.Logger.DebugFormatted(
                            "{0} found existing dependent data for sync value {1} on handler {2}",
                            GetType().Name, parsedData.SynchronizationValue, dependentHandler.GetType().Name);

                        // Adding the dependency's cached data may complete the group, in which
                        // case FinalizeParse has already run.
                        if (
                            AddHandlerData(new SynchronizableHandlerEventArgs(dependentHandler, dependentHandlerData,
                                commandFinalizer)))
                        {
                            // we have all the data we need for this synchronization
                            Module.Logger.DebugFormatted(
                                "Completed depentent command handler {0} after finding data on {1}", GetType().Name,
                                dependentHandler.GetType().Name);
                            return true;
                        }

                        // loop back around and check the next dependent for this synchronization
                        dependentsRemaining--;
                    }
                    else
                    {
                        Module.Logger.DebugFormatted(
                            "{0} has not yet received data from {1} with expected sync value {2}. Current dependency sync value is {3}",
                            GetType().Name, dependentHandler.GetType().Name, parsedData.SynchronizationValue,
                            dependentHandler.SyncValue);
                    }
                }

                // The counter is decremented only for dependencies that matched, so a value above
                // zero means at least one dependency has not yet produced data for this sync
                // value.
                if (dependentsRemaining > 0)
                {
                    Module.Logger.DebugFormatted(
                        "Still waiting for dependent data on {0} w/ sync value {1}. Just received: {2}", GetType().Name,
                        parsedData.SynchronizationValue, parsedData);
                    StartWatchdog(parsedData.SynchronizationValue);
                }
            }

            // isParsed is always true at this point.
            return isParsed;
        }

        /// <summary>
        /// There is only one timer. If it is already running it is replaced by one for the given
        /// sync value, so a timeout reports the group that was waited for last.
        /// </summary>
        protected virtual void StartWatchdog(int syncValue)
        {
            // A non-positive timeout is only logged. Execution continues and the timer is still
            // created below.
            if (WatchdogTimeout <= 0)
            {
                Module.Logger.Error(string.Format("Invalid watchdog timeout time: {0}", WatchdogTimeout));
            }

            lock (_dataDictionary)
            {
                // An existing timer is always replaced, even for sync value 0. With no existing
                // timer, only a positive sync value starts one.
                if (_watchDog != null)
                {
                    Module.Logger.DebugFormatted(
                        "Watchdog existed previously on {0} when watchdog was updated for sync value {1:X2}",
                        GetType().Name, syncValue);
                    _watchDog.Dispose();
                    // A period of Timeout.Infinite makes the timer fire once, and syncValue is
                    // passed to the callback as its state.
                    _watchDog = new Timer(OnWatchdogTimeout, syncValue, WatchdogTimeout, Timeout.Infinite);
                }
                else if (syncValue > 0)
                {
                    _watchDog = new Timer(OnWatchdogTimeout, syncValue, WatchdogTimeout, Timeout.Infinite);
                }
            }
        }

        /// <summary>
        /// Matches an entry by both handler equality and data Equals, looking only within this sync
        /// value's list.
        /// </summary>
        private bool HasReceivedData(ISynchronizationHandlerData parsedData, ISynchronizableHandler handler)
        {
            lock (_dataDictionary)
            {
                if (!_dataDictionary.ContainsKey(parsedData.SynchronizationValue)) return false;

                foreach (SynchronizableHandlerEventArgs arg in _dataDictionary[parsedData.SynchronizationValue])
                {
                    if (arg.Handler.Equals(handler) && arg.Data.Equals(parsedData)) return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. The finalizer comes from the cached group of the sync value
        /// that timed out.
        /// </summary>
        private void OnWatchdogTimeout(object state)
        {
            // The state is the int sync value that StartWatchdog passed to the Timer.
            var syncValue = (int) state;
            IModuleCommandFinalizer commandFinalizer = null;

            // A zero sync value is only logged at debug level, and the method returns early.
            if (syncValue != 0)
            {
                Module.Logger.WarnFormatted("Timeout waiting for dependent data on {0} with sync value {1:X2}",
                    GetType().Name, syncValue);
            }
            else
            {
                Module.Logger.DebugFormatted("Timeout waiting for dependent data on {0}", GetType().Name);
                return;
            }

            lock (_dataDictionary)
            {
                // Quickly dispose of the timer and capture the command finalizer so that if this takes a while in child classes, we could start over with the next sync
                if (_dataDictionary.ContainsKey(syncValue))
                {
                    // The finalizer is taken from the first cached entry for this sync value. It
                    // stays null if no entry exists.
                    KeyValuePair<int, List<SynchronizableHandlerEventArgs>> firstPair =
                        new KeyValuePair<int, List<SynchronizableHandlerEventArgs>>(syncValue, _dataDictionary[syncValue]);

                    if (firstPair.Value != null && firstPair.Value.Count > 0)
                    {
                        commandFinalizer = firstPair.Value.First().CommandFinalizer;
                    }
                }

                // Clearing the field lets a later StartWatchdog create a new timer instead of
                // replacing this one.
                if (_watchDog != null)
                {
                    _watchDog.Dispose();
                    _watchDog = null;
                }
            }

            // we also need to untangle the data dictionary to pull the data for this sync out, but not hold the thread up
            List<SynchronizableHandlerEventArgs> existingData = null;
            // A copy is taken so that the subclass callback below runs without holding the lock.
            lock (_dataDictionary)
            {
                if (_dataDictionary.ContainsKey(syncValue))
                {
                    existingData = new List<SynchronizableHandlerEventArgs>(_dataDictionary[syncValue]);
                }
            }

            // The subclass receives the partial data, which may be null, and the finalizer, which
            // may also be null. Returning false reports a DeviceCommandException through
            // HandleError.
            if (!OnWatchdogTimeout(syncValue, commandFinalizer, existingData))
            {
                HandleError(new DeviceCommandException(
                    string.Format("Timeout waiting for dependency data sync value {0} for handler: {1}", syncValue,
                        GetType().Name)), commandFinalizer);
            }

            lock (_dataDictionary)
            {
                // The timed-out group is discarded whether or not the subclass recovered it.
                _dataDictionary.RemoveIfPresent(syncValue);
            }
        }

        /// <summary>
        /// Adds or replaces the event in its sync value's group and checks whether the group is
        /// complete. If it is, FinalizeParse is called outside the lock and the method returns
        /// true.
        /// </summary>
        private bool AddHandlerData(SynchronizableHandlerEventArgs e)
        {
            List<SynchronizableHandlerEventArgs> dataList;
            bool areAllSynchronized;

            lock (_dataDictionary)
            {
                if (!_dataDictionary.ContainsKey(e.SyncValue))
                {
                    dataList = new List<SynchronizableHandlerEventArgs> {e};
                    _dataDictionary.Add(e.SyncValue, dataList);
                }
                else
                {
                    dataList = _dataDictionary[e.SyncValue];

                    SynchronizableHandlerEventArgs detectedEvent = null;

                    // If an equal entry is cached and its Data differs, the new event replaces it
                    // with a warning. With equal Data the list is left unchanged.
                    foreach (SynchronizableHandlerEventArgs cachedEvent in dataList)
                    {
                        if (!cachedEvent.Equals(e)) continue;

                        detectedEvent = cachedEvent;
                        break;
                    }

                    if (detectedEvent != null)
                    {
                        if (!detectedEvent.Data.Equals(e.Data))
                        {
                            Module.Logger.WarnFormatted(
                                "{0} already had data for sync value {1}. Data changed and sync value did not. {2} -> {3}"
                                , GetType().Name, e.SyncValue, detectedEvent.Data, e.Data);

                            dataList.Remove(detectedEvent);
                            dataList.Add(e);
                        }
                    }
                    else
                    {
                        dataList.Add(e);
                    }
                }

                // Every entry in this list already has this sync value, so the filter counts the
                // whole group. For example, with one dependency the group completes at 2 entries.
                areAllSynchronized = dataList.Count(s => s.SyncValue == e.SyncValue) == _dependencies.Length + 1;

                if (areAllSynchronized)
                {
                    // we got all the data, so dispose of the watchdog if we started one
                    if (_watchDog != null)
                    {
                        Module.Logger.DebugFormatted("Disposing watchdog for {0}", GetType().Name);
                        _watchDog.Dispose();
                        _watchDog = null;
                    }

                    // and clear the stale sync value
                    _dataDictionary.RemoveIfPresent(e.SyncValue - 1);
                }
            }

            // FinalizeParse runs after the lock is released, on a new filtered list rather than
            // the cached one.
            if (areAllSynchronized)
            {
                FinalizeParse(dataList.Where(s => s.SyncValue == e.SyncValue).ToList());
                return true;
            }

            return false;
        }

        /// <summary>
        /// Matches the exact runtime type, not subclasses. First throws InvalidOperationException
        /// when no entry has that type.
        /// </summary>
        protected T1 GetData<T1>(IEnumerable<SynchronizableHandlerEventArgs> existingData)
        {
            return (T1) existingData.First(d => d.Data.GetType() == typeof (T1)).Data;
        }

        /// <summary>
        /// Returns false for a null sequence, which is what OnWatchdogTimeout passes when no data
        /// was cached.
        /// </summary>
        protected bool HasData<T1>(IEnumerable<SynchronizableHandlerEventArgs> existingData)
        {
            if (existingData == null)
            {
                return false;
            }

            return existingData.FirstOrDefault(d => d.Data.GetType() == typeof (T1)) != null;
        }

        /// <summary>
        /// Return true if the partial data was dealt with. Returning false makes the caller report
        /// a timeout error through HandleError.
        /// </summary>
        protected abstract bool OnWatchdogTimeout(int syncValue, IModuleCommandFinalizer commandFinalizer,
            List<SynchronizableHandlerEventArgs> partialData);

        /// <summary>
        /// Supplies this handler's own parsed data, including its SynchronizationValue.
        /// </summary>
        protected abstract bool Parse(bool unsolicited, CanData data, IModuleCommandFinalizer commandFinalizer,
            out ISynchronizationHandlerData parsedData);

        /// <summary>
        /// Receives exactly one entry per handler, all with the same sync value.
        /// </summary>
        protected abstract void FinalizeParse(List<SynchronizableHandlerEventArgs> existingData);
    }
}
