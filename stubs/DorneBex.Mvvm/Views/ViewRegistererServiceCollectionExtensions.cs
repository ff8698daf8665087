// Stands in for the AddViewRegisterer extension of the maker's MVVM library.
using Microsoft.Extensions.DependencyInjection;

namespace DorneBex.Mvvm
{
    public static class ViewRegistererServiceCollectionExtensions
    {
        /// <summary>Registerers are resolved as IViewRegisterer in the order they were added.</summary>
        public static IServiceCollection AddViewRegisterer<T>(this IServiceCollection services) where T : class, IViewRegisterer
            => services.AddSingleton<IViewRegisterer, T>();
    }
}
