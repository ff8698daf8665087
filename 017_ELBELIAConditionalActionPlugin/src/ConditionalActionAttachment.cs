/*
 * Runs user-defined conditional action statements at chosen points of a plot collection, and holds
 * the collector back through a set of lock flags while those statements run. Statements are loaded
 * lazily from JSON files in a Conditions folder under the configuration root, kept sorted by name,
 * and saved, copied or deleted through the same folder. The pre/post plot and cycle hooks, Enter
 * presses and each incoming grain gage record pick the active statements whose EvaluationPoint
 * matches, run them, and add or remove CycleLock flags in LockAsserted. Every change to
 * LockAsserted raises LockAssertionChanged. Three reset events order the data handlers: cycle
 * handling waits for sub-sample actions, and plot handling waits for cycle actions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ELBELIA.Alta;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.ConditionalActionPlugin.Properties;
using ELBELIA.Devices;
using ELBELIA.Devices.Actuators;
using ELBELIA.Devices.Scripting;
using ELBELIA.Plugins;
using Mvvm.Overlay.Notification;
using Newtonsoft.Json;

namespace ELBELIA.ConditionalActionPlugin
{
    public partial class ConditionalActionAttachment : ScriptedDevice, IGrainGageAttachment, IPlotCollectorAttachment
    {
        /// <summary>
        /// Used as the script runner name, as Name, and as the base name of the plugin image file.
        /// </summary>
        public static readonly string DeviceName = @"ConditionalActionPlugin";
        /// <summary>
        /// Used both to filter the files that are loaded and to build the file name of each saved
        /// statement.
        /// </summary>
        public const string ConditionalActionFileExtension = ".json";
        public const string ConditionalActionsFolderName = @"Conditions";
        public const string ScriptsFolderName = @"Scripts";

        /// <summary>
        /// These start signaled so the first WaitOne in a data handler does not block before any
        /// handler has run. A handler resets its event while its statements run and sets it
        /// afterwards.
        /// </summary>
        private readonly ManualResetEvent _subSampleActionsCompleteEvent = new ManualResetEvent(true);
        private readonly ManualResetEvent _cycleActionsCompleteEvent = new ManualResetEvent(true);
        private readonly ManualResetEvent _plotActionsCompleteEvent = new ManualResetEvent(true);

        /// <summary>
        /// Each lock keeps one kind of data handler (sub-cycle, cycle or plot) from running on two
        /// threads at once.
        /// </summary>
        private readonly object _subSampleLock = new object();
        private readonly object _cycleLock = new object();
        private readonly object _plotLock = new object();
        private string _imagePath;
        /// <summary>
        /// Stays null until ConditionalActions is first read or
        /// LoadExistingConditionalActionsFromDisk is called.
        /// </summary>
        private List<ConditionalActionStatement> _conditionalActions;
        /// <summary>
        /// Backing field for LockAsserted. Assign through the property so that each change is
        /// logged and raised.
        /// </summary>
        private CycleLock _lockAsserted;

        public ConditionalActionAttachment(PluginConfiguration configuration, IDeviceLogger logger) : base(new DeviceScriptRunner(DeviceName), logger)
        {
            PluginConfiguration = configuration;
        }

        /// <summary>
        /// Replaces the in-memory list with the statements read from disk. If the folder is
        /// missing, it is created and the list becomes empty. A file that fails to deserialize is
        /// logged, shown as a warning toast and skipped, and the remaining files still load.
        /// </summary>
        public void LoadExistingConditionalActionsFromDisk()
        {
            var conditionalActionsDir = Path.Combine(PluginConfiguration.ConfigurationRoot, ConditionalActionsFolderName);
            if (!Directory.Exists(conditionalActionsDir))
            {
                Logger.InfoFormatted("Conditional actions directory does not exist at {0}", conditionalActionsDir);
                Directory.CreateDirectory(conditionalActionsDir);
                _conditionalActions = new List<ConditionalActionStatement>();
                return;
            }
            var files = Directory.GetFiles(conditionalActionsDir, "*" + ConditionalActionFileExtension);

            _conditionalActions = new List<ConditionalActionStatement>();
            foreach (var file in files)
            {
                try
                {
                    Logger.DebugFormatted("Loading condition: {0}", file);
                    _conditionalActions.Add(ConditionalActionStatement.DeserializeFile(file));
                }
                catch (Exception e)
                {
                    Logger.Error(e.Message, e);
                    ToastNotification.SendWarning(string.Format(Resources.FailedToLoadConditionFile_0_1_, file, e.Message), Resources.File_Load_Error);
                }
            }
            // Sorts by name without case, using the current culture, so for example "beta" and
            // "Alpha" end up as "Alpha", "beta".
            _conditionalActions.Sort((statement1, statement2) => string.Compare(statement1.Name, statement2.Name, StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// Writes the statement to its file and puts a freshly deserialized copy of it in the list.
        /// The caller gets that copy back, and the object passed in keeps its original name.
        /// </summary>
        public ConditionalActionStatement Save(ConditionalActionStatement statement, bool createCopyIfExists = false)
        {
            var originalName = statement.Name;
            // With createCopyIfExists this call can rename the statement. The rename happens
            // before serialization, so the file content carries the new name.
            var filepath = GetStatementFilepath(statement, createCopyIfExists);
            var serializedStatement = statement.Serialize();
            var deserializedStatement = ConditionalActionStatement.Deserialize(serializedStatement);
            // Example: saving "Gate" as a copy while Gate.json exists renames it to "Gate" plus
            // the copy suffix. requiresNewName becomes true, so the existing "Gate" entry stays
            // and the copy is added beside it.
            var requiresNewName = statement.Name != originalName;
            statement.Name = originalName;
            File.WriteAllText(filepath, serializedStatement);

            var matchingAction = ConditionalActions.FirstOrDefault(existingAction => existingAction.Name == statement.Name);
            if (matchingAction != null)
            {
                // On a plain save, the entry with the same name is dropped so the fresh instance
                // replaces it. On a copy, the original entry is kept.
                if (!requiresNewName)
                {
                    _conditionalActions.Remove(matchingAction);
                }
            }
            // Added instances go at the end of the list, so it is not re-sorted until the next
            // load from disk.
            if (!_conditionalActions.Contains(deserializedStatement))
            {
                _conditionalActions.Add(deserializedStatement);
            }
            return deserializedStatement;
        }

        /// <summary>
        /// Builds the file path from the statement name, creating the folder if it is missing;
        /// Delete also goes through this. When copying onto an existing file, it steps through
        /// suffixed names until a free file is found, then writes that name into statement.Name.
        /// </summary>
        private string GetStatementFilepath(ConditionalActionStatement statement, bool createCopyIfExists = false)
        {
            var conditionalActionsDir = Path.Combine(PluginConfiguration.ConfigurationRoot, ConditionalActionsFolderName);
            if (!Directory.Exists(conditionalActionsDir))
            {
                Logger.InfoFormatted("Conditional actions directory does not exist at {0}. Creating to save new statement {1}", conditionalActionsDir, statement.Name);
                Directory.CreateDirectory(conditionalActionsDir);
            }
            var filepath = Path.Combine(conditionalActionsDir, statement.Name + ConditionalActionFileExtension);
            if (createCopyIfExists && File.Exists(filepath))
            {
                var count = 1;
                var name = statement.Name;
                // The first pass always runs, because the base file is known to exist at this
                // point. Example: if "Gate" and the first copy name both exist, count 1 is taken,
                // count 2 is free, and the result is "Gate - <Resources.Copy> (2)".
                while (File.Exists(filepath))
                {
                    name = statement.Name + GetCopyString(count);
                    filepath = Path.Combine(conditionalActionsDir, name + ConditionalActionFileExtension);
                    count++;
                }
                statement.Name = name;
            }
            return filepath;
        }

        /// <summary>
        /// Count 1 gives " - " plus Resources.Copy. Higher counts add the number in parentheses.
        /// </summary>
        private string GetCopyString(int count)
        {
            if (count == 1)
            {
                return $" - {Resources.Copy}";
            }
            return $" - {Resources.Copy} ({count})";
        }

        /// <summary>
        /// Removes the file and then the list entry. A missing file or a missing entry only logs a
        /// warning. List removal uses the list's equality for statements, so pass an instance taken
        /// from ConditionalActions or returned by Save.
        /// </summary>
        public void Delete(ConditionalActionStatement statement)
        {
            var filepath = GetStatementFilepath(statement, false);
            if (File.Exists(filepath))
            {
                Logger.InfoFormatted("Deleting conditional action statement {0}", statement.Name);
                File.Delete(filepath);
            }
            else
            {
                Logger.WarnFormatted("Failed to find a filepath for {0}", statement.Name);
            }

            if (!_conditionalActions.Remove(statement))
            {
                Logger.WarnFormatted("Failed to find an existing statement matching '{0}' to delete", statement.Name);
            }
        }

        /// <summary>
        /// Always saves under a new suffixed name when a file with the current name exists, and
        /// returns the new list instance.
        /// </summary>
        public ConditionalActionStatement Copy(ConditionalActionStatement statement)
        {
            return Save(statement, true);
        }

        public override string Name => DeviceName;

        public override string DisplayName => Resources.Conditional_Action_Plugin;

        /// <summary>
        /// Looks in the plugin root first, then in the first resource root that contains the image.
        /// A found path is cached. If none is found the value stays null, and the search runs again
        /// on the next read.
        /// </summary>
        public override string ImagePath
        {
            get
            {
                if (_imagePath == null)
                {
                    var imageName = DeviceName + @".png";
                    var pathPluginImage = Path.Combine(PluginConfiguration.PluginRoot, imageName);
                    if (File.Exists(pathPluginImage))
                    {
                        _imagePath = pathPluginImage;
                    }
                    else
                    {
                        _imagePath = PluginConfiguration.ResourceRoots.Select(dir => Path.Combine(dir, imageName)).FirstOrDefault(File.Exists);
                    }
                }
                return _imagePath;
            }
        }

        public PluginConfiguration PluginConfiguration { get; }

        public DataPosition DataPosition { get; set; }

        public IdentifierConfiguration Identifiers { get; set; }
        
        /// <summary>
        /// Clears every lock flag, then initializes each active statement with this device. If any
        /// active statement evaluates at plot start or cycle start, StartPlot or StartCycle is
        /// asserted, so those locks are in place before the first hook runs. Each assignment can
        /// raise LockAssertionChanged.
        /// </summary>
        public void SetupForCollect()
        {
            bool hasPlotStart = false;
            bool hasCycleStart = false;
            LockAsserted = CycleLock.None;
            foreach (var conditionalAction in ActiveConditionalActions)
            {
                conditionalAction.Initialize(this);
                if (conditionalAction.EvaluationPoint == EvaluationPoint.OnPlotStart.Id)
                {
                    hasPlotStart = true;
                }
                if (conditionalAction.EvaluationPoint == EvaluationPoint.OnCycleStart.Id)
                {
                    hasCycleStart = true;
                }
            }
            if (hasPlotStart)
            {
                LockAsserted |= CycleLock.StartPlot;
            }
            if (hasCycleStart)
            {
                LockAsserted |= CycleLock.StartCycle;
            }


        }
        

        /// <summary>
        /// Collection toggles on the collector then re-run setup or clear the locks through
        /// OnCollectionEnabledChanged.
        /// </summary>
        public void AttachToCollector(IPlotCollector collector)
        {
            AttachedParent = collector;
            AttachedParent.CollectionEnabledChanged += OnCollectionEnabledChanged;
        }

        /// <summary>
        /// Disabling collection drops all locks. Enabling it re-initializes the statements and
        /// re-derives the start locks.
        /// </summary>
        private void OnCollectionEnabledChanged(object sender, CollectionEnabledChangedArgs e)
        {
            if (!e.NewValue)
            {
                LockAsserted = CycleLock.None;
            }
            else
            {
                SetupForCollect();
            }
        }

        public void CompleteCycle(int observer, int cycle, int completedCycles, bool flush)
        {
        }

        public void CompletePlot(int observer, int currentCycle, int completedCycles)
        {
        }

        /// <summary>
        /// Unsubscribes from the stored AttachedParent, not from the collector argument, and clears
        /// the locks even when nothing was attached.
        /// </summary>
        public void DetachFromCollector(IPlotCollector collector)
        {
            Logger.Info(@"Detaching conditional action plugin");
            LockAsserted = CycleLock.None;
            if (AttachedParent != null)
            {
                AttachedParent.CollectionEnabledChanged -= OnCollectionEnabledChanged;
                AttachedParent = null;
            }
        }

        /// <summary>
        /// Dereferences AttachedParent, so this requires a prior AttachToCollector. Statements are
        /// run with observer -1 and with the cycle recorded by the last PreCycleHook. For example,
        /// if the last PreCycleHook saw cycle 4, each statement runs as Run(this, -1, 4, 3, false).
        /// </summary>
        public void HandleEnterPress()
        {
            if (!AttachedParent.CollectionEnabled)
            {
                Logger.Debug(@"HandleEnterPress not evaluated do to collection not enabled.");
                return;
            }
            foreach (var statement in ActiveConditionalActions)
            {
                if (statement.EvaluationPoint == EvaluationPoint.OnEnterPress.Id)
                {
                    statement.Run(this, -1, LastCycleCount, LastCycleCount - 1, false);
                }
            }

        }

        /// <summary>
        /// Runs the after-cycle statements. If any cycle-start statement exists, it puts back the
        /// StartCycle lock that PreCycleHook removed when the cycle began.
        /// </summary>
        public void PostCycleHook(int observer, int cycle, int completedCycles, bool flush)
        {
            if (!AttachedParent.CollectionEnabled)
            {
                Logger.Debug(@"PostCycleHook not evaluated do to collection not enabled.");
                return;
            }
            bool hasCycleStartCondition = false;
            foreach (var statement in ActiveConditionalActions)
            {
                if (statement.EvaluationPoint == EvaluationPoint.OnCycleStart.Id)
                {
                    hasCycleStartCondition = true;
                }
                if (statement.EvaluationPoint == EvaluationPoint.AfterCycleCompletes.Id)
                {
                    statement.Run(this, observer, cycle, completedCycles, flush);
                }
            }
            if (hasCycleStartCondition)
            {
                if (!LockAsserted.HasFlag(CycleLock.StartCycle))
                {
                    Logger.Debug(@"Re-asserting cycle start lock since start conditions are present");
                    LockAsserted |= CycleLock.StartCycle;
                }
            }
        }

        /// <summary>
        /// Being async void, this returns to its caller at the first await. The StartCycle removal
        /// at the end can therefore happen after the hook has returned.
        /// </summary>
        public async void PostPlotHook(int observer, int currentCycle, int completedCycles)
        {
            if (!AttachedParent.CollectionEnabled)
            {
                Logger.Debug(@"PostPlotHook not evaluated do to collection not enabled.");
                return;
            }
            var hasPlotStartCondition = false;
            var hasCycleStartCondition = false;
            var tasks = new List<Task>();
            foreach (var statement in ActiveConditionalActions)
            {
                // Run may return null or an already completed task. Only pending tasks are
                // collected to be awaited.
                if (statement.EvaluationPoint == EvaluationPoint.AfterPlotCompletes.Id)
                {
                    var task = statement.Run(this, observer, currentCycle, completedCycles, false);
                    if (task != null && !task.IsCompleted)
                    {
                        tasks.Add(task);
                    }
                }
                if (statement.EvaluationPoint == EvaluationPoint.OnPlotStart.Id)
                {
                    hasPlotStartCondition = true;
                }
                if (statement.EvaluationPoint == EvaluationPoint.OnCycleStart.Id)
                {
                    hasCycleStartCondition = true;
                }
            }

            // StartPlot is kept asserted only while some active statement evaluates at plot start.
            // Otherwise it is cleared here.
            if (!hasPlotStartCondition)
            {
                LockAsserted &= ~CycleLock.StartPlot;
            }
            else if (!LockAsserted.HasFlag(CycleLock.StartPlot))
            {
                Logger.Debug(
                    $"Re-asserting plot start lock when cycle {currentCycle} observer {observer} completed because a plot start evaluation point exists");
                LockAsserted |= CycleLock.StartPlot;
            }

            // Pending post-plot tasks are waited on only while StartCycle is held. That way the
            // cycle start lock is released only after those actions finish.
            if (LockAsserted.HasFlag(CycleLock.StartCycle))
            {
                if (tasks.Count > 0)
                {
                    // WaitAll runs on a pool thread, so the thread that called the hook is not
                    // blocked.
                    await Task.Run(() => { Task.WaitAll(tasks.ToArray()); });
                }
                if (!hasCycleStartCondition)
                {
                    Logger.Debug(@"Removing cycle start lock after post plot tasks completed and no start condition was present");
                    LockAsserted &= ~CycleLock.StartCycle;
                }
            }
        }

        public void PostScriptHook(int observer, CycleScriptType scriptType, DeviceScriptStatus scriptStatus, int errorCode, Exception exception)
        {
        }

        /// <summary>
        /// Records the cycle for HandleEnterPress and runs the cycle-start statements. EvacDelay is
        /// asserted when a before-cycle statement exists, or when a before-plot statement exists on
        /// a flush cycle. It stays held until the cycle or plot data handler runs those statements
        /// and clears it.
        /// </summary>
        public void PreCycleHook(int observer, int cycle, int completedCycles, bool flush)
        {
            if (!AttachedParent.CollectionEnabled)
            {
                Logger.Debug(@"PreCycleHook not evaluated do to collection not enabled.");
                return;
            }
            LastCycleCount = cycle;
            foreach (var statement in ActiveConditionalActions)
            {
                if (statement.EvaluationPoint == EvaluationPoint.OnCycleStart.Id)
                {
                    statement.Run(this, observer, cycle, completedCycles, flush);
                }
                if (statement.EvaluationPoint == EvaluationPoint.BeforeCycleCompletes.Id || (flush && statement.EvaluationPoint == EvaluationPoint.BeforePlotCompletes.Id))
                {
                    Logger.DebugFormatted("A conditional action ({0}) exists with evaluation point {1} so lock will be asserted",
                        statement.Name, statement.EvaluationPoint);
                    LockAsserted |= CycleLock.EvacDelay;
                }
            }
            // The cycle has started, so the start lock is released. PostCycleHook or the cycle
            // data handler assert it again when needed.
            if (LockAsserted.HasFlag(CycleLock.StartCycle))
            {
                LockAsserted &= ~CycleLock.StartCycle;
            }
        }

        /// <summary>
        /// Written only by PreCycleHook, so it is 0 until the first cycle begins.
        /// </summary>
        public int LastCycleCount { get; private set; }

        /// <summary>
        /// Runs the plot-start statements and pre-asserts the delay locks that the data handlers
        /// later release. A before-cycle statement adds EvacDelay, a before-sub-cycle statement
        /// adds SubSampleDelay, and a cycle-start statement adds StartCycle. The plot has now
        /// begun, so StartPlot is dropped at the end.
        /// </summary>
        public void PrePlotHook(int observer, int currentCycle, int cyclesCompleted)
        {
            if (!AttachedParent.CollectionEnabled)
            {
                Logger.Debug(@"PrePlotHook not evaluated do to collection not enabled.");
                return;
            }
            foreach (var statement in ActiveConditionalActions)
            {
                if (Equals(statement.EvaluationPoint, EvaluationPoint.OnPlotStart.Id))
                {
                    statement.Run(this, observer, currentCycle, cyclesCompleted, false);
                }
                if (Equals(statement.EvaluationPoint, EvaluationPoint.BeforeCycleCompletes.Id))
                {
                    LockAsserted |= CycleLock.EvacDelay;
                    Logger.DebugFormatted("A conditional action ({0}) exists with evaluation point {1} so lock {2} will be asserted",
                        statement.Name, statement.EvaluationPoint, LockAsserted);
                }
                else if (Equals(statement.EvaluationPoint, EvaluationPoint.BeforeSubCycleCompletes.Id))
                {
                    LockAsserted |= CycleLock.SubSampleDelay;
                    Logger.DebugFormatted("A conditional action ({0}) exists with evaluation point {1} so lock {2} will be asserted",
                        statement.Name, statement.EvaluationPoint, LockAsserted);
                }
                else if (Equals(statement.EvaluationPoint, EvaluationPoint.OnCycleStart.Id))
                {
                    LockAsserted |= CycleLock.StartCycle;
                    Logger.DebugFormatted("A conditional action ({0}) exists with evaluation point {1} so lock {2} will be asserted",
                        statement.Name, statement.EvaluationPoint, LockAsserted);
                }
            }

            if (LockAsserted.HasFlag(CycleLock.StartPlot))
            {
                Logger.Debug(@"Removing plot start lock");
                LockAsserted &= ~CycleLock.StartPlot;
            }
        }

        /// <summary>
        /// Only checks that collection is enabled; no statements are evaluated at this point.
        /// </summary>
        public void PreScriptHook(int observer, CycleScriptType scriptType)
        {
            if (!AttachedParent.CollectionEnabled)
            {
                Logger.Debug(@"PreScriptHook not evaluated do to collection not enabled.");
                return;
            }
        }

        /// <summary>
        /// These three are overwritten by every cycle and sub-cycle record, including with null
        /// when the record carries no value.
        /// </summary>
        public double? LastWeightRetrieved { get; private set; }

        public double? LastMoistureRetrieved { get; private set; }

        public double? LastTestWeightRetrieved { get; private set; }

        /// <summary>
        /// These three are set from plot summaries, with missing values passed in as 0, so they are
        /// non-null after the first summary.
        /// </summary>
        public double? LastWeightTotal { get; private set; }
        public double? LastMoistureAverage { get; private set; }
        public double? LastTestWeightAverage { get; private set; }


        /// <summary>
        /// Blocks first until any running sub-sample actions finish, so sub-cycle statements always
        /// complete before cycle statements start.
        /// </summary>
        private void InvalidateCycleDataRetrieved(int observer, int currentCycle, bool isFlush)
        {
            _subSampleActionsCompleteEvent.WaitOne();
            Logger.Debug($@"Conditional Action Cycle Data Received Obs: {observer} currentcycle:{currentCycle} Flush:{isFlush}.");
            lock (_cycleLock)
            {
                // Reset inside the lock, so OnPlotDataRetrieved waits while these statements run.
                _cycleActionsCompleteEvent.Reset();
                var preWaiting = false;
                var hasCyclesStartCondition = false;
                var hasPlotStartCondition = false;
                var hasAfterCycleCondition = false;
                var hasCycleOrPlotEndCondition = false;
                // Statements are evaluated when the parent is not an HMGrainGage, or when it
                // reports that all cycle data has been retrieved. The completion event is set in
                // either case.
                if (!(AttachedParent is HMGrainGage grainGage) || grainGage.HasRetrievedAllCycleData())
                {
                    foreach (var statement in ActiveConditionalActions)
                    {
                        if (Equals(statement.EvaluationPoint, EvaluationPoint.BeforeCycleCompletes.Id))
                        {
                            if (statement.IsActive)
                            {
                                // The completed-cycle count is passed as currentCycle - 1. The
                                // plot handler passes currentCycle instead.
                                statement.Run(this, observer, currentCycle, currentCycle - 1, isFlush);
                                hasCycleOrPlotEndCondition = true;
                            }
                            else
                            {
                                Logger.DebugFormatted("Action {0} will not be run because it is not active", statement.Name);
                            }
                        }
                        else if (Equals(statement.EvaluationPoint, EvaluationPoint.AfterCycleCompletes.Id))
                        {
                            hasCyclesStartCondition = true;
                            hasAfterCycleCondition = true;
                        }
                        else if (Equals(statement.EvaluationPoint, EvaluationPoint.BeforePlotCompletes.Id))
                        {
                            preWaiting = true;
                        }
                        else if (Equals(statement.EvaluationPoint, EvaluationPoint.OnCycleStart.Id))
                        {
                            hasCyclesStartCondition = true;
                        }
                        else if (Equals(statement.EvaluationPoint, EvaluationPoint.OnPlotStart.Id))
                        {
                            hasPlotStartCondition = true;
                        }
                    }
                    // Example: on a flush cycle with both a before-cycle and a before-plot
                    // statement, the before-cycle statement runs here but EvacDelay is kept.
                    // OnPlotDataRetrieved clears it after the plot statement runs.
                    if (preWaiting && hasCycleOrPlotEndCondition && isFlush)
                    {
                        hasCycleOrPlotEndCondition = false;
                        Logger.InfoFormatted("Cycle evac lock will not be removed because there are also active plot evaluations pending");
                    }
                    if (hasCyclesStartCondition)
                    {
                        LockAsserted |= CycleLock.StartCycle;
                    }

                    if (hasAfterCycleCondition)
                    {
                        LockAsserted |= CycleLock.StartPlot;
                    }

                    // With more than one observer, StartPlot is asserted only for observer 1 on
                    // cycle 1. For example, with 2 observers, observer 1 on cycle 1 locks, while
                    // observer 2 only logs.
                    if (hasPlotStartCondition && AttachedParent.TotalObservers > 1 && observer == 1 && currentCycle == 1)
                    {
                        Logger.Debug(@"Asserting plot start lock after cycle data retrieved do to existance of plot start conditional action.");
                        LockAsserted |= CycleLock.StartPlot;
                    }
                    else if (hasPlotStartCondition && AttachedParent.TotalObservers > 1)
                    {
                        Logger.Debug($"Not Locking because, hasPlotStart:{hasPlotStartCondition} TObs: {AttachedParent.TotalObservers} Obs:{observer} currentCycle:{currentCycle}.");
                    }

                }
                // The event is set before EvacDelay is released, so a waiting plot handler can
                // proceed while this handler finishes the release.
                _cycleActionsCompleteEvent.Set();
                if (hasCycleOrPlotEndCondition)
                {
                    LockAsserted &= ~CycleLock.EvacDelay;
                }
            }
            
        }
        /// <summary>
        /// The reset comes before taking the lock, so a cycle handler already blocks while this
        /// call is still waiting to enter.
        /// </summary>
        private void InvalidateSubCycleDataRetrieved(int observer, int currentCycle, bool isFlush)
        {
            _subSampleActionsCompleteEvent.Reset();
            lock (_subSampleLock)
            {
                var hasSubEndCondition = false;
                // Unlike the other handlers, this walks every statement and checks IsActive
                // itself, so skipped inactive statements are logged.
                foreach (var statement in ConditionalActions)
                {
                    if (Equals(statement.EvaluationPoint, EvaluationPoint.BeforeSubCycleCompletes.Id))
                    {
                        if (statement.IsActive)
                        {
                            statement.Run(this, observer, currentCycle, currentCycle - 1, isFlush);
                            hasSubEndCondition = true;
                        }
                        else
                        {
                            Logger.DebugFormatted("Action {0} will not be run because it is not active", statement.Name);
                        }
                    }
                }
                _subSampleActionsCompleteEvent.Set();
                // After the before-sub-cycle statements run, SubSampleDelay is released, and a
                // pool task asserts it again about 500 ms later, ready for the next sub-sample.
                if (hasSubEndCondition)
                {
                    LockAsserted &= ~CycleLock.SubSampleDelay;

                    Task.Run(() =>
                    {
                        Task.Delay(500).Wait();
                        LockAsserted |= CycleLock.SubSampleDelay;
                        Logger.Debug(@"Re-asserted the sub-cycle lock after previously releasig it");
                    });
                }
            }
        }

        /// <summary>
        /// Runs when a plot's summary arrives: keeps its totals and averages for the conditions,
        /// waits until cycle actions in progress finish, then runs the before-plot-completes
        /// actions and releases the evac lock they held.
        /// </summary>
        private void OnPlotDataRetrieved(double weightTotal, double moistureAverage, double testWeightAverage, int observer, int currentCycle)
        {
            LastWeightTotal = weightTotal;
            LastMoistureAverage = moistureAverage;
            LastTestWeightAverage = testWeightAverage;
            // Blocks until a running cycle handler has set its event, so cycle statements finish
            // before plot statements begin.
            _cycleActionsCompleteEvent.WaitOne();
            lock (_plotLock)
            {
                _plotActionsCompleteEvent.Reset();
                var hasPlotEndCondition = false;
                foreach (var statement in ActiveConditionalActions)
                {
                    if (Equals(statement.EvaluationPoint, EvaluationPoint.BeforePlotCompletes.Id))
                    {
                        // Passes currentCycle as both the cycle and the completed count, with
                        // flush true.
                        statement.Run(this, observer, currentCycle, currentCycle, true);
                        hasPlotEndCondition = true;
                    }
                }

                _plotActionsCompleteEvent.Set();
                if (hasPlotEndCondition)
                {
                    LockAsserted &= ~CycleLock.EvacDelay;
                }
            }
        }

        /// <summary>
        /// Routes each record by type. Plot summaries go to the plot handler without touching the
        /// per-record Last values. Cycle records go to the cycle handler, and every other type is
        /// treated as sub-cycle data. data.Count is passed on as the cycle number.
        /// </summary>
        public void OnDataRetrieved(GrainGageCycleData data)
        {
            if (!AttachedParent.CollectionEnabled)
            {
                Logger.Debug(@"OnDataRetrieved not evaluated do to collection not enabled.");
                return;
            }
            if (data.DataType == GrainGageDataType.PlotSummary)
            {
                Logger.Debug(@"Conditional action Received Plot Data");
                OnPlotDataRetrieved(
                    data.Weight ?? 0, 
                    data.Moisture ?? 0,
                    data.TestWeight ?? 0,
                    data.Observer,
                    data.Count);
                return;
            }
            LastWeightRetrieved = data.Weight;
            LastMoistureRetrieved = data.Moisture;
            LastTestWeightRetrieved = data.TestWeight;

            if (data.DataType == GrainGageDataType.Cycle)
            {
                Logger.Debug(@"Conditional action Received Cycle Data");
                InvalidateCycleDataRetrieved(data.Observer, data.Count, data.IsFlush);
            }
            else
            {
                Logger.Debug(@"Conditional action Received Sub-Cycle Data");
                InvalidateSubCycleDataRetrieved(data.Observer, data.Count, data.IsFlush);
            }
        }

        /// <summary>
        /// Scales with the number of loaded statements, active or not. For example, 3 statements
        /// give 15000 and an empty list gives 0.
        /// </summary>
        public int ScriptTimeoutExtension
        {
            get
            {
                if (ConditionalActions != null)
                {
                    return 5000 * ConditionalActions.Count;
                }
                return 5000;
            }
        }

        /// <summary>
        /// Logs and raises LockAssertionChanged only when the value actually changes. Setting a
        /// flag that is already present, or clearing one that is absent, does nothing.
        /// </summary>
        public CycleLock LockAsserted
        {
            get { return _lockAsserted;
            }
            set
            {
                if (value != _lockAsserted)
                {
                    var previously = _lockAsserted;
                    _lockAsserted = value;
                    Logger.InfoFormatted("Lock Asserted: {0}. Previously: {1}", value, previously);
                    RaiseLockAssertionChanged(value);
                }
            }
        }

        public event EventHandler<CycleLock> LockAssertionChanged;

        /// <summary>
        /// A deferred query, re-evaluated on each enumeration, so it reflects the current list and
        /// IsActive values and triggers the lazy load.
        /// </summary>
        public IEnumerable<ConditionalActionStatement> ActiveConditionalActions => ConditionalActions.Where(act => act.IsActive);
        public IReadOnlyList<ConditionalActionStatement> ConditionalActions
        {
            get
            {
                // This is done lazily because of the order in which encore tries to simultanously instantiate and use this plugin
                if (_conditionalActions == null)
                {
                    LoadExistingConditionalActionsFromDisk();
                }
                return _conditionalActions;
            }
        }
        public IPlotCollector AttachedParent { get; private set; }
        /// <summary>
        /// Returns the file paths under the Scripts folder as Directory.GetFiles gives them,
        /// prefixed with the folder path. Returns null, not an empty list, when the folder is
        /// missing.
        /// </summary>
        public IList<string> GetAvailableScriptNames()
        {
            var scriptDir = Path.Combine(PluginConfiguration.ConfigurationRoot, ScriptsFolderName);
            if (Directory.Exists(scriptDir))
            {
                return Directory.GetFiles(scriptDir);
            }
            else
            {
                Logger.WarnFormatted(@"Script directory {0} does not exist", scriptDir);
                return null;
            }
        }

        protected override bool EnableDevice()
        {
            return true;
        }

        /// <summary>
        /// When the parent provides actuators, each one is cast to IGateActuator, and a non-gate
        /// actuator makes the cast throw. Otherwise, including when detached, the fixed placeholder
        /// list is returned.
        /// </summary>
        public IList<IGateActuator> GetAvailableActuators()
        {
            var provider = AttachedParent as IActuatorProvider;
            if (provider != null)
            {
                return provider.Actuators.Cast<IGateActuator>().ToList();
            }
            return GetDefaultActuators();
        }

        /// <summary>
        /// A fixed set of 22 placeholder actuators, each name paired with the absolute number
        /// listed. Command calls on them do nothing.
        /// </summary>
        private IList<IGateActuator> GetDefaultActuators()
        {
            return new List<IGateActuator>
            {
                new DummyActuator(@"1.1")
                {
                    AbsoluteActuatorNumber = 17
                },
                new DummyActuator(@"1.2")
                {
                    AbsoluteActuatorNumber = 18
                },
                new DummyActuator(@"1.3")
                {
                    AbsoluteActuatorNumber = 19
                },
                new DummyActuator(@"1.4")
                {
                    AbsoluteActuatorNumber = 20
                },
                new DummyActuator(@"1.5")
                {
                    AbsoluteActuatorNumber = 21
                },
                new DummyActuator(@"1.6")
                {
                    AbsoluteActuatorNumber = 22
                },
                new DummyActuator(@"1.7")
                {
                    AbsoluteActuatorNumber = 23
                },
                new DummyActuator(@"1.8")
                {
                    AbsoluteActuatorNumber = 24
                },
                new DummyActuator(@"2.1")
                {
                    AbsoluteActuatorNumber = 33
                },
                new DummyActuator(@"2.2")
                {
                    AbsoluteActuatorNumber = 34
                },
                new DummyActuator(@"2.3")
                {
                    AbsoluteActuatorNumber = 35
                },
                new DummyActuator(@"2.4")
                {
                    AbsoluteActuatorNumber = 36
                },
                new DummyActuator(@"2.5")
                {
                    AbsoluteActuatorNumber = 37
                },
                new DummyActuator(@"2.6")
                {
                    AbsoluteActuatorNumber = 38
                },
                new DummyActuator(@"2.7")
                {
                    AbsoluteActuatorNumber = 39
                },
                new DummyActuator(@"2.8")
                {
                    AbsoluteActuatorNumber = 40
                },
                new DummyActuator(@"DSP1")
                {
                    AbsoluteActuatorNumber = 1
                },
                new DummyActuator(@"DSP2")
                {
                    AbsoluteActuatorNumber = 2
                },
                new DummyActuator(@"DSP3")
                {
                    AbsoluteActuatorNumber = 3
                },
                new DummyActuator(@"DSP4")
                {
                    AbsoluteActuatorNumber = 4
                },
                new DummyActuator(@"DSP5")
                {
                    AbsoluteActuatorNumber = 5
                },
                new DummyActuator(@"DSP6")
                {
                    AbsoluteActuatorNumber = 6
                }
            };
        }

        /// <summary>
        /// A blank name and a number of 0 each mean "not given", and when both are missing the
        /// result is null. Actuators are scanned in order, and the first one matching either the
        /// number or the name wins. For example, name "1.2" with number 17 returns "1.1" from the
        /// placeholder list, because it comes first and matches the number.
        /// </summary>
        public IGateActuator FindMatchingActuator(string actuatorByName, int actuatorByNumber)
        {
            if (string.IsNullOrWhiteSpace(actuatorByName) && actuatorByNumber == 0)
            {
                return null;
            }
            foreach (var actuator in GetAvailableActuators())
            {
                if (actuatorByNumber != 0 && actuator.AbsoluteActuatorNumber == actuatorByNumber)
                {
                    return actuator;
                }
                if (!string.IsNullOrWhiteSpace(actuatorByName) && actuator.Name == actuatorByName)
                {
                    return actuator;
                }
            }
            // When detached, an unmatched request yields a new placeholder with the requested name
            // and number, so the statement still has an actuator.
            if (AttachedParent == null)
            {
                Logger.DebugFormatted(@"Since we are disconnected we will assume '{0}' is a valid actuator name", actuatorByName);
                return new DummyActuator(actuatorByName) { AbsoluteActuatorNumber = actuatorByNumber };
            }
            else
            {
                Logger.WarnFormatted(@"Failed to find an actuator matching the name {0} or id {1}", actuatorByName, actuatorByNumber);
                return null;
            }
        }

        /// <summary>
        /// If DataPosition is not set, it is computed once from the navigator's current observer
        /// plot, blocking on the async lookup, and then reused on later calls. When Id1 is empty,
        /// id 1 falls back to "range,row"; for example, range 3 and row 7 give "3,7". Numbers other
        /// than 1 to 3 throw.
        /// </summary>
        public string GetIdValue(int idNumber)
        {
            if (DataPosition == null)
            {
                var identifierContext = PluginConfiguration.ApplicationServiceProvider.GetService<IIdentifierContext>();
                var storage = PluginConfiguration.ApplicationServiceProvider.GetService<IMapStorageAccess>();
                var navigator = PluginConfiguration.ApplicationServiceProvider.GetService<INavigator>();
                DataPosition =DataPositionHelper.GetDataPosition(navigator.CurrentObserverPlot.Range, navigator.CurrentObserverPlot.Row, storage, identifierContext, navigator).GetAwaiter().GetResult();
            }
            if (DataPosition == null)
            {
                return null;
            }
            if (DataPosition.Id1 == null && idNumber == 1)
            {
                return DataPosition.DisplayRange + "," + DataPosition.DisplayRow;
            }
            switch (idNumber)
            {
                case 1:
                    return DataPosition.Id1;
                case 2:
                    return DataPosition.Id2;
                case 3:
                    return DataPosition.Id3;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        protected virtual void RaiseLockAssertionChanged(CycleLock e)
        {
            LockAssertionChanged?.Invoke(this, e);
        }

        public void RaiseWarning(string message)
        {
            RaiseWarningOccurred(new WarningEventArgs(message));
        }

        /// <summary>
        /// Read once per instance from the ProductVersion of the executing assembly's file.
        /// </summary>
        public override string Version { get; } = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).ProductVersion;

        public class DummyActuator : IGateActuator
        {
            private readonly string _name;

            public DummyActuator(string name)
            {
                _name = name;
            }

            public event EventHandler<ActuatorStateChangedEventArgs> StateChanged;
            public IList<string> Categories => null;
            public bool ClosePending => false;
            public string CloseVerb => null;
            public bool IsClosed => false;
            public bool IsOpen => false;
            public string Name => _name;
            public bool OpenPending => false;
            public string OpenVerb => null;
            public ActuatorState State => ActuatorState.Unknown;

            public IDeviceCommandResult Close(DeviceCommandCallback callback)
            {
                return null;
            }

            public IDeviceCommandResult Cycle(DeviceCommandCallback callback)
            {
                return null;
            }

            public IDeviceCommandResult Open(DeviceCommandCallback callback)
            {
                return null;
            }

            public void ResetPending()
            {
            }

            public int ModuleNumber { get; set; }
            public int AbsoluteActuatorNumber { get; set; }
            public bool IsUnipolar { get; set; }
            public bool CloseLimitSwitchActive { get; }
            public int CloseTransitionTime { get; set; }
            public bool LimitSwitchOnClose { get; set; }
            public bool LimitSwitchOnOpen { get; set; }
            public bool OpenLimitSwitchActive { get; }
            public int OpenTransitionTime { get; }
            public int RelativeModuleActuatorNumber { get; }
            public int CycleTime { get; }
            public bool FailActuatorCommandsOnLimitSwitchTimeout { get; }
            public int? LastActuationTime { get; }
            public int OpenStateTime { get; }
            public event EventHandler CloseLimitSwitchChanged;
            public event EventHandler OpenLimitSwitchChanged;

            public IDeviceCommandResult Pulse(int drive, int end, int transitionTime, DeviceCommandCallback callback)
            {
                return null;
            }

            public event EventHandler<LimitSwitchTimedOutEventArgs> LimitSwitchTimedOut;
        }
    }
}
