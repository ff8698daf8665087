/*
 * Handles kernel TPDO4 frames from one VCG hardware module, addressed by node id. CAN-status
 * frames update five byte-valued diagnostic properties on the module, and rising error counts
 * raise a throttled device warning. Debug-stream frames are queued to a background thread, started
 * on the first such frame. That thread appends the bytes to a ring buffer, raises
 * DebugStreamDataReceived, and logs complete text lines to the "VCG" device logger.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.Properties;
using ELBELIA.Devices.VCG;
using JS.Common;

namespace ELBELIA.Devices.VCG.Commands
{
    public class Tpdo4KernelCommand : VCGCommand
    {
        private readonly VCGHardwareModule _module;
        private readonly Stopwatch _timer = new Stopwatch();
        
        public RingBuffer<byte> DebugDataBuffer { get; }
        
        private const int DebugDataBufferSize = 1000;
        
        public Tpdo4KernelCommand(VCGHardwareModule module, byte address)
            : base(VCG.GetKernelCommandKey(address, 1152), module)
        {
            ReceiverNodeId = address;
            _module = module;

            // The five properties are registered under the same names as the byte properties
            // below. The three error values are also placed under this module's system diagnostics
            // grouping.
            var deviceDomain = new DevicePropertyGrouping("System", module.DisplayName);

            _module.RegisterDetachedProperty<byte>("CanStatus", new DevicePropertyMetadata(Resource.CANStatus));

            _module.RegisterDetachedProperty<byte>("CanArbitration", new DevicePropertyMetadata(Resource.CAN_Arbitration));

            _module.RegisterDetachedProperty<byte>("CanErrorCode", new DevicePropertyMetadata(Resource.CAN_Error_Code))
                .AsDiagnostic(deviceDomain);

            _module.RegisterDetachedProperty<byte>("ReceiveErrorCount", new DevicePropertyMetadata(Resource.Receive_Error_Count))
                .AsDiagnostic(deviceDomain);

            _module.RegisterDetachedProperty<byte>("TransmitErrorCount", new DevicePropertyMetadata(Resource.Transmit_Error_Count))
                .AsDiagnostic(deviceDomain);
            
            // The ring buffer is sized in bytes, not frames.
            DebugDataBuffer = new RingBuffer<byte>(DebugDataBufferSize);
            
            // The thread is created here but started only in ParseDebugStreamData. As a background
            // thread, it does not keep the process alive.
            _debugStreamThread = new Thread(DebugStreamingProc)
            {
                IsBackground = true,
                Priority = ThreadPriority.BelowNormal,
                Name = "DEBUG"
            };
        }

        #region Properties
        public byte CanStatus
        {
            get { return _module.GetValue<byte>(); }
            private set { _module.SetValue<byte>(value); }
        }

        public byte CanArbitration
        {
            get { return _module.GetValue<byte>(); }
            private set { _module.SetValue<byte>(value); }
        }

        public byte CanErrorCode
        {
            get { return _module.GetValue<byte>(); }
            private set { _module.SetValue<byte>(value); }
        }

        public byte ReceiveErrorCount
        {
            get { return _module.GetValue<byte>(); }
            private set { _module.SetValue<byte>(value); }
        }

        public byte TransmitErrorCount
        {
            get { return _module.GetValue<byte>(); }
            private set { _module.SetValue<byte>(value); }
        }
        #endregion

        protected internal override CanData SendData
        {
            get { return null; }
        }

        protected override CanCommandType Type
        {
            get { return CanCommandType.Reply; }
        }

        public override bool IsHandler
        {
            get { return true; }
        }

        protected internal override void ProcessReply(CanDataReceivedEventArgs args)
        {
            // Frames already claimed by another handler are skipped.
            if (args.Handled)
            {
                return;
            }
            
            if (args.Data.PacketType != PacketType.TPDO4)
            {
                return;
            }

            var data = args.Data;

            if (data.Data == null || data.Data.Length == 0)
            {
                return;
            }

            // Only first bytes with bit 7 set are treated as kernel indices. Other TPDO4 frames
            // are left for other handlers.
            if (!data.Data[0].IsBitSet(7))
            {
                return;
            }

            switch ((VCG.Tpdo4)data.Data[0])
            {
                case VCG.Tpdo4.DebugStreamData:
                    ParseDebugStreamData(data);
                    args.Handled = true;
                    break;
                case VCG.Tpdo4.CanStatus:
                    ParseCanStatus(data);
                    args.Handled = true;
                    break;

                default:
                    // Unknown kernel indices are logged and left unhandled.
                    Logger.Error($"Unexpected kernel TPDO4 index: {data.Index} data: {data}");
                    break;
            }
        }

        private void ParseCanStatus(CanData canData)
        {
            // Byte layout is 1 status, 2 arbitration, 3 error code, 4 receive count, 5 transmit
            // count. Only bytes 3–5 count as an error-state change.
            CanStatus = canData.Data[1];
            CanArbitration = canData.Data[2];

            var errorCode = canData.Data[3];
            var errorStateChanged = false;
            if (CanErrorCode != errorCode)
            {
                errorStateChanged = true;
                if (errorCode == 0)
                {
                    // This log runs before CanErrorCode is updated, so it prints the previous code
                    // that was cleared.
                    Logger.Info($"CAN error code {CanErrorCode:X2} was cleared");
                }

                CanErrorCode = errorCode;
            }


            if (canData.Data[4] != ReceiveErrorCount)
            {
                errorStateChanged = true;
                ReceiveErrorCount = canData.Data[4];
            }

            if (canData.Data[5] != TransmitErrorCount)
            {
                TransmitErrorCount = canData.Data[5];
                errorStateChanged = true;
            }

            if (!errorStateChanged)
            {
                return;
            }

            // An unchanged or all-zero error state produces no log.
            if (errorCode <= 0 && ReceiveErrorCount <= 0 && TransmitErrorCount <= 0)
            {
                return;
            }

            Logger.Warn($"Module {canData.Sender:X2} CAN error status: {errorCode:X2} RX: {ReceiveErrorCount} TX: {TransmitErrorCount}" );
            
            // An error code with zero counts is logged but raises no device warning.
            if(ReceiveErrorCount == 0 && TransmitErrorCount == 0) return;

            // Warnings are throttled to one per 10 seconds. The stopwatch restarts only when a
            // warning is actually raised, which needs the module enabled and its boot monitored.
            // For example, rising counts at 0 s warn, at 4 s only log, and at 12 s warn again.
            if (_timer.Elapsed.TotalSeconds > 10 || !_timer.IsRunning)
            {
                if (_module.IsEnabled && _module.Heartbeat.BootWasMonitored)
                {
                    _timer.Restart();
                    Device.NotifyWarningOccurred(new WarningEventArgs(Resource.CANErrorsMessage));
                }
            }
        }

        public override void Reset()
        {
            base.Reset();

            CanStatus = 0;
            CanArbitration = 0;
            CanErrorCode = 0;
            TransmitErrorCount = 0;
            ReceiveErrorCount = 0;
            // Resetting the stopwatch stops it, so the next error burst after Reset warns at once.
            _timer.Reset();
        }

        private void ParseDebugStreamData(CanData data)
        {
            if (_debugStreamThread != null && !_debugStreamThread.IsAlive)
            {
                _debugStreamThread.Start();
            }

            // Byte 1 is the payload length and the data starts at byte 2. Take clamps to what is
            // present, so a length of 10 in an 8-byte frame yields 6 bytes.
            var length = data.Data[1];
            var debugData = data.Data.Skip(2).Take(length).ToArray();
            _debugData.Add(debugData);
        }

        #region Debug Streaming

        public event EventHandler<byte[]> DebugStreamDataReceived;

        /// <summary>
        /// This is the hand-off queue between the CAN receive path, which produces, and
        /// DebugStreamingProc, which consumes.
        /// </summary>
        private readonly BlockingCollection<byte[]> _debugData = new BlockingCollection<byte[]>();
        /// <summary>
        /// This buffer holds text not yet ended by CR or LF, so lines split across frames are
        /// joined.
        /// </summary>
        private readonly StringBuilder _debugStreamBuffer = new StringBuilder();
        private readonly CancellationTokenSource _debugStreamProcCancellationTokenSource = new CancellationTokenSource();
        private readonly Thread _debugStreamThread;

        public void DebugStreamingProc()
        {
            var moduleDebugLogger = Device.LoggerProvider.GetDeviceLogger("VCG");
            try
            {
                // The loop blocks until frames arrive. DebugStreamDataReceived is raised on this
                // thread, not the CAN receive thread.
                foreach (var item in _debugData.GetConsumingEnumerable())
                {
                    if (_debugStreamProcCancellationTokenSource.IsCancellationRequested)
                        break;

                    DebugDataBuffer.Add(item);
                    DebugStreamDataReceived?.Invoke(this, item);
                    var data = Encoding.ASCII.GetString(item);
                    _debugStreamBuffer.Append(data);

                    for (var index = 0; index < _debugStreamBuffer.Length; index++)
                    {
                        // Each CR or LF ends a line. Empty lines are not logged, so a CRLF pair
                        // produces one log entry.
                        if (_debugStreamBuffer[index] == '\r' || _debugStreamBuffer[index] == '\n')
                        {
                            var line = _debugStreamBuffer.ToString().Substring(0, index);
                            var remaining = _debugStreamBuffer.ToString().Substring(index + 1);
                            _debugStreamBuffer.Clear();
                            _debugStreamBuffer.Append(remaining);
                            if (line.Length > 0)
                            {
                                moduleDebugLogger.DebugFormatted("[Module] {0}", line);
                            }
                        }
                    }
                    if (_debugData.IsCompleted)
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and ends the streaming thread.
                Logger.Error(ex.Message, ex);
            }
        }

        #endregion Debug Streaming
    }
}
