// Stands in for DorneBex.Mvvm.IDispatcher of the maker's MVVM library: runs work on the UI thread.
using System;

namespace DorneBex.Mvvm
{
    public interface IDispatcher
    {
        bool CheckAccess();

        void Invoke(Action action);

        T Invoke<T>(Func<T> func);

        void BeginInvoke(Action action);
    }
}
