using System;
using System.Collections.Generic;
using ELBELIA.Devices.Commands;

namespace ELBELIA.Devices.HM800.Commands.Handlers
{
    /// <summary>Completes the pending commands of one module executor.</summary>
    public interface IModuleCommandFinalizer
    {
        bool Finalize(int commandKey);

        bool Finalize(int commandKey, Exception error);

        bool Finalize(ModuleCommandFinalizeResult result);

        bool HasCommand(int command);

        Exception TransformException(int command, Exception error);

        bool WasCommandExecutedInDiagnosticMode(int command);
    }

    /// <summary>Parses the replies of one command id.</summary>
    public interface IModuleCommandReplyHandler
    {
        bool HandleError(Exception error, IModuleCommandFinalizer commandFinalizer);

        bool Parse(bool unsolicited, byte[] data, IModuleCommandFinalizer commandFinalizer);
    }

    /// <summary>A reply handler that takes the whole CAN frame and handles several command ids under one key.</summary>
    public interface IModuleCommandKeyReplyHandler : IModuleCommandReplyHandler
    {
        int CommandKey { get; }

        IEnumerable<short> CommandIds { get; }

        bool Parse(bool unsolicited, CanData data, IModuleCommandFinalizer commandFinalizer);
    }

    /// <summary>A reply handler that runs before (lower Order) or after the others of its command id.</summary>
    public interface IOrderedModuleCommandReplyHandler : IModuleCommandReplyHandler
    {
        int Order { get; }
    }
}

namespace ELBELIA.Devices.HM800.Commands.Executors
{
    using ELBELIA.Devices.HM800.Commands.Handlers;

    /// <summary>Runs the commands of one module and routes its replies to the registered handlers.</summary>
    public interface IModuleCommandExecutor
    {
        event EventHandler<CompletedCommandEventArgs<int>> CommandCompleted;

        event EventHandler<CommandEventArgs<int>> CommandExecuted;

        event EventHandler<CommandFailedEventArgs<int>> CommandFailed;

        object Gate { get; }

        CommandProcessor CommandProcessor { get; }

        bool InDiagnosticMode { get; set; }

        byte ModuleAddress { get; }

        string ModuleName { get; }

        bool Finalize(int commandKey);

        bool Finalize(int commandKey, Exception error);

        void HandleError(short command, Exception error);

        bool HasCommand(int command);

        bool Parse(short command, bool unsolicited, byte[] data);

        bool Parse(short command, bool unsolicited, byte[] data, CanData rawData);

        void RegisterReplyHandler(IModuleCommandKeyReplyHandler handler);

        void RegisterReplyHandler(byte command, IModuleCommandReplyHandler handler);

        void RegisterReplyHandler(short command, IModuleCommandReplyHandler handler);

        void ResetCommand(int command);

        void ResetCommands();

        T GetCommandHandler<T>() where T : IModuleCommandReplyHandler;
    }
}

namespace ELBELIA.Devices.HM800.Commands.Handlers
{
    /// <summary>Data parsed from a reply that carries a synchronization value.</summary>
    public interface ISynchronizationHandlerData
    {
        int SynchronizationValue { get; }
    }

    /// <summary>A handler whose replies carry a synchronization value other handlers wait on.</summary>
    public interface ISynchronizableHandler
    {
        int SyncValue { get; }

        ISynchronizationHandlerData LastParsedData { get; }

        event EventHandler<SynchronizableHandlerEventArgs> SyncValueChanged;

        void Reset();
    }
}
