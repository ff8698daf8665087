/*
 * Pairs a button label with a command; HasShutdownCommand requires both a non-empty label and a
 * non-null command.
 */
using System.Windows.Input;

namespace ELBELIA.Alta.Views
{
    public class ShutdownRequestEventArgs
    {
        public string ButtonText { get; set; }
        public ICommand Command { get; set; }
        public bool HasShutdownCommand => !string.IsNullOrEmpty(ButtonText) && (Command != null);
    }
}
