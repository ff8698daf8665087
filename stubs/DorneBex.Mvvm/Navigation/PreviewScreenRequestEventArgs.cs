// Stands in for DorneBex.Mvvm.PreviewScreenRequestEventArgs of the maker's MVVM library: raised before a screen is hidden; may cancel it.
using System.ComponentModel;

namespace DorneBex.Mvvm
{
    public class PreviewScreenRequestEventArgs : CancelEventArgs
    {
        public PreviewScreenRequestEventArgs(ScreenRequest request)
        {
            Request = request;
        }

        public ScreenRequest Request { get; }
    }
}
