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

        /// <summary>Set by a screen that dealt with the back request itself; the host then leaves its stack alone.</summary>
        public bool Handled { get; set; }

        /// <summary>With <see cref="Handled"/>: whether the screen did go back (e.g. a level inside itself).</summary>
        public bool DidNavigate { get; set; }
    }
}
