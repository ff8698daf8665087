/*
 * Adds sync-value tracking to the keyed CAN reply handler. The ParseCanData override calls the
 * subclass's out-parameter overload. On success it stores the parsed data as LastParsedData, and
 * if the data's SynchronizationValue differs from SyncValue it updates SyncValue and raises
 * SyncValueChanged, unless the new value is 0. SyncValue starts at -1 and Reset returns to that
 * state, so the first parsed value counts as a change unless it is itself -1. HasDataChanged lets
 * subclasses compare fresh data with the last parse.
 */
namespace ELBELIA.Devices.HM800.Commands.Handlers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using ELBELIA.Devices.HM800.Modules;
    using JetBrains.Annotations;

    public abstract class SynchronizableCommandHandler<T> : ModuleCommandKeyReplyHandler<T>, ISynchronizableHandler
        where T : DeviceModule
    {
        protected SynchronizableCommandHandler(
            int commandKey, IEnumerable<short> commandIds, T module)
            : base(commandKey, commandIds, module)
        {
            // -1 marks that no sync value has been received yet.
            SyncValue = -1;
        }
        protected SynchronizableCommandHandler(
            int commandKey, short commandId, T module)
            : base(commandKey, commandId, module)
        {
            SyncValue = -1;
        }

        /// <summary>
        /// Returns to the just-constructed state, so the next successful parse is compared against
        /// -1 and no previous data.
        /// </summary>
        public virtual void Reset()
        {
            SyncValue = -1;
            LastParsedData = null;
        }

        public int SyncValue { get; protected set; }

        public event EventHandler<SynchronizableHandlerEventArgs> SyncValueChanged;

        protected internal override bool ParseCanData([NotNull] bool unsolicited, [NotNull] CanData data, [NotNull] IModuleCommandFinalizer commandFinalizer)
        {
            ISynchronizationHandlerData parsedData;

            if (ParseCanData(unsolicited, data, commandFinalizer, out parsedData))
            {
                var newSync = parsedData.SynchronizationValue;
                // LastParsedData is replaced on every successful parse, even when the sync value
                // has not changed.
                LastParsedData = parsedData;

                if (SyncValue != newSync)
                {
                    Module.Logger.DebugFormatted("Sync value changed from {0:X2} to {1:X2}: {2}", SyncValue, newSync, parsedData);
                    SyncValue = newSync;

                    // A change to 0 updates SyncValue but raises no event. Example: -1 → 5 raises
                    // the event, 5 → 0 only logs, and 0 → 5 raises it again.
                    if (SyncValue != 0)
                    {
                        RaiseSyncValueChanged(new SynchronizableHandlerEventArgs(this, parsedData, commandFinalizer));
                    }
                    else
                    {
                        Module.Logger.DebugFormatted("Sync value reset to 0 on {0}:{1}", GetType().Name, parsedData);
                    }
                }

                return true;
            }

            // The subclass did not parse the packet, so SyncValue and LastParsedData stay as they
            // were.
            return false;
        }

        protected abstract bool ParseCanData([NotNull] bool unsolicited, [NotNull] CanData data, [NotNull] IModuleCommandFinalizer commandFinalizer, out ISynchronizationHandlerData parsedData);

        public ISynchronizationHandlerData LastParsedData { get; protected set; }

        protected virtual void RaiseSyncValueChanged(SynchronizableHandlerEventArgs e)
        {
            SyncValueChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Returns true when nothing was parsed before or the sync values differ. Returns false
        /// only when the sync values match and the data compares equal. Matching sync values with
        /// different data still return true, but a warning is logged.
        /// </summary>
        protected bool HasDataChanged(ISynchronizationHandlerData outData)
        {
            if (LastParsedData == null)
            {
                return true;
            }

            if (LastParsedData.SynchronizationValue == outData.SynchronizationValue)
            {
                if (LastParsedData.Equals(outData))
                {
                    return false;
                }
                else
                {
                    Module.Logger.WarnFormatted("Sync value '{0}' did not change but data for {1} did change",
                        outData.SynchronizationValue, GetType().Name);
                }
            }

            return true;
        }
    }
}
