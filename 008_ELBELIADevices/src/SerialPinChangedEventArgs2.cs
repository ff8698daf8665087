/*
 * Event data carrying a SerialPinChange2 code and, optionally, the CD, CTS and DSR line states
 * reported with the change.
 */
using System;

namespace ELBELIA.Devices
{
    public class SerialPinChangedEventArgs2 : EventArgs
    {
        public SerialPinChangedEventArgs2(SerialPinChange2 eventCode)
        {
            EventType = eventCode;
        }

        public SerialPinChangedEventArgs2(SerialPinChange2 eventCode, bool cdHolding, bool ctsHolding, bool dsrHolding)
        : this(eventCode)
        {
            CdHolding = cdHolding;
            CtsHolding = ctsHolding;
            DsrHolding = dsrHolding;
        }

        /// <summary>
        /// These three stay null when the single-argument constructor is used, which tells "not
        /// reported" apart from false.
        /// </summary>
        public bool? CdHolding { get; }
        public bool? CtsHolding { get; }
        public bool? DsrHolding { get; }
        public SerialPinChange2 EventType { get; }
    }
}
