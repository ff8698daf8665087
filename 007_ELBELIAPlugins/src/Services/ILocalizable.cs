/*
 * Receives a locale name so an implementer can switch language.
 */
namespace ELBELIA.Plugins.Services
{
    public interface ILocalizable
    {
        void SetLocale(string localeName);
    }
}
