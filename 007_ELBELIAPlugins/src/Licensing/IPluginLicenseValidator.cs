using System.Threading.Tasks;

namespace ELBELIA.Alta.Plugins
{
    /// <summary>
    /// A plugin's own rule on whether the active licence covers what it does; it takes part in every licence check.
    /// </summary>
    public interface IPluginLicenseValidator
    {
        Task<bool> ValidateLicense();
    }
}
