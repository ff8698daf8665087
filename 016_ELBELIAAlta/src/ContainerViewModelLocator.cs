using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using Microsoft.Extensions.DependencyInjection;
using ViewContext = ELBELIA.Alta.Views.ViewContext;

namespace ELBELIA.Alta
{
    /// <summary>
    /// The older generation's view model locator over the host's container: view models are resolved
    /// from the container (concrete types it does not hold are built with their dependencies from it),
    /// kept per view context and cleaned up when their context is cleaned through either view context
    /// hub.
    /// </summary>
    public sealed class ContainerViewModelLocator : ELBELIA.Alta.Views.IViewModelLocator, IDisposable
    {
        private readonly Dictionary<Type, Type> _mappings = new();
        private readonly IServiceProvider _serviceProvider;
        private readonly object _sync = new();
        private readonly List<(string Context, Guid Token, Type Type, object ViewModel)> _viewModels = new();

        public ContainerViewModelLocator(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
            ELBELIA.Alta.Views.ViewContextHub.ViewContextCleaning += WhenViewContextIsCleaning;
            DorneBex.Mvvm.ViewContextHub.ViewContextCleaning += WhenViewContextIsCleaning;
        }

        public void Dispose()
        {
            ELBELIA.Alta.Views.ViewContextHub.ViewContextCleaning -= WhenViewContextIsCleaning;
            DorneBex.Mvvm.ViewContextHub.ViewContextCleaning -= WhenViewContextIsCleaning;
        }

        /// <summary>The first mapping for a type wins.</summary>
        public void Bind<T, T1>() where T : ICleanup where T1 : class, ICleanup, T
        {
            lock (_sync) _mappings.TryAdd(typeof(T), typeof(T1));
        }

        public T GetFromKernel<T>(ViewContext context, bool newInstance = true, Func<T, ViewContext> onCreateAction = null) where T : ICleanup
            => (T)Get(typeof(T), context, newInstance, onCreateAction == null ? null : vm => onCreateAction((T)vm));

        public ICleanup GetFromKernel(Type viewModelType, ViewContext context, bool newInstance = true, Func<ICleanup, ViewContext> onCreateAction = null)
            => (ICleanup)Get(viewModelType, context, newInstance, onCreateAction == null ? null : vm => onCreateAction((ICleanup)vm));

        /// <summary>
        /// With newInstance false one instance per context and type is shared, and under the Any context
        /// one kept under any context is returned; a view model created under the Any context is kept
        /// under the context its creation callback names.
        /// </summary>
        private object Get(Type viewModelType, ViewContext context, bool newInstance, Func<object, ViewContext> onCreateAction)
        {
            Type type;
            lock (_sync)
            {
                type = _mappings.TryGetValue(viewModelType, out var mapped) ? mapped : viewModelType;
                if (!newInstance)
                {
                    var kept = _viewModels.FirstOrDefault(v => v.Type == type && v.Token == Guid.Empty && (context == ViewContext.Any || v.Context == context.Name));
                    if (kept.ViewModel != null) return kept.ViewModel;
                }
            }

            var viewModel = ActivatorUtilities.GetServiceOrCreateInstance(_serviceProvider, type);
            var keptContext = context;
            if (context == ViewContext.Any)
            {
                keptContext = onCreateAction?.Invoke(viewModel) ?? throw new InvalidOperationException("A view model asked for under the Any context needs a creation callback that names its context.");
            }
            else
            {
                onCreateAction?.Invoke(viewModel);
            }

            lock (_sync) _viewModels.Add((keptContext.Name, newInstance ? Guid.NewGuid() : Guid.Empty, type, viewModel));
            return viewModel;
        }

        public ViewContext GetViewContext(ICleanup viewModel)
        {
            lock (_sync)
            {
                var kept = _viewModels.FirstOrDefault(v => ReferenceEquals(v.ViewModel, viewModel));
                return kept.ViewModel == null ? null : new ViewContext(kept.Context);
            }
        }

        private void WhenViewContextIsCleaning(object sender, ViewContext context) => Clean(context?.Name);

        private void WhenViewContextIsCleaning(object sender, DorneBex.Mvvm.ViewContextCleanEventArgs e) => Clean(e.Context?.Name);

        /// <summary>Cleaning the application context cleans every view model.</summary>
        private void Clean(string context)
        {
            if (context == null) return;

            List<object> cleaned;
            lock (_sync)
            {
                var all = context == ViewContext.Application.Name;
                cleaned = _viewModels.Where(v => all || v.Context == context).Select(v => v.ViewModel).ToList();
                _viewModels.RemoveAll(v => all || v.Context == context);
            }

            foreach (var viewModel in cleaned)
            {
                if (viewModel is ICleanup cleanup) cleanup.Cleanup();
                else (viewModel as IDisposable)?.Dispose();
            }
        }
    }
}
