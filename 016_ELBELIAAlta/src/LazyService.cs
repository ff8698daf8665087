using Microsoft.Extensions.DependencyInjection;

namespace ELBELIA.Alta;

/// <summary>
/// Resolves <typeparamref name="T"/> from the container on first use of <see cref="Lazy{T}.Value"/>.
/// </summary>
public sealed class LazyService<T> : Lazy<T>
    where T : notnull
{
    public LazyService(IServiceProvider serviceProvider)
        : base(serviceProvider.GetRequiredService<T>)
    {
    }
}
