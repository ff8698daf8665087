/*
 * Holds the plot-or-strip choice as two complementary flags for a pair of options, starting on
 * plot.
 */
using GalaSoft.MvvmLight;

namespace ELBELIA.Alta.ViewModels.HarvestSetup
{
    public class CollectionModeSelectorViewModel : ViewModelBase
    {
        private bool _isPlotMode = true;

        public bool IsPlotMode
        {
            get { return _isPlotMode; }
            set
            {
                _isPlotMode = value;
                RaisePropertyChanged(() => IsPlotMode);
                RaisePropertyChanged(() => IsStripMode);
            }
        }

        public bool IsStripMode
        {
            get { return !_isPlotMode; }
            // Both properties share one field, so setting either one notifies both.
            set { IsPlotMode = !value; }
        }
    }
}
