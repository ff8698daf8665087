using MaterialDesignThemes.Wpf;

namespace ELBELIA.Alta.Views
{
    /// <summary>
    /// The base of the program's windows: a window of the program's material theme.
    /// </summary>
    public class MelbevoWindow : MaterialWindow
    {
    }
}
