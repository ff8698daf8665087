// Stands in for DorneBex.Mvvm.ViewContextCleanEventArgs of the maker's MVVM library.
using System;

namespace DorneBex.Mvvm
{
    public class ViewContextCleanEventArgs : EventArgs
    {
        public ViewContextCleanEventArgs(ViewContext context)
        {
            Context = context;
        }

        public ViewContext Context { get; }
    }
}
