// Stands in for DorneBex.Mvvm.ViewFactory of the maker's MVVM library: a registry of view creators keyed by view model type.
using System;
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;

namespace DorneBex.Mvvm
{
    public class ViewFactory : IViewFactory
    {
        private readonly ConcurrentDictionary<Type, Func<IView>> _creators = new();
        private readonly ILogger<ViewFactory> _logger;

        public ViewFactory(ILogger<ViewFactory> logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public IView GetViewForViewModel<TViewModel>() where TViewModel : IDisposable
            => GetViewForViewModel(typeof(TViewModel));

        /// <summary>Looks the type up, then its base types, so a view registered for a base view model serves derived ones.</summary>
        public IView GetViewForViewModel(Type viewModelType)
        {
            for (var type = viewModelType; type != null; type = type.BaseType)
            {
                if (_creators.TryGetValue(type, out var creator)) return creator();
            }

            throw new InvalidOperationException($"No view is registered for view model {viewModelType.FullName}.");
        }

        public void Register<TViewModel, TView>() where TViewModel : IDisposable where TView : IView
            => Register<TViewModel, TView>(() => Activator.CreateInstance<TView>());

        /// <summary>A later registration for the same view model replaces the earlier one.</summary>
        public void Register<TViewModel, TView>(Func<TView> creator) where TViewModel : IDisposable where TView : IView
        {
            if (creator == null) throw new ArgumentNullException(nameof(creator));
            if (_creators.ContainsKey(typeof(TViewModel)))
            {
                _logger.LogDebug("View for {ViewModel} replaced by {View}", typeof(TViewModel).Name, typeof(TView).Name);
            }
            _creators[typeof(TViewModel)] = () => creator();
        }

        public IView CreateView<TView>() where TView : IView, new() => new TView();
    }
}
