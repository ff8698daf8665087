// Stands in for the TryDispose helper of the maker's MVVM library.
using System;

namespace DorneBex.Mvvm
{
    public static class DisposableHelpers
    {
        /// <summary>Disposes the object if it is disposable; reports whether it was.</summary>
        public static bool TryDispose(this object? obj)
        {
            if (obj is IDisposable disposable)
            {
                disposable.Dispose();
                return true;
            }
            return false;
        }
    }
}
