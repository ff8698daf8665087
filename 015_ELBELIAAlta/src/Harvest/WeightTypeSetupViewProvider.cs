/*
 * A harvest setup page for the weight type; it is always valid, and RepetitiveWeight reads the
 * selector view model that BuildView makes.
 */
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.ViewModels.HarvestSetup;
using ELBELIA.Alta.Views.HarvestSetup;

namespace ELBELIA.Alta.Harvest
{
    public class WeightTypeSetupViewProvider : HarvestSetupViewProvider
    {
        WeightTypeSelectorViewModel _vm;
        private WeightTypeSelector _weightTypeSelector;

        public override string Caption => Resource.SelectWeightType_WeightTypeSetupViewProvider_Caption;

        public override bool IsValid => true;

        protected override object BuildView()
        {
            _weightTypeSelector = new WeightTypeSelector();
            _vm = new WeightTypeSelectorViewModel();
            _weightTypeSelector.DataContext = _vm;
            return _weightTypeSelector;
        }

        /// <summary>
        /// False until BuildView has made the view model.
        /// </summary>
        public bool RepetitiveWeight => _vm != null && _vm.RepetitiveWeight;
    }
}
