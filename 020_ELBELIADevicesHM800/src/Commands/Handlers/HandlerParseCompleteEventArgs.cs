/*
 * Event data holding one ISynchronizationHandlerData. It is set at construction and can be
 * replaced through the public Data setter.
 */
namespace ELBELIA.Devices.HM800.Commands.Handlers
{
    using System;
    public class HandlerParseCompleteEventArgs : EventArgs
    {
        public HandlerParseCompleteEventArgs(ISynchronizationHandlerData data)
        {
            Data = data;
        }

        public ISynchronizationHandlerData Data { get; set; }
    }
}
