/*
 * Exposes the NavigatorManager's Navigator as a transient service, so each resolution reads that
 * property again.
 */
#region Using Directives

using ELBELIA.Alta.Navigation;

using DorneBex.Core;

using Microsoft.Extensions.DependencyInjection;

#endregion

namespace ELBELIA.Alta.Managers;

[InjectableComposition]
internal static class NavigatorManagerComposition
{
	public static void Compose(IServiceCollection collection)
	{
		collection.AddTransient(s => s.GetRequiredService<NavigatorManager>().Navigator);
	}
}
