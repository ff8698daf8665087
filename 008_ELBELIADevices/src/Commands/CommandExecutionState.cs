using System;

namespace ELBELIA.Devices.Commands
{
    public enum CommandExecutionResult
    {
        /// <summary>The command was sent; its reply completes it.</summary>
        Success,

        /// <summary>The same command is already waiting for its reply.</summary>
        Pending,

        /// <summary>The command could not be sent.</summary>
        Failure
    }

    /// <summary>
    /// What happened when a command was handed to the device: sent, already pending, or failed
    /// with an exception.
    /// </summary>
    public class CommandExecutionState
    {
        public static readonly CommandExecutionState Success = new CommandExecutionState(CommandExecutionResult.Success);

        public static readonly CommandExecutionState Pending = new CommandExecutionState(CommandExecutionResult.Pending);

        public CommandExecutionState(CommandExecutionResult result)
        {
            Result = result;
        }

        public CommandExecutionState(Exception exception)
        {
            Result = exception == null ? CommandExecutionResult.Success : CommandExecutionResult.Failure;
            Exception = exception;
        }

        public CommandExecutionResult Result { get; }

        public Exception Exception { get; }

        public override string ToString()
        {
            return Exception != null ? $"{Result}: {Exception.Message}" : Result.ToString();
        }
    }
}
