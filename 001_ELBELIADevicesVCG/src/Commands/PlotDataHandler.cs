/*
 * Provides the shared base for decoders of plot data frames. ProcessReply pads each frame to eight
 * bytes, drops repeats and frames with a zero low part, and calls the subclass Parse. It warns
 * when Parse leaves the sync value unchanged. The generic subclass binds a device, builds a logger
 * named after the handler, and works out which observer a frame belongs to.
 */
using static ELBELIA.Devices.VCG.VCG;
using System;
using System.Linq;
using System.Text;
using JS.Common;

namespace ELBELIA.Devices.VCG.Commands
{
    public abstract class PlotDataHandler
    {
        protected PlotDataHandler(Tpdo2 command)
        {
            // The name is the runtime type name with "Handler" removed, so PlotBulkDensityHandler
            // becomes PlotBulkDensity.
            Name = GetType().Name.Replace("Handler", string.Empty);
            Command = command;
        }

        public abstract GrainGageDataType DataType { get; }

        public abstract bool Required { get; }

        public string Name { get; }

        public Tpdo2 Command { get; }

        public IDeviceLogger Logger { get; protected set; }

        public int SyncValue { get; protected set; }
        protected long LastReceived { get; private set; } = 0;

        public void ProcessReply(CanData data)
        {
            // Short frames are zero-padded to eight bytes so the whole payload packs into one
            // 64-bit value for comparison.
            var all = data.Data.ToList();
            while (all.Count < 8) all.Add(0x00);
            var val = all.ToArray().ToInt64();

            // A frame identical to the previous one is ignored, as is any frame whose packed value
            // has its low 24 bits all zero.
            if (val == LastReceived || (val & 0xFFFFFF) == 0) return;

            var previousSyncValue = SyncValue;
            Parse(data);
            if (previousSyncValue == SyncValue)
            {
                Logger.Warn($"{Name}'s sync value did not change from {previousSyncValue:X2} but the data changed to [{BitConverter.ToString(data.Data)}] from [{BitConverter.ToString(LastReceived.GetBytes())}]");
            }
            // The last-received value is updated only after Parse runs, so the warning above can
            // show the previous frame.
            LastReceived = val;
        }

        protected abstract void Parse(CanData data);

        /// <summary>
        /// Clearing both values lets the next frame be parsed even if it matches the last frame
        /// received.
        /// </summary>
        protected internal void Reset()
        {
            SyncValue = 0;
            LastReceived = 0;
        }
    }

    public abstract class PlotDataHandler<T> : PlotDataHandler
        where T : VCGDevice
    {
        protected PlotDataHandler(VCG.Tpdo2 command, T h2)
            : base(command)
        {
            H2 = h2;
            Logger = h2.LoggerProvider.GetDeviceLogger(Name);
        }

        public T H2 { get; }

        public Tpdo2Command Tpdo2 => H2.VcgCommands.H2PlotData;

        public int GetObserver(CanData data)
        {
            // Bit 7 of byte 0 selects observer 2, and otherwise observer 1. A mismatch with the
            // state info or with the device's current observer is only logged, and the frame's own
            // bit decides the result.
            var observer = data.Data[0].IsBitSet(7) ? 2 : 1;
            var stateInfoObserver = H2.VcgCommands.H2StateInfo.IsRightActive ? 2 : 1;
            if (H2.VcgCommands.H2StateInfo.IsRightActive && observer != 2)
            {
                Logger.Warn($"Data indicated to be for observer {observer} but the TPDO1 state info states it should be for observer {stateInfoObserver}");
            }

            if (H2.CurrentObserver != observer)
            {
                Logger.Warn($"The current observer {H2.CurrentObserver} does not match the reported observer {observer}");
            }

            return observer;
        }
    }
}
