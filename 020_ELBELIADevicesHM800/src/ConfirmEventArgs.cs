/*
 * Event data whose only payload is a settable Handled flag.
 */
using System;

namespace ELBELIA.Devices.HM800
{
    public class ConfirmEventArgs : EventArgs
    {
        public bool Handled { get; set; }
    }
}
