/*
 * Emulates a CAN port by passing written frames to emulator modules registered by CAN address.
 * Open starts a consumer thread that drains a blocking queue. Each packet goes through
 * PreprocessPacket, then to the module at the receiver address, or to every module for receiver 0
 * or 0xFF. Modules answer through Send, which raises CanDataReceived on the calling thread.
 * Settings are loaded at Open and when modules register late, and Save writes them back; disposing
 * completes the queue so the consumer loop ends.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using JS.Common;

namespace ELBELIA.Devices.VCG.Emulator
{
    public abstract class Emulator : ICanPort, IDisposable, ICanPortControl
    {
        private readonly object _stateLock = new object();

        /// <summary>
        /// Modules keyed by CAN address; Dictionary.Add throws when a second module registers with
        /// an address already present.
        /// </summary>
        private readonly Dictionary<byte, IEmulatorModule> _moduleDictionary;
        private Thread _canThread;
        private BlockingCollection<CanData> _canQueue;
        /// <summary>
        /// Byte counter that wraps past 0xFF; GetSequenceNumber is its only user.
        /// </summary>
        private byte _nextSequenceNumber;

        public event EventHandler<CanDataReceivedEventArgs> CanDataReceived;
        public event EventHandler<CanErrorReceivedEventArgs> CanErrorReceived;

        protected Emulator(string storagePath, IDeviceLogger logger)
        {
            _moduleDictionary = new Dictionary<byte, IEmulatorModule>();

            Logger = logger;
            StorageManager = new EmulatorStorageManager(storagePath, logger);
        }

        ~Emulator()
        {
            Dispose(false);
        }

        public ICanPort CanPort => this;

        public IEnumerable<byte> CommunicatingAddresses => _moduleDictionary.Values.Select(m => m.Address);

        public virtual bool IsDetectingModules => false;

        public bool IsOpen { get; protected set; }

        public IDeviceLogger Logger { get; }

        public IReadOnlyDictionary<byte, IEmulatorModule> ModuleDictionary => _moduleDictionary;

        public IEnumerable<IEmulatorModule> Modules => _moduleDictionary.Values;

        protected EmulatorStorageManager StorageManager { get; }

        public virtual bool CheckConnection()
        {
            return true;
        }

        public virtual void Open()
        {
            // The queue and consumer thread exist before settings load and Reset run, so writes
            // made by modules during those steps are accepted and processed.
            _canQueue = new BlockingCollection<CanData>();
            _canThread = new Thread(CanProcessProc);
            _canThread.Start();

            StorageManager.Load();
            StorageManager.LoadGeneralSettings(this);
            foreach (var module in ModuleDictionary.Values.ToArray())
                StorageManager.LoadModuleSettings(module);

            // From here on, RegisterModule loads settings itself, since the loop above has already
            // passed over the modules registered before Open.
            lock (_stateLock)
                IsOpen = true;

            // Runs a hard reset after settings are applied, so modules start from their loaded
            // configuration.
            Reset();
        }

        public void RaiseCanDataReceived(CanDataReceivedEventArgs arg)
        {
            CanDataReceived?.Invoke(this, arg);
        }

        public void RaiseCanErrorReceived(CanErrorReceivedEventArgs arg)
        {
            CanErrorReceived?.Invoke(this, arg);
        }

        public void Save()
        {
            StorageManager.StoreGeneralSettings(this);
            foreach (var module in ModuleDictionary.Values)
            {
                StorageManager.StoreModuleSettings(module);
            }
            StorageManager.Save();
        }

        public void Send(CanData data)
        {
            RaiseCanDataReceived(new CanDataReceivedEventArgs(data));
        }

        void ICanPortControl.Write(CanFrame frame)
        {
            Write(frame.ToCanData());
        }

        int ICanPort.Write(CanFrame frame)
        {
            return Write(frame.ToCanData());
        }

        /// <summary>
        /// The sender field is 0, and every call takes the next sequence number.
        /// </summary>
        public int Write(byte canAddress, byte commandId, byte[] data)
        {
            return Write(new CanData(commandId, GetSequenceNumber(), 0, canAddress, data));
        }

        /// <summary>
        /// Returns 0 once the packet is queued and 4 while no queue exists, which is the case
        /// before Open. After Dispose has completed the queue, BlockingCollection.Add throws
        /// InvalidOperationException.
        /// </summary>
        public int Write(CanData data)
        {
            if (_canQueue != null)
            {
                _canQueue.Add(data);
                return 0;
            }

            return 4;
        }

        protected virtual void ProcessPacket(CanData data)
        {
            if (PreprocessPacket(data))
                return;

            IEmulatorModule receiver;
            IEmulatorModule[] modules;
            lock (_stateLock)
            {
                // The lookup and the snapshot are taken under the lock, so modules process packets
                // without the lock held while registration can still go on.
                _moduleDictionary.TryGetValue(data.Receiver, out receiver);
                modules = _moduleDictionary.Values.ToArray();
            }

            // A direct match wins even for 0xFF: with a module at 0xFF, a 0xFF packet reaches only
            // that module. With no module there, it is broadcast. A packet for 0x12 with no module
            // at 0x12 is only logged.
            if (data.Receiver != 0 && receiver != null)
            {
                receiver.ProcessPacket(data);
            }
            else if (data.Receiver == 0 || data.Receiver == 0xFF)
            {
                foreach (var module in modules)
                {
                    module.ProcessPacket(data);
                }
            }
            else
            {
                Logger.Debug($"Emulator did not handle packet intended for destination {data.Receiver}.");
            }
        }

        /// <summary>
        /// Runs on the dedicated thread until CompleteAdding is called and the queue is empty. Each
        /// failure is caught and logged, so one bad packet does not end the thread.
        /// </summary>
        private void CanProcessProc()
        {
            foreach (var data in _canQueue.GetConsumingEnumerable())
            {
                try
                {
                    ProcessPacket(data);
                }
                catch (Exception ex)
                {
                    Logger.Warn($"Emulator error occurred while processing CAN packet. Data: {data}. Exception: {ex}.");
                }
            }
        }

        /// <summary>
        /// Returning true consumes the packet before module routing.
        /// </summary>
        protected virtual bool PreprocessPacket(CanData data)
        {
            return false;
        }

        public virtual void Reset(bool isHardReset = true)
        {
            foreach (var module in Modules)
            {
                module.Reset(isHardReset);
            }
        }

        protected internal void RegisterModule(IEmulatorModule module)
        {
            lock (_stateLock)
            {
                // Settings load here only when the emulator is open, because Open's own loading
                // pass has already run.
                if (IsOpen == true)
                    StorageManager.LoadModuleSettings(module);

                _moduleDictionary.Add(module.Address, module);
            }
        }

        private byte GetSequenceNumber()
        {
            _nextSequenceNumber++;
            // Example: from 0xFE the counter becomes 0xFF, so it is bumped again and returns 0x00.
            if (_nextSequenceNumber == 0xFF)
                return ++_nextSequenceNumber; // ensure that sequence number is never 0xFF

            return _nextSequenceNumber;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The modules' timers stop first, so none of them writes to a queue that no longer takes additions.
                foreach (var module in _moduleDictionary.Values)
                {
                    module.Dispose();
                }

                _canQueue?.CompleteAdding();
            }
        }

        /// <summary>
        /// Loads settings whether or not the emulator is open. When it is already open,
        /// RegisterModule has loaded them once already, so they are applied twice.
        /// </summary>
        protected internal void DynamicRegisterModule(IEmulatorModule module)
        {
            RegisterModule(module);
            StorageManager.LoadModuleSettings(module);
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
