/*
 * Carries one key press and the modifier keys held with it, both fixed once constructed.
 */
using System.Windows.Input;

namespace ELBELIA.Alta.Messaging
{
    public class KeyEventMessage
    {
        public KeyEventMessage(Key key, ModifierKeys modifierKeys)
        {
            Key = key;
            ModifierKeys = modifierKeys;
        }

        public Key Key { get; private set; }
        public ModifierKeys ModifierKeys { get; private set; }
    }
}
