/*
 * Runs device commands on behalf of scripts, blocking until each completes, re-running commands
 * whose wait result asks for a retry, and turning timeouts and aborts into HM800ScriptException.
 * After commands finish, it waits on the device's attached data-processing handle when the device
 * is an HMGrainGage. Device and logger are fixed at construction and shared by all methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.HM800.Commands.Handlers;

namespace ELBELIA.Devices.HM800.Python
{
    /// <summary>
    /// Generic over the plot collector type so derived script controls get a typed Device.
    /// </summary>
    public class HM800ControlBase<T> where T : PlotCollector
    {
        #region Constructors

        public HM800ControlBase(T device, IDeviceLogger logger)
        {
            Device = device;
            Logger = logger;
        }

        #endregion Constructors
        #region Properties

        protected T Device { get; private set; }

        protected IDeviceLogger Logger { get; private set; }

        #endregion Properties
        #region Methods

        /// <summary>
        /// Does nothing unless Device is an HMGrainGage with a non-null handle; WaitOne returns
        /// after the timeout even if the handle is never signalled, and its result is ignored.
        /// </summary>
        protected void AwaitExternalProcesses(int timeout = 15000)
        {
            ((object)Device as HMGrainGage)?.AttachedDataProcessingHandle?.WaitOne(timeout);
        }

        /// <summary>
        /// Each round invokes every pending command factory, waits on all results together, and
        /// keeps only those reporting Retry for the next round; the loop ends once a round produces
        /// no retries.
        /// </summary>
        public virtual void ExecuteMultiple(IList<Func<IDeviceCommandResult>> commands, int timeout)
        {
            if (commands == null || commands.Count == 0)
            {
                return;
            }

            // Copied so that replacing workingList with the retry list never alters the caller's
            // list.
            var workingList = new List<Func<IDeviceCommandResult>>(commands);

            while (workingList.Count > 0)
            {
                // Invoking command() inside Select sends each pending command again on every
                // round.
                var commandResults = CommandHandler.WaitOnMultipleResults(workingList.Select(command => command()).ToList(), true, timeout);
                if (commandResults.Item1 == CommandHandlerWaitResult.Timeout)
                {
                    Logger.Error("Script timed out");
                    throw new HM800ScriptException("The script timed out.", commandResults.Item1);
                }

                if (commandResults.Item1 == CommandHandlerWaitResult.Aborted)
                {
                    Logger.Error("Script was aborted");
                    throw new HM800ScriptException("The script was aborted.", commandResults.Item1);
                }

                var retries = new List<Func<IDeviceCommandResult>>();
                for (var i = 0; i < workingList.Count; i++)
                {
                    // A result list shorter than the command list is treated as a timeout of the
                    // missing commands.
                    if (i > commandResults.Item2.Count - 1)
                    {
                        Logger.Error("The command index did not exist in the command results.  The command likely did not complete successfully or timed out.");
                        throw new HM800ScriptException("The script commands timed out", commandResults.Item1);
                    }

                    var commandHandlerWaitResult = commandResults.Item2[i];
                    // Example: three commands with results Success, Retry and Failed give one
                    // warning and a second round with just the middle command.
                    if (commandHandlerWaitResult == CommandHandlerWaitResult.Retry)
                    {
                        retries.Add(workingList[i]);
                    }
                    else if (commandHandlerWaitResult != CommandHandlerWaitResult.Success)
                    {
                        Logger.WarnFormatted("A script command did not complete successfully: {0}", commandHandlerWaitResult);
                    }
                }

                if (retries.Count > 0)
                {
                    Logger.WarnFormatted("Retrying {0} script commands", retries.Count);
                }

                workingList = retries;
            }

            // Uses the default 15000 ms wait, unlike Execute, which passes its own timeout.
            AwaitExternalProcesses();
        }

        /// <summary>
        /// Re-runs the same command while the wait result is 2; 1 and 3 end in an exception, and
        /// any other value returns the last result. The wait results placed on the exceptions show
        /// 1 as timeout and 3 as abort.
        /// </summary>
        public IDeviceCommandResult Execute(Func<IDeviceCommandResult> command, int timeout, IModuleCommandFinalizer finalizer = null, string errorMessage = null)
        {
            var retry = true;
            IDeviceCommandResult result = null;
            while (retry)
            {
                result = command();
                var waitResult = CommandHandlerModule.wait_on_result(result, true, timeout);
                retry = false;
                if (waitResult == 1)
                {
                    Logger.Error("Script timed out");
                    // The caller's message, if any, gets a prefix, e.g. "valve" becomes "Script
                    // timeout: valve".
                    errorMessage = errorMessage == null ? "The script timed out" : string.Format("Script timeout: {0}", errorMessage);
                    var exception = new HM800ScriptException(errorMessage, CommandHandlerWaitResult.Timeout) { Result = result };

                    // Only the timeout path finalizes the command, before throwing, so the
                    // finalizer sees the same exception the caller gets.
                    FinalizeCommand(finalizer, result, exception);
                    throw exception;
                }

                if (waitResult == 3)
                {
                    Logger.Error("Script aborted");
                    errorMessage = errorMessage == null ? "The script was aborted" : string.Format("Script abort: {0}", errorMessage);
                    throw new HM800ScriptException(errorMessage, CommandHandlerWaitResult.Aborted) { Result = result };
                }
                
                if (waitResult == 2)
                {
                    retry = true;
                }
            }

            AwaitExternalProcesses(timeout);
            return result;
        }

        private void FinalizeCommand(IModuleCommandFinalizer finalizer, IDeviceCommandResult result, HM800ScriptException ex)
        {
            if (finalizer != null)
            {
                // A null result yields no key, which is logged instead of finalizing.
                int? commandKey = result?.CommandKey;
                if (commandKey.HasValue)
                {
                    finalizer.Finalize(commandKey.Value, ex);
                }
                else
                {
                    Logger.Error("No command key found to finalize command");
                }
            }
        }

        #endregion Methods
    }
}
