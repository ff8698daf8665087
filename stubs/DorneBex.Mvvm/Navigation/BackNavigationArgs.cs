// Stands in for DorneBex.Mvvm.BackNavigationArgs of the maker's MVVM library: a back navigation a screen may cancel; also sent to say back availability changed.
using System.ComponentModel;

namespace DorneBex.Mvvm
{
    public class BackNavigationArgs : CancelEventArgs
    {
        public BackNavigationArgs()
        {
        }

        public BackNavigationArgs(ScreenChangeMessage? screen)
        {
            Screen = screen;
        }

        public ScreenChangeMessage? Screen { get; }
    }
}
