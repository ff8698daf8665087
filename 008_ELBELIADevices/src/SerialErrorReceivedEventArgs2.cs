/*
 * Event data carrying a SerialError2 code, fixed at construction.
 */
using System;

namespace ELBELIA.Devices
{
    public class SerialErrorReceivedEventArgs2 : EventArgs
    {
        public SerialErrorReceivedEventArgs2(SerialError2 eventCode)
        {
            EventType = eventCode;
        }

        public SerialError2 EventType { get; }
    }
}
