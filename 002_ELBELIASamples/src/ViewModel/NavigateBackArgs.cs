/*
 * Carries one settable Stop flag for a back-navigation request.
 */
using GalaSoft.MvvmLight;

namespace ELBELIA.Samples.ViewModel
{
    public class NavigateBackArgs
    {
        public bool Stop { get; set; }
    }
}
