/*
 * Holds the shared script vocabulary: script kinds and how a run ended, named values passed to
 * scripts, the header lines run ahead of scripts, two exception types, and the event arguments for
 * script start and completion. ScriptHeader collects lines under a lock and runs them, joined into
 * one source, in a given scope on a Python engine wrapper. The event arguments carry a script type
 * (plus an observer number for cycle scripts), a status and an optional exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ELBELIA.Devices.Scripting
{
    /// <summary>Scripts run by a plot collector during a cycle.</summary>
    public enum CycleScriptType
    {
        Plot,
        Flush,
        Strip,
        Clear,
        CycleStart,
        CycleEnd,
        StripObserver,
        SemiCont,
        /// <summary>
        /// These aliases share the value of an earlier member; StripCollection, StripVerification
        /// and Action all equal Strip. Comparisons and switches cannot tell them apart, and which
        /// name ToString gives for such a value is not fixed.
        /// </summary>
        StripCollection = Strip,
        StripVerification = Strip,
        PlotCollection = Plot,
        FlushCollection = Flush,
        Collection = Plot,
        Action = Strip,
        WeightStabilizing = Flush
    }

    /// <summary>Scripts run by a device outside of cycles.</summary>
    public enum DeviceScriptType
    {
        Initialization,
        /// <summary>
        /// Initialize, Enable and OnInitializeVCG equal Initialization, so a switch cannot have
        /// separate cases for them; the same holds for every alias below.
        /// </summary>
        Initialize = Initialization,
        Enable = Initialization,
        OnInitializeVCG = Initialization,
        Tare,
        Calibration,
        Calibrate = Calibration,
        CollectionSetup,
        SetupForCollect = CollectionSetup,
        PreCollection = CollectionSetup,
        PlotCountdown,
        CountingDown = PlotCountdown,
        CycleCountdownTimerExpired = PlotCountdown,
        HarvestEnter,
        HarvestExit,
        GleanStart,
        OnGleanStart = GleanStart,
        GleanStop,
        OnGleanStop = GleanStop
    }

    /// <summary>How a script ended.</summary>
    public enum DeviceScriptStatus
    {
        Completed,
        Error,
        /// <summary>
        /// Errored equals Error, so a check against either one matches both.
        /// </summary>
        Errored = Error,
        UserError,
        Aborted
    }

    /// <summary>A named value given to scripts as a variable.</summary>
    public class ScriptVariable
    {
        public ScriptVariable(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public object Value { get; }

        /// <summary>
        /// VariableName and VariableObject return exactly Name and Value.
        /// </summary>
        public string VariableName => Name;

        public object VariableObject => Value;

        public override string ToString() => $"{Name} = {Value}";
    }

    /// <summary>Lines run before every script (imports, aliases).</summary>
    public interface IScriptHeader
    {
        IList<string> Lines { get; }

        bool HasChanges { get; }

        void Add(string line);

        void Add(IEnumerable<string> lines);

        void Execute(ScriptScopeWrapper scope);

        void Execute(ScriptScopeWrapper scope, PythonEngineWrapper engine);
    }

    /// <summary>
    /// The lines put in front of every script; HasChanges tells whether lines were added since the
    /// text was last read.
    /// </summary>
    public class ScriptHeader : IScriptHeader
    {
        /// <summary>
        /// The list also serves as the lock object for HasChanges, so adding a line and reading the
        /// text never overlap.
        /// </summary>
        private readonly List<string> _lines = new List<string>();
        private readonly PythonEngineWrapper _engine;

        public ScriptHeader()
        {
        }

        public ScriptHeader(PythonEngineWrapper engine)
        {
            _engine = engine;
        }

        public IList<string> Lines
        {
            get
            {
                lock (_lines)
                {
                    // Returns a copy, so callers can iterate over it while other threads add
                    // lines.
                    return _lines.ToList();
                }
            }
        }

        public bool HasChanges { get; private set; }

        public void Add(string line)
        {
            lock (_lines)
            {
                _lines.Add(line);
                HasChanges = true;
            }
        }

        public void Add(IEnumerable<string> lines)
        {
            // The lock is taken once per line, so another thread's Add can land between two lines
            // of this batch.
            foreach (var line in lines)
            {
                Add(line);
            }
        }

        public override string ToString()
        {
            lock (_lines)
            {
                // Reading the text clears HasChanges; for example, after Add("a") and Add("b"),
                // ToString gives "a" and "b" joined by Environment.NewLine and the flag is false.
                // Any other call to ToString, such as for logging, clears it as well.
                HasChanges = false;
                return string.Join(Environment.NewLine, _lines);
            }
        }

        /// <summary>Runs the header lines in the scope (on the engine the header was made by).</summary>
        public void Execute(ScriptScopeWrapper scope)
        {
            // When no engine was given at construction, a new PythonEngineWrapper is created on
            // each call.
            Execute(scope, _engine ?? new PythonEngineWrapper());
        }

        /// <summary>Runs the header lines in the scope on the given engine.</summary>
        public void Execute(ScriptScopeWrapper scope, PythonEngineWrapper engine)
        {
            // The header runs as a single source built by ToString, so running it also clears
            // HasChanges.
            engine.CreateScriptSourceFromString(ToString()).Execute(scope);
        }
    }

    /// <summary>Thrown when a device script failed.</summary>
    public class ScriptException : Exception
    {
        /// <summary>
        /// ScriptException and DeviceScriptException both derive directly from Exception, so a
        /// catch for one does not catch the other.
        /// </summary>
        public ScriptException(string message)
            : base(message)
        {
        }

        public ScriptException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>Thrown by scripts and script modules when a script cannot go on.</summary>
    public class DeviceScriptException : Exception
    {
        public DeviceScriptException(string message)
            : base(message)
        {
        }

        public DeviceScriptException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    public class CycleScriptStartingEventArgs : EventArgs
    {
        public CycleScriptStartingEventArgs(CycleScriptType scriptType, int observer)
        {
            ScriptType = scriptType;
            Observer = observer;
        }

        public CycleScriptType ScriptType { get; }

        public int Observer { get; }
    }

    public class CycleScriptCompletedEventArgs : EventArgs
    {
        /// <summary>
        /// ErrorCode is not a constructor parameter, so it stays 0 unless the code raising the
        /// event sets it.
        /// </summary>
        public CycleScriptCompletedEventArgs(CycleScriptType scriptType, int observer, DeviceScriptStatus scriptStatus, Exception exception = null)
        {
            ScriptType = scriptType;
            Observer = observer;
            ScriptStatus = scriptStatus;
            Exception = exception;
        }

        public CycleScriptType ScriptType { get; }

        public int Observer { get; }

        public DeviceScriptStatus ScriptStatus { get; }

        public Exception Exception { get; }

        /// <summary>The error code the script ended with (0 when none).</summary>
        public int ErrorCode { get; set; }
    }

    public class DeviceScriptStartingEventArgs : EventArgs
    {
        public DeviceScriptStartingEventArgs(DeviceScriptType scriptType)
        {
            ScriptType = scriptType;
        }

        public DeviceScriptType ScriptType { get; }
    }

    public class DeviceScriptCompletedEventArgs : EventArgs
    {
        /// <summary>
        /// The exception is optional and stays null when none is passed.
        /// </summary>
        public DeviceScriptCompletedEventArgs(DeviceScriptType scriptType, DeviceScriptStatus scriptStatus, Exception exception = null)
        {
            ScriptType = scriptType;
            ScriptStatus = scriptStatus;
            Exception = exception;
        }

        public DeviceScriptType ScriptType { get; }

        public DeviceScriptStatus ScriptStatus { get; }

        public Exception Exception { get; }
    }

    public class ScriptCompletedEventArgs : EventArgs
    {
        public ScriptCompletedEventArgs(DeviceScriptStatus scriptStatus, Exception exception = null)
        {
            ScriptStatus = scriptStatus;
            Exception = exception;
        }

        public DeviceScriptStatus ScriptStatus { get; }

        public Exception Exception { get; }
    }
}
