using Microsoft.Extensions.DependencyInjection;

namespace ELBELIA.Alta
{
    /// <summary>
    /// The composition of the HM800 library's Python scripting. The program resolves none of its
    /// services; the scripts are run by the device plugins themselves.
    /// </summary>
    public static class HmDevicesPythonCompositionRoot
    {
        public static void Compose(IServiceCollection serviceCollection)
        {
        }
    }
}
