// Stands in for DorneBex.Mvvm.ViewContextChangedEventArgs of the maker's MVVM library.
using System;

namespace DorneBex.Mvvm
{
    public class ViewContextChangedEventArgs : EventArgs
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
