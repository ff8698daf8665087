/*
 * Event data for a sync-value change, carrying the handler, the parsed data and the finalizer.
 * SyncValue is copied from the data at construction. Equality and hashing use only SyncValue and
 * Handler, so two events from the same handler with the same sync value compare equal even when
 * their data or finalizer differ.
 */
namespace ELBELIA.Devices.HM800.Commands.Handlers
{
    using System;
    using JetBrains.Annotations;

    public class SynchronizableHandlerEventArgs : EventArgs, IEquatable<SynchronizableHandlerEventArgs>
    {
        public SynchronizableHandlerEventArgs(
            ISynchronizableHandler handler, ISynchronizationHandlerData data, IModuleCommandFinalizer commandFinalizer)
        {
            CommandFinalizer = commandFinalizer;
            Handler = handler;
            Data = data;
            // Data is dereferenced here, so a null data argument throws. SyncValue is an int copy
            // and does not follow later changes to the data.
            SyncValue = Data.SynchronizationValue;
        }

        public int SyncValue { get; }

        public ISynchronizationHandlerData Data { get; }

        public ISynchronizableHandler Handler { get; }

        public IModuleCommandFinalizer CommandFinalizer { get; }

        public bool Equals(SynchronizableHandlerEventArgs other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // object.Equals handles a null Handler on either side before calling the handler's own
            // Equals.
            return SyncValue == other.SyncValue && Equals(Handler, other.Handler);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Requires an exact type match, so a subclass instance never equals a base-class
            // instance.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((SynchronizableHandlerEventArgs)obj);
        }

        // ReSharper disable once NonReadonlyMemberInGetHashCode
        public override int GetHashCode()
        {
            // ReSharper disable NonReadonlyMemberInGetHashCode
            unchecked
            {
                // SyncValue is multiplied by 397 and XORed with the handler's hash; unchecked lets
                // the product wrap instead of throwing on overflow.
                return (SyncValue * 397) ^ (Handler != null ? Handler.GetHashCode() : 0);
            }
            // ReSharper restore NonReadonlyMemberInGetHashCode
        }

        public static bool operator ==(SynchronizableHandlerEventArgs left, SynchronizableHandlerEventArgs right)
        {
            // The static object.Equals handles null operands, then calls the Equals(object)
            // override.
            return Equals(left, right);
        }

        public static bool operator !=(SynchronizableHandlerEventArgs left, SynchronizableHandlerEventArgs right)
        {
            return !Equals(left, right);
        }
    }
}
