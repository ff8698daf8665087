// Stands in for Dapplo.Microsoft.Extensions.Hosting.Wpf.IWpfBuilder (Dapplo.Microsoft.Extensions.Hosting.Wpf): what ConfigureWpf is told to run.
namespace Dapplo.Microsoft.Extensions.Hosting.Wpf;

public interface IWpfBuilder
{
    Type? ApplicationType { get; set; }

    IList<Type> WindowTypes { get; }
}
