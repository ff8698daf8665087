/*
 * Holds one flag, off at first, for whether repeated weights are taken; each assignment raises
 * PropertyChanged, even when the value is unchanged.
 */
using GalaSoft.MvvmLight;

namespace ELBELIA.Alta.ViewModels.HarvestSetup
{
    public class WeightTypeSelectorViewModel : ViewModelBase
    {
        private bool _repetitiveWeight;

        public bool RepetitiveWeight
        {
            get { return _repetitiveWeight; }
            set
            {
                _repetitiveWeight = value;
                RaisePropertyChanged(() => RepetitiveWeight);
            }
        }
    }
}
