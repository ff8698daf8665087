using DorneBex.Mvvm;

namespace ELBELIA.Plugins.Services
{
    /// <summary>
    /// A navigation setup screen's message; Result holds the navigation set up when it hid, or null.
    /// </summary>
    public interface INavigationSetupMessage : IScreenChangeMessage
    {
        NavigationSetupResult Result { get; set; }

        bool Canceled { get; }
    }
}
