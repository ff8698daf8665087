/*
 * Supplies the harvest-setup step where the user picks between plot and strip collection. The
 * selector view and its view model are created together on the first request for View. They come
 * through the factory and locator when the injecting constructor supplied them, and are otherwise
 * constructed directly. CollectionMode then reads the user's choice back from that view model.
 */
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.ViewModels;
using ELBELIA.Alta.ViewModels.HarvestSetup;
using ELBELIA.Alta.Views;
using ELBELIA.Alta.Views.HarvestSetup;
using ELBELIA.Devices;
using JS.Common.Logging;

namespace ELBELIA.Alta.Harvest
{
    public class CollectionModeSetupViewProvider : HarvestSetupViewProvider
    {
        private readonly IViewFactory _viewFactory;
        private readonly IViewModelLocator _locator;
        private IView _collectionModeSelector;
        private CollectionModeSelectorViewModel _vm;

        public CollectionModeSetupViewProvider()
        {
        }

        /// <summary>
        /// The view comes from the factory and its view model from the locator.
        /// </summary>
        public CollectionModeSetupViewProvider(IViewFactory viewFactory, IViewModelLocator locator)
        {
            _viewFactory = viewFactory ?? throw new System.ArgumentNullException(nameof(viewFactory));
            _locator = locator ?? throw new System.ArgumentNullException(nameof(locator));
        }

        /// <summary>
        /// The program's form: the selector and its view model need no services, so they are
        /// built directly.
        /// </summary>
        public CollectionModeSetupViewProvider(DorneBex.Mvvm.IViewFactory viewFactory, DorneBex.Mvvm.IViewModelLocator locator)
            : this()
        {
        }

        public override string Caption
        {
            get { return Properties.Resource.SelectCollectionMode_CollectionModeSetupViewProvider_Caption; }
        }

        /// <summary>
        /// The step never blocks moving on, so ValidityChanged is never raised from here.
        /// </summary>
        public override bool IsValid
        {
            get { return true; }
        }

        protected override object BuildView()
        {
            // Both services are null after the parameterless constructor or the DorneBex
            // constructor, and a null service is what selects direct construction here.
            _collectionModeSelector = _viewFactory != null ? _viewFactory.GetView<CollectionModeSelector>() : new CollectionModeSelector();
            _vm = _locator != null ? _locator.GetFromKernel<CollectionModeSelectorViewModel>(MelbevoViewContext.HarvestSetup) : new CollectionModeSelectorViewModel();
            _collectionModeSelector.DataContext = _vm;
            return _collectionModeSelector;
        }

        public CollectionMode CollectionMode
        {
            // Reports Plot until BuildView has run, which matches the view model's own default, so
            // reading this before the view exists still gives a definite mode.
            get  {  return _vm == null ? CollectionMode.Plot : _vm.IsPlotMode ? CollectionMode.Plot : CollectionMode.Strip; }
        }
    }
}
