/*
 * Creates view models by asking registered plugin factories first and falling back to the service
 * provider. Plugins are held in an immutable list that AddPluginFactory replaces atomically, so
 * lookups read a consistent snapshot while plugins are being added.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using ELBELIA.Plugins;
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using Microsoft.Extensions.DependencyInjection;

namespace ELBELIA.Alta
{
    [Injectable(InjectAs.Singleton)]
    [Injectable<IViewModelFactory>(InjectAs.ForwardSingleton)]
    [Injectable<IPluginHostViewModelFactory>(InjectAs.ForwardSingleton)]
    public class AltaViewModelFactory : IPluginHostViewModelFactory, IViewModelFactory
    {
        private readonly IViewModelFactory _hostViewModelFactory;
        /// <summary>
        /// Reassigned only through ImmutableInterlocked.Update, so a reader sees either the old
        /// list or the new one, never a partial add.
        /// </summary>
        private ImmutableList<IPluginViewModelFactory> _plugins = ImmutableList<IPluginViewModelFactory>.Empty;

        public AltaViewModelFactory(IServiceProvider serviceProvider)
        {
            _hostViewModelFactory = new PrimaryViewModelFactory(serviceProvider);
        }

        public T CreateViewModel<T>() where T : IViewModel
        {
            // The earliest-added plugin whose CanCreateViewModel accepts the type wins; if none
            // accepts it, or no plugins were added, the service provider creates it.
            var factory = _plugins.FirstOrDefault(p => p.CanCreateViewModel(typeof(T))) ?? _hostViewModelFactory;
            return factory.CreateViewModel<T>();
        }

        public IViewModel CreateViewModel(Type viewModelType)
        {
            var factory = _plugins.FirstOrDefault(p => p.CanCreateViewModel(viewModelType)) ?? _hostViewModelFactory;
            return factory.CreateViewModel(viewModelType);
        }

        public void AddPluginFactory(IPluginViewModelFactory factory)
        {
            // Update retries if another thread swapped the list meanwhile, so concurrent adds are
            // not lost; adding the same factory twice keeps both entries.
            ImmutableInterlocked.Update(ref _plugins, l => l.Add(factory));
        }

        private sealed class PrimaryViewModelFactory : IViewModelFactory
        {
            private readonly IServiceProvider _serviceProvider;

            public PrimaryViewModelFactory(IServiceProvider serviceProvider)
            {
                _serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
            }

            public T CreateViewModel<T>() where T : IViewModel
            {
                // GetRequiredService throws when T is not registered in the container, so an
                // unclaimed and unregistered type fails here.
                return _serviceProvider.GetRequiredService<T>();
            }

            public IViewModel CreateViewModel(Type viewModelType)
            {
                return (IViewModel)_serviceProvider.GetRequiredService(viewModelType);
            }
        }
    }
}
