/*
 * Gives scripted plugins a thin layer over an IronPython engine. PythonEngineWrapper creates
 * scopes, sources and headers, and each call it makes that runs Python goes through
 * ExecuteAndWrapPython. Failures therefore come back as DeviceScriptException with a formatted
 * traceback, and ScriptSourceWrapper keeps that rule when a source executes in a scope.
 * ScriptConfiguration only records a plugin's script location and needs. ScriptedDevice ties a
 * device to an IDeviceScriptRunner, registers itself and its logger as script variables, and
 * suspends the runner when the device is disabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using IronPython.Hosting;
using Microsoft.Scripting;
using Microsoft.Scripting.Hosting;

namespace ELBELIA.Devices.Scripting
{
    /// <summary>Something that runs Python scripts on an engine.</summary>
    public interface IScriptable
    {
        PythonEngineWrapper EngineWrapper { get; }
    }

    /// <summary>
    /// An IronPython engine with the operations scripted plugins use. Python errors come back as
    /// <see cref="DeviceScriptException"/> carrying the Python traceback.
    /// </summary>
    public class PythonEngineWrapper
    {
        public PythonEngineWrapper()
        {
            // Each wrapper owns a new engine, so paths and assemblies added to one do not reach
            // another.
            Engine = Python.CreateEngine();
        }

        public ScriptEngine Engine { get; }

        public ScriptHeader CreateHeader() => new ScriptHeader(this);

        public ScriptScopeWrapper CreateScope() => new ScriptScopeWrapper(Engine.CreateScope());

        public ScriptSourceWrapper CreateScriptSourceFromFile(string path) => new ScriptSourceWrapper(this, Engine.CreateScriptSourceFromFile(path));

        /// <summary>
        /// The statements kind lets the text hold several statements and definitions, not just one
        /// expression.
        /// </summary>
        public ScriptSourceWrapper CreateScriptSourceFromString(string code) => new ScriptSourceWrapper(this, Engine.CreateScriptSourceFromString(code, SourceCodeKind.Statements));

        public void AddModulePath(string path)
        {
            // Checks the engine's own search paths, so a path that is already present is not added
            // twice; a new path is searched last.
            var paths = Engine.GetSearchPaths().ToList();
            if (!paths.Contains(path))
            {
                paths.Add(path);
                Engine.SetSearchPaths(paths);
            }
        }

        public void LoadAssembly(Assembly assembly) => Engine.Runtime.LoadAssembly(assembly);

        public void LoadAssembly(string assemblyName) => LoadAssembly(Assembly.Load(assemblyName));

        public object InvokeMember(object instance, string memberName, params object[] parameters)
        {
            return ExecuteAndWrapPython(() => Engine.Operations.InvokeMember(instance, memberName, parameters));
        }

        /// <summary>
        /// A missing member gives false rather than an exception; this call is not routed through
        /// ExecuteAndWrapPython.
        /// </summary>
        public bool TryGetMember(object instance, string memberName, out object value)
        {
            return Engine.Operations.TryGetMember(instance, memberName, out value);
        }

        public void SetMember(object instance, string memberName, object value)
        {
            ExecuteAndWrapPython(() => Engine.Operations.SetMember(instance, memberName, value));
        }

        public void ExecuteAndWrapPython(Action action)
        {
            // Adapts the action to the Func overload so both share one set of catch rules.
            ExecuteAndWrapPython(() =>
            {
                action();
                return (object)null;
            });
        }

        /// <summary>Runs the code; a Python error is rethrown with its traceback.</summary>
        public T ExecuteAndWrapPython<T>(Func<T> function)
        {
            try
            {
                return function();
            }
            catch (DeviceScriptException)
            {
                // Errors that are already wrapped pass through unchanged, so nested calls through
                // this method do not wrap twice.
                throw;
            }
            catch (Exception exception) when (!(exception is OutOfMemoryException))
            {
                // Out-of-memory errors propagate as they are. Every other exception becomes a
                // DeviceScriptException with the engine's formatted traceback and the original as
                // inner exception.
                throw new DeviceScriptException(Engine.GetService<ExceptionOperations>().FormatException(exception), exception);
            }
        }
    }

    /// <summary>The variables scripts run in.</summary>
    public class ScriptScopeWrapper
    {
        public ScriptScopeWrapper(ScriptScope scope)
        {
            Scope = scope;
        }

        public ScriptScope Scope { get; }

        public void SetVariable(string name, object value) => Scope.SetVariable(name, value);

        public dynamic GetVariable(string name) => Scope.GetVariable(name);

        public bool TryGetVariable<T>(string name, out T value) => Scope.TryGetVariable(name, out value);

        public bool ContainsVariable(string name) => Scope.ContainsVariable(name);

        /// <summary>
        /// A null wrapper converts to a null scope instead of throwing.
        /// </summary>
        public static implicit operator ScriptScope(ScriptScopeWrapper wrapper) => wrapper?.Scope;
    }

    /// <summary>A script read from a file or text, run in a scope.</summary>
    public class ScriptSourceWrapper
    {
        private readonly PythonEngineWrapper _engine;
        private readonly ScriptSource _source;

        public ScriptSourceWrapper(PythonEngineWrapper engine, ScriptSource source)
        {
            _engine = engine;
            _source = source;
        }

        /// <summary>
        /// Runs through the engine wrapper, so script errors arrive as DeviceScriptException.
        /// </summary>
        public object Execute(ScriptScopeWrapper scope) => _engine.ExecuteAndWrapPython(() => _source.Execute(scope.Scope));
    }

    /// <summary>
    /// Where a scripted plugin's script is and what it needs: its class, module paths, assemblies
    /// and header lines.
    /// </summary>
    public class ScriptConfiguration
    {
        private readonly List<string> _modulePaths = new List<string>();
        private readonly List<string> _assemblies = new List<string>();
        private readonly List<string> _header = new List<string>();

        public ScriptConfiguration(string scriptPath, IDeviceLogger logger)
        {
            ScriptPath = scriptPath;
            Logger = logger;
            // Derived once from the path; for example, plugins\scale\scale.py gives plugins\scale.
            ScriptDirectory = System.IO.Path.GetDirectoryName(scriptPath);
        }

        public string ScriptPath { get; }

        public string ScriptDirectory { get; }

        public IDeviceLogger Logger { get; }

        public string ClassName { get; set; }

        public IList<string> ModulePaths => _modulePaths;

        public IList<string> Assemblies => _assemblies;

        public IList<string> Header => _header;

        /// <summary>
        /// Only records the path, and duplicates are kept; nothing reaches an engine here.
        /// </summary>
        public void AddModulePath(string path) => _modulePaths.Add(path);

        public void AddAssemblyRequirement(string assemblyName) => _assemblies.Add(assemblyName);

        public void AddHeaderItem(string line) => _header.Add(line);
    }

    /// <summary>
    /// A device driven by a script runner; disabling it drops the scripts still queued.
    /// </summary>
    public abstract class ScriptedDevice : Device, IScriptedDevice
    {
        protected ScriptedDevice(IDeviceScriptRunner scriptRunner, IDeviceLogger logger)
            : base(logger)
        {
            ScriptRunner = scriptRunner;
            // Scripts see this device as "device" and the base class's Logger as "logger"; a null
            // runner is tolerated here.
            ScriptRunner?.AddVariable(new ScriptVariable("device", this));
            ScriptRunner?.AddVariable(new ScriptVariable("logger", Logger));
        }

        public IDeviceScriptRunner ScriptRunner { get; }

        /// <summary>
        /// Runs a script file on the calling thread (queued when the runner cannot run it
        /// synchronously); returns the error it raised, or null.
        /// </summary>
        public Exception RunScript(string scriptFile)
        {
            // Only DeviceScriptRunner runs the file synchronously, through the same path as its
            // queued jobs. Any other runner gets the file queued, and null is returned at once
            // without waiting for the script.
            if (ScriptRunner is DeviceScriptRunner runner)
            {
                return runner.RunScript(System.IO.File.ReadAllText(scriptFile));
            }

            ScriptRunner.QueueCustomScriptFromFile(scriptFile);
            return null;
        }

        protected override void DisableDevice()
        {
            // With DeviceScriptRunner, queued scripts are dropped and one already running
            // finishes.
            ScriptRunner?.Suspend();
        }
    }
}
