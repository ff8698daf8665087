// Stands in for Dapplo.Microsoft.Extensions.Hosting.Wpf.IWpfService (Dapplo.Microsoft.Extensions.Hosting.Wpf): a service set up on the WPF thread before the application runs.
using System.Windows;

namespace Dapplo.Microsoft.Extensions.Hosting.Wpf;

public interface IWpfService
{
    void Initialize(Application application);
}
