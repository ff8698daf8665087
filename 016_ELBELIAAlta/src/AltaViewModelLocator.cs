/*
 * Keeps a single shared CycleButtonStateMachine and HarvestViewModel for the
 * MelbevoViewContext.Harvest context and forwards every other request to an inner DorneBex
 * ViewModelLocator. Both are created lazily through the view model factory and reused until
 * ViewContextHub raises ViewContextCleaning for Harvest, which disposes them and clears the
 * fields. The constructor subscribes to that static event and Dispose unsubscribes.
 */
using System;
using ELBELIA.Alta.ViewModels;
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using ViewModelLocator = DorneBex.Mvvm.ViewModelLocator;
using Microsoft.Extensions.Logging;
using static DorneBex.Mvvm.ViewContextHub;

namespace ELBELIA.Alta
{
    [Injectable(InjectAs.Singleton)]
    [Injectable<IViewModelLocator>(InjectAs.ForwardSingleton)]
    public sealed class AltaViewModelLocator : IViewModelLocator, IDisposable
    {
        private readonly IViewModelFactory _viewModelFactory;
        private readonly ViewModelLocator _viewModelLocator;

        /// <summary>
        /// Null until first requested, and again after a Harvest cleaning disposes them.
        /// </summary>
        private CycleButtonStateMachine? _cycleButtonStateMachine;
        private HarvestViewModel? _harvestViewModel;

        public AltaViewModelLocator(IViewModelFactory viewModelFactory, ILoggerFactory loggerFactory)
        {
            _viewModelFactory = viewModelFactory;
            _viewModelLocator = new(viewModelFactory, loggerFactory.CreateLogger<ViewModelLocator>());

            // The static event keeps a reference to this locator until Dispose removes the
            // handler.
            ViewContextCleaning += WhenViewContextIsCleaning;
        }

        public void Dispose()
        {
            ViewContextCleaning -= WhenViewContextIsCleaning;
        }

        public ViewContext GetViewContext(IDisposable viewModel)
        {
            // Compares by reference, so only the cached instances map to Harvest; any other
            // HarvestViewModel is looked up by the inner locator.
            if (ReferenceEquals(viewModel, _harvestViewModel) || ReferenceEquals(viewModel, _cycleButtonStateMachine)) return MelbevoViewContext.Harvest;
            return _viewModelLocator.GetViewContext(viewModel);
        }

        public T GetViewModel<T>(ViewContext context, bool newInstance = true, Func<T, ViewContext>? onCreateAction = null) where T : IDisposable
        {
            // For these two types in the Harvest context, newInstance and onCreateAction are
            // ignored and the cached instance is returned every time; other types, even in
            // Harvest, go to the inner locator.
            if (context == MelbevoViewContext.Harvest)
            {
                // The cast goes through IDisposable because a concrete class type can't be
                // converted straight to the generic T.
                if (typeof(T) == typeof(CycleButtonStateMachine)) return (T)(IDisposable)GetCycleButtonStateMachine();

                if (typeof(T) == typeof(HarvestViewModel))
                {
                    _harvestViewModel ??= _viewModelFactory.CreateViewModel<HarvestViewModel>();
                    return (T)(IDisposable)GetHarvestViewModel();
                }
            }

            return _viewModelLocator.GetViewModel<T>(context, newInstance, onCreateAction);
        }

        public IViewModel GetViewModel(Type viewModelType, ViewContext context, bool newInstance = true, Func<IDisposable, ViewContext>? onCreateAction = null)
        {
            if (context == MelbevoViewContext.Harvest)
            {
                if (viewModelType == typeof(CycleButtonStateMachine)) return GetCycleButtonStateMachine();

                if (viewModelType == typeof(HarvestViewModel))
                {
                    _harvestViewModel ??= _viewModelFactory.CreateViewModel<HarvestViewModel>();
                    return GetHarvestViewModel();
                }
            }

            return _viewModelLocator.GetViewModel(viewModelType, context, newInstance, onCreateAction);
        }

        /// <summary>
        /// Also used by the DI registrations in HarvestViewModelComposition, so interface-based
        /// resolution gets the same objects as the locator.
        /// </summary>
        internal CycleButtonStateMachine GetCycleButtonStateMachine() =>
            _cycleButtonStateMachine ??= _viewModelFactory.CreateViewModel<CycleButtonStateMachine>();

        internal HarvestViewModel GetHarvestViewModel() =>
            _harvestViewModel ??= _viewModelFactory.CreateViewModel<HarvestViewModel>();

        private void WhenViewContextIsCleaning(object? sender, ViewContextCleanEventArgs e)
        {
            // Only a Harvest cleaning clears the cache. Nulling the fields makes the next request
            // create fresh instances instead of returning disposed ones.
            if (e.Context == MelbevoViewContext.Harvest)
            {
                _cycleButtonStateMachine?.Dispose();
                _cycleButtonStateMachine = null;

                _harvestViewModel?.Dispose();
                _harvestViewModel = null;
            }
        }
    }
}
