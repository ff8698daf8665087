/*
 * Carries a halted flag and an optional message; CciModule passes a null message when a halt is
 * cleared.
 */
using System;

namespace ELBELIA.Devices.VCG
{
    public class CollectionHaltedEventArgs : EventArgs
    {
        public string Message
        {
            get;
        }
        public bool IsHalted
        {
            get;
        }
        public CollectionHaltedEventArgs(string message, bool isHalted)
        {
            Message = message;
            IsHalted = isHalted;
        }
    }
}
