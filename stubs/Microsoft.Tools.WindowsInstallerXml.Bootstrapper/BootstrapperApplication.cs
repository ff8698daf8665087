// Stand-in for WiX 3 BootstrapperCore's BootstrapperApplication: the base class the Burn engine loads and calls back.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Microsoft.Tools.WindowsInstallerXml.Bootstrapper
{
    public abstract class BootstrapperApplication
    {
        private readonly Dictionary<Type, Delegate> _handlers = new Dictionary<Type, Delegate>();

        protected BootstrapperApplication()
        {
            AsyncExecution = true;
        }

        /// <summary>
        /// Handlers are stored per argument type in _handlers and reach the application only
        /// through Raise, which the host calls; unlike WiX 3, this stub has no protected virtual On
        /// methods a derived application can override, and no Startup or Shutdown event.
        /// </summary>
        public event EventHandler<DetectBeginEventArgs> DetectBegin { add => Add(value); remove => Remove(value); }
        public event EventHandler<DetectForwardCompatibleBundleEventArgs> DetectForwardCompatibleBundle { add => Add(value); remove => Remove(value); }
        public event EventHandler<DetectUpdateBeginEventArgs> DetectUpdateBegin { add => Add(value); remove => Remove(value); }
        public event EventHandler<DetectUpdateCompleteEventArgs> DetectUpdateComplete { add => Add(value); remove => Remove(value); }
        public event EventHandler<DetectPriorBundleEventArgs> DetectPriorBundle { add => Add(value); remove => Remove(value); }
        public event EventHandler<DetectRelatedBundleEventArgs> DetectRelatedBundle { add => Add(value); remove => Remove(value); }
        public event EventHandler<DetectPackageBeginEventArgs> DetectPackageBegin { add => Add(value); remove => Remove(value); }
        public event EventHandler<DetectRelatedMsiPackageEventArgs> DetectRelatedMsiPackage { add => Add(value); remove => Remove(value); }
        public event EventHandler<DetectTargetMsiPackageEventArgs> DetectTargetMsiPackage { add => Add(value); remove => Remove(value); }
        public event EventHandler<DetectMsiFeatureEventArgs> DetectMsiFeature { add => Add(value); remove => Remove(value); }
        public event EventHandler<DetectPackageCompleteEventArgs> DetectPackageComplete { add => Add(value); remove => Remove(value); }
        public event EventHandler<DetectCompleteEventArgs> DetectComplete { add => Add(value); remove => Remove(value); }
        public event EventHandler<PlanBeginEventArgs> PlanBegin { add => Add(value); remove => Remove(value); }
        public event EventHandler<PlanRelatedBundleEventArgs> PlanRelatedBundle { add => Add(value); remove => Remove(value); }
        public event EventHandler<PlanPackageBeginEventArgs> PlanPackageBegin { add => Add(value); remove => Remove(value); }
        public event EventHandler<PlanTargetMsiPackageEventArgs> PlanTargetMsiPackage { add => Add(value); remove => Remove(value); }
        public event EventHandler<PlanMsiFeatureEventArgs> PlanMsiFeature { add => Add(value); remove => Remove(value); }
        public event EventHandler<PlanPackageCompleteEventArgs> PlanPackageComplete { add => Add(value); remove => Remove(value); }
        public event EventHandler<PlanCompleteEventArgs> PlanComplete { add => Add(value); remove => Remove(value); }
        public event EventHandler<ApplyBeginEventArgs> ApplyBegin { add => Add(value); remove => Remove(value); }
        public event EventHandler<CacheBeginEventArgs> CacheBegin { add => Add(value); remove => Remove(value); }
        public event EventHandler<CacheAcquireBeginEventArgs> CacheAcquireBegin { add => Add(value); remove => Remove(value); }
        public event EventHandler<CacheAcquireProgressEventArgs> CacheAcquireProgress { add => Add(value); remove => Remove(value); }
        public event EventHandler<ResolveSourceEventArgs> ResolveSource { add => Add(value); remove => Remove(value); }
        public event EventHandler<CacheAcquireCompleteEventArgs> CacheAcquireComplete { add => Add(value); remove => Remove(value); }
        public event EventHandler<CachePackageBeginEventArgs> CachePackageBegin { add => Add(value); remove => Remove(value); }
        public event EventHandler<CachePackageCompleteEventArgs> CachePackageComplete { add => Add(value); remove => Remove(value); }
        public event EventHandler<CacheCompleteEventArgs> CacheComplete { add => Add(value); remove => Remove(value); }
        public event EventHandler<ExecutePackageBeginEventArgs> ExecutePackageBegin { add => Add(value); remove => Remove(value); }
        public event EventHandler<ExecuteMsiMessageEventArgs> ExecuteMsiMessage { add => Add(value); remove => Remove(value); }
        public event EventHandler<ExecuteFilesInUseEventArgs> ExecuteFilesInUse { add => Add(value); remove => Remove(value); }
        public event EventHandler<ExecuteProgressEventArgs> ExecuteProgress { add => Add(value); remove => Remove(value); }
        public event EventHandler<ErrorEventArgs> Error { add => Add(value); remove => Remove(value); }
        public event EventHandler<ExecutePackageCompleteEventArgs> ExecutePackageComplete { add => Add(value); remove => Remove(value); }
        public event EventHandler<ExecuteCompleteEventArgs> ExecuteComplete { add => Add(value); remove => Remove(value); }
        public event EventHandler<ApplyCompleteEventArgs> ApplyComplete { add => Add(value); remove => Remove(value); }

        public Engine Engine { get; internal set; }

        public Command Command { get; internal set; }

        protected bool AsyncExecution { get; set; }

        protected abstract void Run();

        /// <summary>
        /// Called by the engine once the application is loaded: runs Run on its own "UIThread", or
        /// on the engine's thread when AsyncExecution is off.
        /// </summary>
        internal void OnStartup()
        {
            // Unlike WiX 3, where OnStartup is a protected virtual method that takes
            // StartupEventArgs and raises the Startup event, this method is internal, takes
            // nothing and only starts Run.
            if (!AsyncExecution)
            {
                RunGuarded();
                return;
            }

            Engine.Log(LogLevel.Verbose, "Creating BA thread to run asynchronously.");
            var thread = new Thread(RunGuarded) { Name = "UIThread", IsBackground = true };
            thread.TrySetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        /// <summary>
        /// Raises the callback whose arguments are of type T on every attached handler.
        /// </summary>
        internal void Raise<T>(T args) where T : EventArgs
        {
            EventHandler<T> handler;
            lock (_handlers)
            {
                handler = _handlers.TryGetValue(typeof(T), out var d) ? (EventHandler<T>)d : null;
            }

            handler?.Invoke(this, args);
        }

        // An exception leaving Run ends the process in the real host; here it ends the run with
        // the exception's HRESULT as exit code.
        private void RunGuarded()
        {
            try
            {
                Run();
            }
            catch (Exception ex)
            {
                Engine.Log(LogLevel.Error, ex.ToString());
                Engine.Quit(ex.HResult);
            }
        }

        private void Add<T>(EventHandler<T> value)
        {
            lock (_handlers)
            {
                _handlers[typeof(T)] = Delegate.Combine(_handlers.GetValueOrDefault(typeof(T)), value);
            }
        }

        private void Remove<T>(EventHandler<T> value)
        {
            lock (_handlers)
            {
                _handlers[typeof(T)] = Delegate.Remove(_handlers.GetValueOrDefault(typeof(T)), value);
            }
        }
    }
}
