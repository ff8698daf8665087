// Stands in for the DisposeWith helper of the maker's MVVM library (namespace System, where every 016 caller sees it): ties a disposable to a view model's lifetime.
using DorneBex.Mvvm.ViewModel;

namespace System
{
    public static class DisposeWithExtensions
    {
        /// <summary>Disposes <paramref name="disposable"/> together with <paramref name="owner"/>.</summary>
        public static T DisposeWith<T>(this T disposable, ViewModelBase owner) where T : IDisposable
        {
            owner.Own(disposable);
            return disposable;
        }
    }
}
