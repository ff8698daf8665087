/*
 * Holds commands keyed by their CommandKey, at most one per key, and hands them out by key or by
 * type; enumerating it is how VCGCommandProcessor.ActivateCommands reaches every registered
 * command.
 */
namespace ELBELIA.Devices.VCG.Commands
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    using ELBELIA.Devices.VCG.Properties;

    public class VCGCommandRegistry : IEnumerable<VCGCommand>
    {
        private readonly Dictionary<int, VCGCommand> _registeredCommands = new Dictionary<int, VCGCommand>();

        public VCGCommand this[int key] => _registeredCommands[key];

        public T Get<T>() where T : VCGCommand => _registeredCommands.Values.OfType<T>().FirstOrDefault();

        public T Get<T>(int key) where T : VCGCommand => (T)_registeredCommands[key];

        public T RegisterCommand<T>(T command) where T : VCGCommand
        {
            if(_registeredCommands.ContainsKey(command.CommandKey))
            {
                VCGCommand cmd = _registeredCommands[command.CommandKey];
                // VCGCommand equality compares CommandKey and runtime type, so a second instance
                // of the same type is accepted and returned as given while the stored one is kept;
                // a different type on that key throws.
                if(ReferenceEquals(cmd, command) || Equals(cmd, command))
                    return command;
                throw new ArgumentException(string.Format(Resources.VCGCommandRegistry_RegisterCommand__0__cannot_be_registered_with_command_key__1__because__2__is_already_registered_using_that_key, command, command.CommandKey, cmd));
            }
            _registeredCommands.Add(command.CommandKey, command);
            return command;
        }


        public IEnumerator<VCGCommand> GetEnumerator() => _registeredCommands.Values.GetEnumerator();


        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Removes whatever command holds this key, even if it is another instance; a key that is
        /// not present is left as is.
        /// </summary>
        public void UnregisterCommand(VCGCommand command) => _registeredCommands.Remove(command.CommandKey);

        public bool IsRegistered(VCGCommand command) => _registeredCommands.ContainsKey(command.CommandKey);
    }
}
