// Stands in for DorneBex.Mvvm.ViewContextCleanEventArgs of the maker's MVVM library.
using System;

namespace DorneBex.Mvvm
{
    /// <summary>Handlers may hand asynchronous work to HandleAsync; CleanViewContext awaits it.</summary>
    public class ViewContextCleanEventArgs : AsyncEventArgs
    {
        public ViewContextCleanEventArgs(ViewContext context)
        {
            Context = context;
        }

        public ViewContext Context { get; }
    }
}
