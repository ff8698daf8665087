// Stands in for Dapplo.Microsoft.Extensions.Hosting.Wpf.IWpfShell (Dapplo.Microsoft.Extensions.Hosting.Wpf): marks the window the application runs with.
namespace Dapplo.Microsoft.Extensions.Hosting.Wpf;

public interface IWpfShell
{
}
