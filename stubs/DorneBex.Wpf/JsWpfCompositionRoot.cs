// Stands in for the generated DorneBex.Wpf.JsWpfCompositionRoot of the maker's WPF library: registers the library's services (the stand-in's WPF types are all created directly; the program registers its own dispatcher).
using Microsoft.Extensions.DependencyInjection;

namespace DorneBex.Wpf
{
    public static class JsWpfCompositionRoot
    {
        public static IServiceCollection Compose(IServiceCollection services) => services;
    }
}
