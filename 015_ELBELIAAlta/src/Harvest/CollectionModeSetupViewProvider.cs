using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.ViewModels.HarvestSetup;
using ELBELIA.Alta.Views.HarvestSetup;
using ELBELIA.Alta.Views.TrialSetup;
using ELBELIA.Devices;
using JS.Common.Logging;

namespace ELBELIA.Alta.Harvest
{
    /// <summary>
    /// Setup step that picks plot or strip collection. It is always valid because exactly one mode
    /// is always selected.
    /// </summary>
    public class CollectionModeSetupViewProvider : HarvestSetupViewProvider
    {
        private CollectionModeSelector _collectionModeSelector;
        private CollectionModeSelectorViewModel _vm;

        public override string Caption
        {
            get { return Properties.Resource.SelectCollectionMode_CollectionModeSetupViewProvider_Caption; }
        }

        public override bool IsValid
        {
            get { return true; }
        }

        protected override object BuildView()
        {
            _collectionModeSelector = new CollectionModeSelector();
            _vm = new CollectionModeSelectorViewModel();
            _collectionModeSelector.DataContext = _vm;
            return _collectionModeSelector;
        }

        public CollectionMode CollectionMode
        {
            // Gives Plot before the view has been built, which matches the view model's default.
            get  {  return _vm == null ? CollectionMode.Plot : _vm.IsPlotMode ? CollectionMode.Plot : CollectionMode.Strip; }
        }
    }
}
