// Stands in for DorneBex.Mvvm.ViewModelLocator of the maker's MVVM library: creates view models, shares them per context and disposes them when their context is cleaned.
using System;
using System.Collections.Generic;
using System.Linq;
using DorneBex.Mvvm.ViewModel;
using Microsoft.Extensions.Logging;

namespace DorneBex.Mvvm
{
    public sealed class ViewModelLocator : IViewModelLocator, IDisposable
    {
        private readonly IViewModelFactory _factory;
        private readonly ILogger<ViewModelLocator> _logger;
        private readonly object _sync = new();
        private readonly Dictionary<(Type, ViewContext), IDisposable> _shared = new();
        private readonly Dictionary<IDisposable, ViewContext> _contexts = new(ReferenceEqualityComparer.Instance);

        public ViewModelLocator(IViewModelFactory factory, ILogger<ViewModelLocator> logger)
        {
            _factory = factory ?? throw new ArgumentNullException(nameof(factory));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            ViewContextHub.ViewContextCleaning += WhenViewContextCleaning;
        }

        public ViewContext GetViewContext(IDisposable viewModel)
        {
            lock (_sync) return viewModel != null && _contexts.TryGetValue(viewModel, out var context) ? context : ViewContext.None;
        }

        public T GetViewModel<T>(ViewContext context, bool newInstance = true, Func<T, ViewContext>? onCreateAction = null) where T : IDisposable
            => (T)(object)GetViewModel(typeof(T), context, newInstance, onCreateAction == null ? null : vm => onCreateAction((T)vm));

        /// <summary>
        /// With newInstance false, the instance already kept for this type and context is returned. A created view
        /// model is kept under the given context; under <see cref="ViewContext.Any"/> the context the creation callback
        /// returns is used instead.
        /// </summary>
        public IViewModel GetViewModel(Type viewModelType, ViewContext context, bool newInstance = true, Func<IDisposable, ViewContext>? onCreateAction = null)
        {
            if (context == null) throw new ArgumentNullException(nameof(context));
            lock (_sync)
            {
                if (!newInstance && _shared.TryGetValue((viewModelType, context), out var existing)) return (IViewModel)existing;
            }

            var viewModel = _factory.CreateViewModel(viewModelType);
            var returned = onCreateAction?.Invoke(viewModel);
            var keptContext = context == ViewContext.Any && returned != null ? returned : context;

            lock (_sync)
            {
                if (!newInstance)
                {
                    if (_shared.TryGetValue((viewModelType, context), out var raced))
                    {
                        viewModel.Dispose();
                        return (IViewModel)raced;
                    }
                    _shared[(viewModelType, context)] = viewModel;
                }
                _contexts[viewModel] = keptContext;
            }
            if (viewModel is ViewModelBase observable) observable.Disposed += WhenViewModelDisposed;

            _logger.LogTrace("Created {ViewModel} in context {Context}", viewModelType.Name, keptContext);
            return viewModel;
        }

        private void WhenViewModelDisposed(object? sender, EventArgs e)
        {
            if (sender is not IDisposable viewModel) return;
            ((ViewModelBase)viewModel).Disposed -= WhenViewModelDisposed;
            lock (_sync)
            {
                _contexts.Remove(viewModel);
                foreach (var key in _shared.Where(p => ReferenceEquals(p.Value, viewModel)).Select(p => p.Key).ToList()) _shared.Remove(key);
            }
        }

        public void Dispose()
        {
            ViewContextHub.ViewContextCleaning -= WhenViewContextCleaning;
        }

        /// <summary>Cleaning the application context cleans every context.</summary>
        private void WhenViewContextCleaning(object? sender, ViewContextCleanEventArgs e)
        {
            List<IDisposable> cleaned;
            lock (_sync)
            {
                var all = e.Context == ViewContext.Application;
                cleaned = _contexts.Where(p => all || p.Value == e.Context).Select(p => p.Key).ToList();
                foreach (var viewModel in cleaned) _contexts.Remove(viewModel);
                foreach (var key in _shared.Where(p => all || p.Key.Item2 == e.Context).Select(p => p.Key).ToList()) _shared.Remove(key);
            }

            foreach (var viewModel in cleaned)
            {
                try
                {
                    viewModel.Dispose();
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Disposing {ViewModel} while cleaning context {Context} failed", viewModel.GetType().Name, e.Context);
                }
            }
        }
    }
}
