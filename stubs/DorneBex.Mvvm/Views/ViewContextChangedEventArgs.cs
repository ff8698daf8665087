// Stands in for DorneBex.Mvvm.ViewContextChangedEventArgs of the maker's MVVM library.
using System;

namespace DorneBex.Mvvm
{
    /// <summary>Handlers may hand asynchronous work to HandleAsync; ChangeViewContextAsync awaits it.</summary>
    public class ViewContextChangedEventArgs : AsyncEventArgs
    {
        public ViewContextChangedEventArgs(ViewContext previous, ViewContext current)
        {
            Previous = previous;
            Current = current;
        }

        public ViewContext Previous { get; }

        public ViewContext Current { get; }
    }
}
