/*
 * Event data holding an exception and two flags, Handled and Abort, that handlers can set.
 */
namespace ELBELIA.Devices.HM800
{
    using System;
    public class ConnectFailedEventArgs : EventArgs
    {
        public bool Handled { get; set; }

        public Exception Exception { get; set; }

        public bool Abort { get; set; }
    }
}
