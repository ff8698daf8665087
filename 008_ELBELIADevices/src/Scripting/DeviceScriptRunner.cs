/*
 * Runs a device's Python scripts on an IronPython engine that the runner owns. Cycle scripts are
 * stored under a type and observer number, device scripts under a type, and both are loaded as
 * text before they are queued by key; custom scripts are queued as text directly. One background
 * worker thread drains queued jobs in order. It starts on the first enqueue and ends when the
 * queue empties. RunScript and RunDeviceScript run a job on the caller's thread through the same
 * Run path. Cycle and device jobs raise a starting event, and every job raises a completed event
 * with its status and error, on whichever thread ran it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using IronPython.Hosting;
using Microsoft.Scripting;
using Microsoft.Scripting.Hosting;

namespace ELBELIA.Devices.Scripting
{
    /// <summary>
    /// Loads and runs the Python scripts of a device.
    /// </summary>
    public interface IDeviceScriptRunner : IDisposable
    {
        event EventHandler<ScriptCompletedEventArgs> CustomScriptCompleted;

        event EventHandler<CycleScriptCompletedEventArgs> CycleScriptCompleted;

        event EventHandler<CycleScriptStartingEventArgs> CycleScriptStarting;

        event EventHandler<DeviceScriptCompletedEventArgs> DeviceScriptCompleted;

        event EventHandler<DeviceScriptStartingEventArgs> DeviceScriptStarting;

        bool HasRunningScript { get; }

        IScriptHeader Header { get; }

        IList<string> ModulePaths { get; }

        IList<ScriptVariable> Variables { get; }

        /// <summary>
        /// Custom scripts need no loading; their text is queued as given.
        /// </summary>
        void QueueCustomScript(string script, params ScriptVariable[] scriptVariables);

        void QueueCustomScriptFromFile(string file, params ScriptVariable[] scriptVariables);

        void AddModulePath(string path);

        void AddVariable(ScriptVariable variable);

        /// <summary>
        /// A cycle script is identified by its type together with an observer number.
        /// </summary>
        bool HasCycleScript(CycleScriptType cycleScriptType, int observer);

        bool HasDeviceScript(DeviceScriptType deviceScriptType);

        bool HasRunningOrQueuedCycleScript(CycleScriptType cycleScriptType, int observer);

        bool HasRunningOrQueuedDeviceScript(DeviceScriptType deviceScriptType);

        void LoadAssembly(string assemblyName);

        void LoadAssembly(Assembly assembly);

        void LoadCycleScript(CycleScriptType cycleScriptType, int observer, string script);

        void LoadCycleScriptFromFile(CycleScriptType cycleScriptType, int observer, string file);

        void LoadDeviceScript(DeviceScriptType deviceScriptType, string script);

        void LoadDeviceScriptFromFile(DeviceScriptType deviceScriptType, string file);

        /// <summary>
        /// Queueing a cycle or device script uses the text previously loaded for that key.
        /// </summary>
        void QueueCycleScript(CycleScriptType cycleScriptType, int observer, params ScriptVariable[] scriptVariables);

        void QueueDeviceScript(DeviceScriptType deviceScriptType, params ScriptVariable[] scriptVariables);

        void Suspend();
    }

    /// <summary>
    /// Runs the cycle, device and custom scripts of a device over IronPython. Queued scripts run
    /// one after another on a background thread; each runs in a fresh scope holding the runner's
    /// variables and its own.
    /// </summary>
    public class DeviceScriptRunner : IDeviceScriptRunner
    {
        /// <summary>
        /// Guards every collection below plus _runningJob, _worker and _disposed; script execution
        /// itself happens outside it.
        /// </summary>
        private readonly object _lock = new object();
        private readonly ScriptEngine _engine;
        /// <summary>
        /// Loading the same type and observer again replaces the stored text.
        /// </summary>
        private readonly Dictionary<(CycleScriptType, int), string> _cycleScripts = new Dictionary<(CycleScriptType, int), string>();
        private readonly Dictionary<DeviceScriptType, string> _deviceScripts = new Dictionary<DeviceScriptType, string>();
        private readonly List<string> _modulePaths = new List<string>();
        private readonly List<ScriptVariable> _variables = new List<ScriptVariable>();
        private readonly Queue<ScriptJob> _queue = new Queue<ScriptJob>();
        /// <summary>
        /// When its text is not empty, it is prepended to every script before execution.
        /// </summary>
        private readonly ScriptHeader _header = new ScriptHeader();
        /// <summary>
        /// Set only while Run is inside a job, including synchronous runs; HasRunningScript and the
        /// running-or-queued checks read it.
        /// </summary>
        private ScriptJob _runningJob;
        /// <summary>
        /// Null whenever no thread is draining the queue.
        /// </summary>
        private Thread _worker;
        private bool _disposed;

        public DeviceScriptRunner(string name)
        {
            Name = name;
            // Each runner creates its own engine, so module paths and assemblies added here reach
            // only this runner's scripts.
            _engine = Python.CreateEngine();
        }

        public string Name { get; }

        public ScriptEngine Engine => _engine;

        public event EventHandler<ScriptCompletedEventArgs> CustomScriptCompleted;

        public event EventHandler<CycleScriptCompletedEventArgs> CycleScriptCompleted;

        public event EventHandler<CycleScriptStartingEventArgs> CycleScriptStarting;

        public event EventHandler<DeviceScriptCompletedEventArgs> DeviceScriptCompleted;

        public event EventHandler<DeviceScriptStartingEventArgs> DeviceScriptStarting;

        public IScriptHeader Header => _header;

        public bool HasRunningScript
        {
            get
            {
                lock (_lock)
                {
                    return _runningJob != null;
                }
            }
        }

        public IList<string> ModulePaths
        {
            get
            {
                lock (_lock)
                {
                    // Returns a copy taken under the lock. Changing the copy does not change the
                    // runner, and enumerating it cannot clash with concurrent adds.
                    return _modulePaths.ToList();
                }
            }
        }

        public IList<ScriptVariable> Variables
        {
            get
            {
                lock (_lock)
                {
                    return _variables.ToList();
                }
            }
        }

        #region Loading

        public void AddModulePath(string path)
        {
            lock (_lock)
            {
                // A duplicate path is ignored, so the engine gains each path once.
                if (_modulePaths.Contains(path))
                {
                    return;
                }

                _modulePaths.Add(path);
                // The engine's current search paths are extended rather than replaced, which keeps
                // its defaults; the new path is searched last.
                var searchPaths = _engine.GetSearchPaths().ToList();
                searchPaths.Add(path);
                _engine.SetSearchPaths(searchPaths);
            }
        }

        /// <summary>Adds a variable to every script; one of the same name is replaced.</summary>
        public void AddVariable(ScriptVariable variable)
        {
            lock (_lock)
            {
                // A later registration under the same name wins; for example, adding a second
                // "device" variable drops the first.
                _variables.RemoveAll(v => v.Name == variable.Name);
                _variables.Add(variable);
            }
        }

        public void LoadAssembly(string assemblyName)
        {
            LoadAssembly(Assembly.Load(assemblyName));
        }

        public void LoadAssembly(Assembly assembly)
        {
            // The assembly's namespaces become importable by every script that runs later on this
            // engine, including scripts already queued.
            _engine.Runtime.LoadAssembly(assembly);
        }

        public void LoadCycleScript(CycleScriptType cycleScriptType, int observer, string script)
        {
            lock (_lock)
            {
                // Jobs already queued keep the text they captured, so reloading affects only later
                // queue calls.
                _cycleScripts[(cycleScriptType, observer)] = script;
            }
        }

        public void LoadCycleScriptFromFile(CycleScriptType cycleScriptType, int observer, string file)
        {
            LoadCycleScript(cycleScriptType, observer, File.ReadAllText(file));
        }

        public void LoadDeviceScript(DeviceScriptType deviceScriptType, string script)
        {
            lock (_lock)
            {
                _deviceScripts[deviceScriptType] = script;
            }
        }

        public void LoadDeviceScriptFromFile(DeviceScriptType deviceScriptType, string file)
        {
            LoadDeviceScript(deviceScriptType, File.ReadAllText(file));
        }

        public bool HasCycleScript(CycleScriptType cycleScriptType, int observer)
        {
            lock (_lock)
            {
                return _cycleScripts.ContainsKey((cycleScriptType, observer));
            }
        }

        public bool HasDeviceScript(DeviceScriptType deviceScriptType)
        {
            lock (_lock)
            {
                return _deviceScripts.ContainsKey(deviceScriptType);
            }
        }

        #endregion

        #region Queuing and running

        public bool HasRunningOrQueuedCycleScript(CycleScriptType cycleScriptType, int observer)
        {
            lock (_lock)
            {
                // The running job is appended to the queue so that one pass checks both; it is
                // null when idle, hence the null test.
                return _queue.Concat(new[] { _runningJob }).Any(j => j != null && j.CycleScriptType == cycleScriptType && j.Observer == observer);
            }
        }

        public bool HasRunningOrQueuedCycleScript(CycleScriptType cycleScriptType)
        {
            lock (_lock)
            {
                // Matches a cycle job of this type for any observer.
                return _queue.Concat(new[] { _runningJob }).Any(j => j != null && j.CycleScriptType == cycleScriptType);
            }
        }

        public bool HasRunningOrQueuedDeviceScript(DeviceScriptType deviceScriptType)
        {
            lock (_lock)
            {
                // Cycle and custom jobs carry no device type, so only device jobs can match.
                return _queue.Concat(new[] { _runningJob }).Any(j => j != null && j.DeviceScriptType == deviceScriptType);
            }
        }

        /// <summary>Queues the cycle script of the observer; throws when none is loaded.</summary>
        public void QueueCycleScript(CycleScriptType cycleScriptType, int observer, params ScriptVariable[] scriptVariables)
        {
            string script;
            lock (_lock)
            {
                // The text is captured here, under the lock. The job runs this text even if the
                // script is reloaded before the worker reaches it.
                if (!_cycleScripts.TryGetValue((cycleScriptType, observer), out script))
                {
                    throw new InvalidOperationException(string.Format(Properties.Resource.NoCycleScriptLoaded, cycleScriptType, observer));
                }
            }

            Enqueue(new ScriptJob(script, scriptVariables) { CycleScriptType = cycleScriptType, Observer = observer });
        }

        public void QueueDeviceScript(DeviceScriptType deviceScriptType, params ScriptVariable[] scriptVariables)
        {
            string script;
            lock (_lock)
            {
                if (!_deviceScripts.TryGetValue(deviceScriptType, out script))
                {
                    throw new InvalidOperationException(string.Format(Properties.Resource.NoDeviceScriptLoaded, deviceScriptType));
                }
            }

            Enqueue(new ScriptJob(script, scriptVariables) { DeviceScriptType = deviceScriptType });
        }

        public void QueueCustomScript(string script, params ScriptVariable[] scriptVariables)
        {
            Enqueue(new ScriptJob(script, scriptVariables));
        }

        public void QueueCustomScriptFromFile(string file, params ScriptVariable[] scriptVariables)
        {
            QueueCustomScript(File.ReadAllText(file), scriptVariables);
        }

        /// <summary>
        /// Runs a device script on the calling thread. Returns the error it raised, or null when
        /// it completed (or none is loaded).
        /// </summary>
        public Exception RunDeviceScript(DeviceScriptType deviceScriptType, params ScriptVariable[] scriptVariables)
        {
            string script;
            lock (_lock)
            {
                if (!_deviceScripts.TryGetValue(deviceScriptType, out script))
                {
                    return null;
                }
            }

            // Going through Run makes the starting and completed events fire on the calling
            // thread, and HasRunningScript is true meanwhile, as for a queued job.
            var job = new ScriptJob(script, scriptVariables) { DeviceScriptType = deviceScriptType };
            Run(job);
            return job.Exception;
        }

        /// <summary>Runs a script on the calling thread; returns the error it raised, or null.</summary>
        public Exception RunScript(string script, params ScriptVariable[] scriptVariables)
        {
            var job = new ScriptJob(script, scriptVariables);
            Run(job);
            return job.Exception;
        }

        /// <summary>Drops the scripts still queued; a running script finishes.</summary>
        public void Suspend()
        {
            lock (_lock)
            {
                // Cleared jobs are discarded without any completed event.
                _queue.Clear();
            }
        }

        private void Enqueue(ScriptJob job)
        {
            lock (_lock)
            {
                // After Dispose nothing can be queued; the runner's name identifies it in the
                // exception.
                if (_disposed)
                {
                    throw new ObjectDisposedException(Name);
                }

                _queue.Enqueue(job);
                if (_worker == null)
                {
                    // The thread is a background thread, so a pending or running script does not
                    // keep the process alive at exit.
                    _worker = new Thread(ProcessQueue) { IsBackground = true, Name = "Scripts " + Name };
                    _worker.Start();
                }
            }
        }

        private void ProcessQueue()
        {
            while (true)
            {
                ScriptJob job;
                lock (_lock)
                {
                    // This check uses the same lock as Enqueue. Either Enqueue sees a live worker
                    // that will still dequeue its job, or it sees null and starts another, so no
                    // queued job is left without a thread.
                    if (_queue.Count == 0 || _disposed)
                    {
                        _worker = null;
                        return;
                    }

                    job = _queue.Dequeue();
                }

                // Run happens outside the lock, so other threads can queue, inspect or suspend
                // while a script executes.
                Run(job);
            }
        }

        private void Run(ScriptJob job)
        {
            lock (_lock)
            {
                // Recorded before the starting event, so handlers already see the job as running.
                _runningJob = job;
            }

            try
            {
                if (job.CycleScriptType.HasValue)
                {
                    CycleScriptStarting?.Invoke(this, new CycleScriptStartingEventArgs(job.CycleScriptType.Value, job.Observer));
                }
                else if (job.DeviceScriptType.HasValue)
                {
                    DeviceScriptStarting?.Invoke(this, new DeviceScriptStartingEventArgs(job.DeviceScriptType.Value));
                }

                Execute(job);
            }
            finally
            {
                // Cleared in finally, so a throwing starting handler still leaves the runner idle.
                lock (_lock)
                {
                    _runningJob = null;
                }
            }

            // Completed events come after _runningJob is cleared, so a handler sees
            // HasRunningScript false. A job with a cycle type raises only the cycle event, a
            // device job only the device event, and any other job the custom one.
            if (job.CycleScriptType.HasValue)
            {
                CycleScriptCompleted?.Invoke(this, new CycleScriptCompletedEventArgs(job.CycleScriptType.Value, job.Observer, job.Status, job.Exception));
            }
            else if (job.DeviceScriptType.HasValue)
            {
                DeviceScriptCompleted?.Invoke(this, new DeviceScriptCompletedEventArgs(job.DeviceScriptType.Value, job.Status, job.Exception));
            }
            else
            {
                CustomScriptCompleted?.Invoke(this, new ScriptCompletedEventArgs(job.Status, job.Exception));
            }
        }

        private void Execute(ScriptJob job)
        {
            try
            {
                // A fresh scope per job keeps variables defined by one script from reaching the
                // next.
                var scope = _engine.CreateScope();
                // Variables returns a copy, so the lock is not held while values are set. Runner
                // variables are set first and the job's after, so a job variable with the same
                // name overrides the runner's.
                foreach (var variable in Variables.Concat(job.Variables))
                {
                    scope.SetVariable(variable.Name, variable.Value);
                }

                var header = _header.ToString();
                // The header lines come before the script text, so line numbers in Python
                // tracebacks count them too.
                var text = string.IsNullOrEmpty(header) ? job.Script : header + Environment.NewLine + job.Script;
                _engine.CreateScriptSourceFromString(text, SourceCodeKind.Statements).Execute(scope);
                job.Status = DeviceScriptStatus.Completed;
            }
            catch (ThreadInterruptedException exception)
            {
                // Interrupting the executing thread ends the script as Aborted.
                job.Status = DeviceScriptStatus.Aborted;
                job.Exception = exception;
            }
            catch (DeviceScriptException exception)
            {
                // A DeviceScriptException raised by the script or by code it calls is kept
                // unchanged and marks the job as a UserError.
                job.Status = DeviceScriptStatus.UserError;
                job.Exception = exception;
            }
            catch (Exception exception)
            {
                job.Status = DeviceScriptStatus.Error;
                // Any other error is formatted by the engine into a Python-style traceback and
                // wrapped, so these failures reach callers as DeviceScriptException with the
                // original as inner exception.
                var details = _engine.GetService<ExceptionOperations>().FormatException(exception);
                job.Exception = new DeviceScriptException(details, exception);
            }
        }

        #endregion

        public void Dispose()
        {
            lock (_lock)
            {
                // A script already running finishes. The worker stops at its next check, and later
                // queue calls throw.
                _disposed = true;
                _queue.Clear();
            }
        }

        private sealed class ScriptJob
        {
            public ScriptJob(string script, ScriptVariable[] variables)
            {
                // An explicit null passed for a params argument arrives as null; both values are
                // normalized so Execute can concatenate and run without checks.
                Script = script ?? string.Empty;
                Variables = variables ?? Array.Empty<ScriptVariable>();
            }

            public string Script { get; }

            public ScriptVariable[] Variables { get; }

            public CycleScriptType? CycleScriptType { get; set; }

            public DeviceScriptType? DeviceScriptType { get; set; }

            /// <summary>
            /// Used only by cycle jobs; other jobs keep 0.
            /// </summary>
            public int Observer { get; set; }

            public DeviceScriptStatus Status { get; set; }

            public Exception Exception { get; set; }
        }
    }
}
