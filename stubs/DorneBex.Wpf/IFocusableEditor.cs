// Stands in for DorneBex.Wpf.IFocusableEditor of the maker's WPF library: an editor element that can take focus and move its caret.
using System;
using System.Windows.Threading;

namespace DorneBex.Wpf
{
    public interface IFocusableEditor
    {
        Dispatcher Dispatcher { get; }

        event EventHandler? GotFocus;

        event EventHandler? LostFocus;

        bool Focus();

        bool MoveLeft();

        bool MoveRight();

        void SelectAll();

        void UpdateSource();

        void UpdateTarget();
    }
}
