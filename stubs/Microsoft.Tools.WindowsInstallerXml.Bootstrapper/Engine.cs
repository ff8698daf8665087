// Stand-in for WiX 3 BootstrapperCore's Engine and Variables<T>: the bootstrapper application's handle on the Burn engine.
using System;
using System.Collections.Generic;

namespace Microsoft.Tools.WindowsInstallerXml.Bootstrapper
{
    public sealed class Engine
    {
        private readonly BurnHost _host;

        internal Engine(BurnHost host, Dictionary<string, object> variables)
        {
            _host = host;
            StringVariables = new Variables<string>(variables, v => Convert.ToString(v));
            NumericVariables = new Variables<long>(variables, v => v as long? ?? long.Parse((string)v));
            VersionVariables = new Variables<Version>(variables, v => v as Version ?? Version.Parse(((string)v).TrimStart('v', 'V')));
        }

        public Variables<string> StringVariables { get; }

        public Variables<long> NumericVariables { get; }

        public Variables<Version> VersionVariables { get; }

        public void Detect() => _host.Post(_host.Detect);

        public void Plan(LaunchAction action) => _host.Post(() => _host.Plan(action));

        /// <summary>
        /// hwndParent is ignored here; in WiX 3 it is passed to Burn as the parent window for the
        /// apply.
        /// </summary>
        public void Apply(IntPtr hwndParent) => _host.Post(_host.Apply);

        public void Log(LogLevel level, string message) => _host.Log(level, message);

        public void Quit(int exitCode) => _host.Quit(exitCode);

        public int SendEmbeddedError(int errorCode, string message, int uiHint) => _host.SendEmbedded($"error {errorCode} (hint {uiHint}): {message}");

        public int SendEmbeddedProgress(int progressPercentage, int overallPercentage) => _host.SendEmbedded($"progress {progressPercentage}% (overall {overallPercentage}%)");

        /// <summary>
        /// payloadId is ignored, so the path is kept per package or container only; in WiX 3 the
        /// payload id is passed to Burn as well.
        /// </summary>
        public void SetLocalSource(string packageOrContainerId, string payloadId, string path) => _host.SetLocalSource(packageOrContainerId, path);
    }

    /// <summary>
    /// One view of the engine's variables: values are stored as set and converted on read, as Burn does.
    /// </summary>
    public sealed class Variables<T>
    {
        private readonly Dictionary<string, object> _variables;
        private readonly Func<object, T> _convert;

        internal Variables(Dictionary<string, object> variables, Func<object, T> convert)
        {
            _variables = variables;
            _convert = convert;
        }

        public T this[string name]
        {
            get
            {
                lock (_variables)
                {
                    if (!_variables.TryGetValue(name, out var value))
                    {
                        throw new KeyNotFoundException($"The variable '{name}' is not set.");
                    }

                    return _convert(value);
                }
            }
            set
            {
                lock (_variables)
                {
                    _variables[name] = value;
                }
            }
        }

        public bool Contains(string name)
        {
            lock (_variables)
            {
                return _variables.ContainsKey(name);
            }
        }
    }
}
