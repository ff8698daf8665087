// Stands in for the builder of Dapplo.Microsoft.Extensions.Hosting.Wpf.
namespace Dapplo.Microsoft.Extensions.Hosting.Wpf;

internal sealed class WpfBuilder : IWpfBuilder
{
    public Type? ApplicationType { get; set; }

    public IList<Type> WindowTypes { get; } = new List<Type>();
}
