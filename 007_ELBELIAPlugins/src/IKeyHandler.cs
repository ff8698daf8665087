using System.Windows.Input;

namespace ELBELIA.Plugins
{
    /// <summary>
    /// Receives the key presses of the application while enabled.
    /// </summary>
    public interface IKeyHandler
    {
        void HandleKeyPress(Key key, ModifierKeys modifierKeys);
    }
}
