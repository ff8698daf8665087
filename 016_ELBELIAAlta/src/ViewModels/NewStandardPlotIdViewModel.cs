/*
 * Declares an empty view model that adds nothing to ViewModelBase.
 */
using GalaSoft.MvvmLight;

namespace ELBELIA.Alta.ViewModels
{
    public class NewStandardPlotIdViewModel : ViewModelBase
    {
    }
}
