// Stands in for Dapplo.Microsoft.Extensions.Hosting.Wpf's IWpfBuilder extensions: the application and window types to run.
using System.Windows;

namespace Dapplo.Microsoft.Extensions.Hosting.Wpf;

public static class WpfBuilderExtensions
{
    public static IWpfBuilder UseApplication<TApplication>(this IWpfBuilder wpfBuilder) where TApplication : Application
    {
        wpfBuilder.ApplicationType = typeof(TApplication);
        return wpfBuilder;
    }

    public static IWpfBuilder UseWindow<TWindow>(this IWpfBuilder wpfBuilder) where TWindow : Window
    {
        wpfBuilder.WindowTypes.Add(typeof(TWindow));
        return wpfBuilder;
    }
}
