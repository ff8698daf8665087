/*
 * Implemented by input view models that report whether they hold changes or invalid input, raise
 * an event with the old and new value when either flag changes, and can be reset.
 */
using JS.Common;

namespace ELBELIA.ServiceApp.ViewModel
{
    public interface IInputViewModel
    {
        bool HasChanges { get; }
        bool IsInvalid { get; }

        event System.EventHandler<ValueChangedEventArgs<bool>> HasChangesChanged;
        event System.EventHandler<ValueChangedEventArgs<bool>> IsInvalidChanged;

        void Reset();
    }
}
