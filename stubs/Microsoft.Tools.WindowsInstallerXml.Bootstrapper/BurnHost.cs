// Stand-in for the Burn engine (burn.exe with mbahost) that loads a bootstrapper application and calls it back.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Tools.WindowsInstallerXml.Bootstrapper
{
    /// <summary>
    /// Runs a bundle described by the BootstrapperApplicationData.xml in the application's folder
    /// over the machine state held in PackageStates and FeatureStates: detect, plan and apply run on
    /// the engine's thread and report through the application's callbacks; Run returns the code
    /// the application quits with. PackageErrors gives the Windows Installer error a package's
    /// execution ends with on this machine.
    /// </summary>
    public sealed class BurnHost
    {
        private const string DataFileName = "BootstrapperApplicationData.xml";
        private static readonly XNamespace DataNamespace = "http://schemas.microsoft.com/wix/2010/BootstrapperApplicationData";

        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private readonly Dictionary<string, object> _variables = new Dictionary<string, object>();
        private readonly object _logLock = new object();
        private readonly Dictionary<string, string> _localSources = new Dictionary<string, string>();
        private readonly List<PlannedPackage> _plan = new List<PlannedPackage>();
        private readonly Version _version;
        private List<ChainPackage> _chain;
        private BootstrapperApplication _application;
        private Command _command;
        private LaunchAction _plannedAction;
        private string _logPath;
        private int _exitCode;

        public BurnHost(Version bundleVersion)
        {
            _version = bundleVersion;
        }

        public bool BundleInstalled { get; set; }

        public IDictionary<string, PackageState> PackageStates { get; } = new Dictionary<string, PackageState>();

        public IDictionary<(string Package, string Feature), FeatureState> FeatureStates { get; } = new Dictionary<(string Package, string Feature), FeatureState>();

        public IDictionary<string, int> PackageErrors { get; } = new Dictionary<string, int>();

        /// <summary>
        /// Loads the application with the given command line (-uninstall, -repair, -modify, -quiet,
        /// -passive, -norestart ...) and pumps engine work until it quits.
        /// </summary>
        public int Run(BootstrapperApplication application, params string[] commandLine)
        {
            var folder = Path.GetDirectoryName(application.GetType().Assembly.Location);
            var data = XDocument.Load(Path.Combine(folder, DataFileName)).Root;
            var name = data.Element(DataNamespace + "WixBundleProperties").Attribute("DisplayName").Value;
            var features = data.Elements(DataNamespace + "WixPackageFeatureInfo").ToList();
            _chain = data.Elements(DataNamespace + "WixPackageProperties").Select(p => new ChainPackage(
                p.Attribute("Package").Value,
                "yes".Equals((string)p.Attribute("Vital"), StringComparison.OrdinalIgnoreCase),
                "yes".Equals((string)p.Attribute("Permanent"), StringComparison.OrdinalIgnoreCase),
                (long?)p.Attribute("PackageSize") ?? 0,
                features.Where(f => (string)f.Attribute("Package") == p.Attribute("Package").Value).Select(f => f.Attribute("Feature").Value).ToList())).ToList();

            _command = ParseCommandLine(commandLine);
            _logPath = Path.Combine(Path.GetTempPath(), $"{name}_{DateTime.Now:yyyyMMddHHmmssfff}.log");
            _variables["WixBundleName"] = name;
            _variables["WixBundleVersion"] = _version;
            _variables["WixBundleAction"] = (long)_command.Action;
            _variables["WixBundleLog"] = _logPath;
            _variables["WixBundleOriginalSource"] = Path.Combine(folder, name + ".exe");
            _variables["WixBundleElevated"] = 0L;

            _application = application;
            application.Engine = new Engine(this, _variables);
            application.Command = _command;
            Log(LogLevel.Standard, $"Burn stand-in, bundle '{name}' version {_version}, action {_command.Action}, display {_command.Display}.");

            Post(application.OnStartup);
            foreach (var work in _queue.GetConsumingEnumerable())
            {
                work();
            }

            Log(LogLevel.Standard, $"Exit code: 0x{_exitCode:x}");
            return _exitCode;
        }

        internal void Post(Action work) => _queue.Add(work);

        internal void Quit(int exitCode)
        {
            _exitCode = exitCode;
            _queue.CompleteAdding();
        }

        internal void Log(LogLevel level, string message)
        {
            lock (_logLock)
            {
                File.AppendAllText(_logPath, $"[{DateTime.Now:HH:mm:ss.fff}] {level}: {message}{Environment.NewLine}");
            }
        }

        internal int SendEmbedded(string message)
        {
            if (_command.Display != Display.Embedded)
            {
                throw new InvalidOperationException("Application requested to send embedded message when not in embedded mode.");
            }

            Log(LogLevel.Verbose, "Embedded " + message);
            // Nothing reaches a parent process and the reply is always Result.None, whereas Burn
            // passes the message to the parent bundle and returns its answer.
            return (int)Result.None;
        }

        internal void SetLocalSource(string packageOrContainerId, string path)
        {
            lock (_localSources)
            {
                _localSources[packageOrContainerId] = path;
            }
        }

        internal void Detect()
        {
            // Only the bundle, the chain packages and their features are detected, from
            // PackageStates and FeatureStates; related bundles, updates, prior bundles and related
            // or target MSI packages, which Burn does detect, never raise their events here.
            Call(new DetectBeginEventArgs(BundleInstalled, _chain.Count));
            foreach (var package in _chain)
            {
                Call(new DetectPackageBeginEventArgs(package.Id));
                foreach (var feature in package.Features)
                {
                    Call(new DetectMsiFeatureEventArgs(package.Id, feature, StateOf(package.Id, feature)));
                }

                Call(new DetectPackageCompleteEventArgs(package.Id, 0, StateOf(package.Id)));
            }

            Call(new DetectCompleteEventArgs(0));
        }

        internal void Plan(LaunchAction action)
        {
            _plan.Clear();
            _plannedAction = action;
            Call(new PlanBeginEventArgs(_chain.Count));
            // Burn removes packages in the reverse of the chain's order.
            foreach (var package in action == LaunchAction.Uninstall ? Enumerable.Reverse(_chain) : _chain)
            {
                var current = StateOf(package.Id);
                var requested = Call(new PlanPackageBeginEventArgs(package.Id, DefaultRequest(action))).State;
                var features = new Dictionary<string, FeatureState>();
                foreach (var feature in package.Features)
                {
                    var featureState = StateOf(package.Id, feature);
                    var proposed = action == LaunchAction.Uninstall ? FeatureState.Absent
                        : action == LaunchAction.Install && featureState == FeatureState.Absent ? FeatureState.Local : featureState;
                    features[feature] = Call(new PlanMsiFeatureEventArgs(package.Id, feature, proposed)).State;
                }

                var execute = ExecuteAction(package, current, requested, features);
                var rollback = execute == ActionState.Install ? ActionState.Uninstall
                    : execute == ActionState.Uninstall ? ActionState.Install
                    : execute == ActionState.Modify ? ActionState.Modify : ActionState.None;
                Call(new PlanPackageCompleteEventArgs(package.Id, 0, current, requested, execute, rollback));
                _plan.Add(new PlannedPackage(package, execute, features));
            }

            Call(new PlanCompleteEventArgs(0));
        }

        internal void Apply()
        {
            Call(new ApplyBeginEventArgs());

            var toCache = _plan.Where(p => p.Execute != ActionState.None && p.Execute != ActionState.Uninstall).ToList();
            Call(new CacheBeginEventArgs());
            for (var i = 0; i < toCache.Count; i++)
            {
                var package = toCache[i].Package;
                string source;
                lock (_variables)
                lock (_localSources)
                {
                    source = _localSources.TryGetValue(package.Id, out var s) ? s : Path.GetDirectoryName((string)_variables["WixBundleOriginalSource"]);
                }

                Call(new CachePackageBeginEventArgs(package.Id, 1, package.Size));
                // No payload is read, copied or verified, and ResolveSource is never raised, even
                // if the reported source path does not exist; Burn acquires each payload into its
                // package cache.
                Call(new CacheAcquireBeginEventArgs(package.Id, package.Id, CacheOperation.Copy, Path.Combine(source, package.Id)));
                Call(new CacheAcquireProgressEventArgs(package.Id, package.Id, package.Size, package.Size, (i + 1) * 100 / toCache.Count));
                Call(new CacheAcquireCompleteEventArgs(package.Id, package.Id, 0));
                Call(new CachePackageCompleteEventArgs(package.Id, 0));
            }

            Call(new CacheCompleteEventArgs(0));

            var status = 0;
            var toExecute = _plan.Where(p => p.Execute != ActionState.None).ToList();
            var done = new Stack<(string Id, PackageState State, Dictionary<(string, string), FeatureState> Features)>();
            for (var i = 0; i < toExecute.Count; i++)
            {
                var planned = toExecute[i];
                var id = planned.Package.Id;
                Call(new ExecutePackageBeginEventArgs(id, true));
                var result = 0;
                if (PackageErrors.TryGetValue(id, out var error))
                {
                    Call(new ErrorEventArgs(ErrorType.Msi, id, error, $"Package {id} failed with error {error}.", 0, new string[0]));
                    result = unchecked((int)0x80070000) | error;
                }
                else
                {
                    done.Push((id, StateOf(id), FeatureStates.Where(f => f.Key.Package == id).ToDictionary(f => (f.Key.Package, f.Key.Feature), f => f.Value)));
                    Execute(planned);
                }

                Call(new ExecuteProgressEventArgs(id, 100, (i + 1) * 100 / toExecute.Count));
                // Restart is always ApplyRestart.None here, so a package never asks for a reboot,
                // as an MSI run by Burn can.
                Call(new ExecutePackageCompleteEventArgs(id, result, ApplyRestart.None));
                if (result < 0 && planned.Package.Vital)
                {
                    status = result;
                    Rollback(done);
                    break;
                }
            }

            Call(new ExecuteCompleteEventArgs(status));
            if (status >= 0)
            {
                BundleInstalled = _plannedAction != LaunchAction.Uninstall;
            }

            Call(new ApplyCompleteEventArgs(status, ApplyRestart.None));
        }

        private static Command ParseCommandLine(string[] commandLine)
        {
            var action = LaunchAction.Install;
            var display = Display.Full;
            var restart = Restart.Prompt;
            foreach (var argument in commandLine.Select(a => a.TrimStart('-', '/').ToLowerInvariant()))
            {
                switch (argument)
                {
                    case "uninstall": action = LaunchAction.Uninstall; break;
                    case "repair": action = LaunchAction.Repair; break;
                    case "modify": action = LaunchAction.Modify; break;
                    case "layout": action = LaunchAction.Layout; break;
                    case "q":
                    case "quiet":
                    case "s":
                    case "silent": display = Display.None; break;
                    case "passive": display = Display.Passive; break;
                    case "burn.embedded": display = Display.Embedded; break;
                    case "norestart": restart = Restart.Never; break;
                    case "forcerestart": restart = Restart.Always; break;
                    case "promptrestart": restart = Restart.Prompt; break;
                }
            }

            return new Command(action, display, restart, ResumeType.None);
        }

        private static RequestState DefaultRequest(LaunchAction action)
        {
            switch (action)
            {
                case LaunchAction.Install:
                case LaunchAction.Modify: return RequestState.Present;
                case LaunchAction.Repair: return RequestState.Repair;
                case LaunchAction.Uninstall: return RequestState.Absent;
                case LaunchAction.Layout:
                case LaunchAction.Cache: return RequestState.Cache;
                default: return RequestState.None;
            }
        }

        private ActionState ExecuteAction(ChainPackage package, PackageState current, RequestState requested, Dictionary<string, FeatureState> features)
        {
            var present = current == PackageState.Present;
            switch (requested)
            {
                case RequestState.Present:
                    if (!present)
                    {
                        return ActionState.Install;
                    }

                    return features.Any(f => f.Value != FeatureState.Unknown && f.Value != StateOf(package.Id, f.Key)) ? ActionState.Modify : ActionState.None;
                case RequestState.Repair:
                    return present ? ActionState.Repair : ActionState.Install;
                case RequestState.Absent:
                case RequestState.ForceAbsent:
                    // Burn never removes a permanent package.
                    return present && !package.Permanent ? ActionState.Uninstall : ActionState.None;
                default:
                    return ActionState.None;
            }
        }

        private void Execute(PlannedPackage planned)
        {
            var id = planned.Package.Id;
            var removing = planned.Execute == ActionState.Uninstall;
            PackageStates[id] = removing ? PackageState.Absent : PackageState.Present;
            foreach (var feature in planned.Package.Features)
            {
                if (removing)
                {
                    FeatureStates[(id, feature)] = FeatureState.Absent;
                }
                else if (planned.Features[feature] != FeatureState.Unknown)
                {
                    FeatureStates[(id, feature)] = planned.Features[feature];
                }
            }

            Log(LogLevel.Standard, $"Applied execute package: {id}, action: {planned.Execute}");
        }

        private void Rollback(Stack<(string Id, PackageState State, Dictionary<(string, string), FeatureState> Features)> done)
        {
            while (done.Count > 0)
            {
                var (id, state, features) = done.Pop();
                Call(new ExecutePackageBeginEventArgs(id, false));
                PackageStates[id] = state;
                foreach (var key in FeatureStates.Keys.Where(k => k.Package == id).ToList())
                {
                    if (features.TryGetValue(key, out var featureState))
                    {
                        FeatureStates[key] = featureState;
                    }
                    else
                    {
                        FeatureStates.Remove(key);
                    }
                }

                Call(new ExecutePackageCompleteEventArgs(id, 0, ApplyRestart.None));
            }
        }

        private PackageState StateOf(string package) => PackageStates.TryGetValue(package, out var state) ? state : PackageState.Absent;

        private FeatureState StateOf(string package, string feature) => FeatureStates.TryGetValue((package, feature), out var state) ? state : FeatureState.Absent;

        // A callback that throws is logged and the engine carries on, as Burn does with a failed callback.
        private T Call<T>(T args) where T : EventArgs
        {
            try
            {
                _application.Raise(args);
            }
            catch (Exception ex)
            {
                Log(LogLevel.Error, $"{typeof(T).Name} callback failed: {ex.Message}");
            }

            // The Result a handler sets is never read by this host, so Cancel, Retry or Ignore
            // change nothing here, unlike Burn, which acts on the answer.
            return args;
        }

        private sealed record ChainPackage(string Id, bool Vital, bool Permanent, long Size, List<string> Features);

        private sealed record PlannedPackage(ChainPackage Package, ActionState Execute, Dictionary<string, FeatureState> Features);
    }
}
