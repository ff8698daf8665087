// Stands in for the generated DorneBex.Core.JsCommonCompositionRoot of the maker's core library: registers the library's services.
using Microsoft.Extensions.DependencyInjection;

namespace DorneBex.Core
{
    public static class JsCommonCompositionRoot
    {
        public static IServiceCollection Compose(IServiceCollection services)
        {
            return services;
        }
    }
}
