using System;

using System.Threading;

namespace ELBELIA.Devices.HM800.CAN.IO {
    using System.Collections.Concurrent;
    using System.Collections.Generic;
using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using System.Threading.Tasks;
    using ELBELIA.Devices.Properties;
    using Microsoft.Scripting.Utils;

    /// <summary>
    /// Provides CanCommunication to hm800
    /// </summary>
    public class CanCommunication : ICanCommunication, IModuleMessageProvider, IDisposable {
        #region Constants

        /// <summary>
        /// The default CAN command timeout.
        /// </summary>
        public const Int32 DefaultCanCommandTimeout = 1250;

        /// <summary>
        /// A longer CAN command timeout. Used with slower commands such as starting the wet weighing functions.
        /// </summary>
        public const Int32 ExtendedCanCommandTimeout = 2000;

        /// <summary>
        /// The longest CAN command timeout. Used with tares that require calibration.
        /// </summary>
        public const Int32 ExtendedTareCanCommandTimeout = 10000;

        #endregion

        #region Fields

        private readonly Dictionary<CanCommandKey, IControlTranslator> _controlTranslators
            = new Dictionary<CanCommandKey, IControlTranslator>();

        /// <summary>
        /// Set only by the constructor that creates its own notifier. Dispose disposes the notifier
        /// only in that case.
        /// </summary>
        private readonly bool _createdDeviceChangeNotifier;
        private readonly IDeviceChangeNotifier _deviceChangeNotifier;
        private readonly IDeviceLogger _logger;
        private readonly ICanPortProvider _portProvider;

        private readonly Dictionary<CanCommandKey, List<CanCommandWatchdog>> _watchdogs
            = new Dictionary<CanCommandKey, List<CanCommandWatchdog>>();

        private bool _awaitingReconnection;

        /// <summary>
        /// Holds the last raised disconnect so that duplicates can be suppressed. It is cleared by
        /// Enable and by RaiseConnected.
        /// </summary>
        private DisabledEventArgs _disconnectionRaised;
        private readonly object _receiveLock = new object();
        private BlockingCollection<CanData> _receivedData;
        private Thread _parsingThread;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CanCommunication"/> class.
        /// </summary>
        /// <param name="logger">
        /// The logger used for this communication class. 
        /// </param>
        public CanCommunication(IDeviceLogger logger)
            : this(new ManagedDeviceChangeNotifier(false, logger), logger) {
            this._createdDeviceChangeNotifier = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CanCommunication"/> class.
        /// </summary>
        /// <param name="deviceChangeNotifier">
        /// The device Notifier.
        /// </param>
        /// <param name="logger">
        /// The logger.
        /// </param>
        public CanCommunication(IDeviceChangeNotifier deviceChangeNotifier, IDeviceLogger logger)
            : this(deviceChangeNotifier, new DefaultCanPortProvider(), logger) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="CanCommunication"/> class.
        /// </summary>
        /// <param name="deviceChangeNotifier">
        /// The device change notifier.
        /// </param>
        /// <param name="logger">
        /// The logger.
        /// </param>
        /// <param name="provider">
        /// The port/CAN Provider.
        /// </param>
        public CanCommunication(IDeviceChangeNotifier deviceChangeNotifier, ICanPortProvider provider, IDeviceLogger logger) {
            this.PortLock = new object();
            this._deviceChangeNotifier = deviceChangeNotifier;
            this._deviceChangeNotifier.DeviceChanged += this.WhenDeviceChanges;
            this._logger = logger;
            this._portProvider = provider;
        }

        #endregion

        /// <summary>
        /// This overload measures from just before the lock and passes the wait to the action. A
        /// warning is logged when the wait plus the action took over 100 ms.
        /// </summary>
        private void LockPort(Action<TimeSpan> action, string message) {
            var lockStart = DateTime.Now;
            TimeSpan elapsed;
            lock (this.PortLock) {
                elapsed = DateTime.Now - lockStart;
                action.Invoke(elapsed);
            }

            if (elapsed.TotalMilliseconds > 100) {
                this._logger.WarnFormatted("It took {0} ms to gain a port lock to '{1}'.", elapsed.TotalMilliseconds, message);
            }
        }

        /// <summary>
        /// Elapsed is read again after the action, so the 100 ms warning covers the time spent in
        /// the action as well as the wait.
        /// </summary>
        private T LockPort<T>(Func<TimeSpan, T> action, string message) {
            var stopwatch = Stopwatch.StartNew();
            T result;
            lock (this.PortLock) {
                result = action.Invoke(stopwatch.Elapsed);
            }

            if (stopwatch.Elapsed.TotalMilliseconds > 100) {
                this._logger.WarnFormatted("It took {0:N0} ms to gain a port lock to '{1}'.", stopwatch.ElapsedMilliseconds, message);
            }
            return result;
        }

        #region Public Events

        /// <summary>
        /// Raised when there is a command error received.
        /// </summary>
        public event EventHandler<HM800CommandErrorEventArgs> CommandErrorReceived;

        /// <summary>
        /// Raised whenever a reply to a command is received.
        /// </summary>
        public event EventHandler<HM800CommandReplyEventArgs> CommandReplyReceived;

        /// <summary>
        /// Raised when this class has established a CAN connection.
        /// </summary>
        public event EventHandler<EnabledEventArgs> Connected;

        /// <summary>
        /// Raised when the connection is terminated.
        /// </summary>
        public event EventHandler<DisabledEventArgs> Disconnected;

        /// <summary>
        /// Raised when an exception occurs on the serial port associated with the CAN ports (Can check serial status by
        /// parsing exception message or add additional error logging to this method).
        /// </summary>
        public event EventHandler<ExceptionEventArgs> ErrorOccurred;

        #endregion
 
        #region Public Properties

        /// <summary>
        /// Gets the available module addresses on the connected bus.
        /// </summary>
        /// <value>An array of known module addresses.</value>
        public byte[] ConnectedModules {
            get {
                lock (PortLock) {
                    var port = this.CanPort;
                    return port?.CommunicatingAddresses.ToArray();
                }
            }
        }

        /// <summary>
        /// Gets or sets the directory of emulator files.
        /// </summary>
        /// <value>The directory.</value>
        public string EmulatorDirectory { get; set; }
        
        /// <summary>
        /// For backward compatibility only. Use EmulatorDirectory to set the directory of the emulator files.
        /// </summary>
        [Obsolete()]
        public string EmulatorFilePath {
            get { return this.EmulatorDirectory; }
            set { this.EmulatorDirectory = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the emulator is enabled.
        /// </summary>
        public bool EnableEmulator { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance has established a CAN connection.
        /// </summary>
        public bool IsEnabled { get; private set; }

        /// <summary>
        /// Gets the logger.
        /// </summary>
        /// <value>The logger.</value>
        public IDeviceLogger Logger { get { return this._logger; } }

        /// <summary>
        /// Gets or sets the name given to the port.
        /// </summary>
        public string PortName { get; set; }

        /// <summary>
        /// Gets a collection of all the watchdogs waiting on a response.
        /// </summary>
        /// <value>
        /// The watchdogs.
        /// </value>
        public ReadOnlyDictionary<CanCommandKey, List<CanCommandWatchdog>> Watchdogs {
            // This wraps the live dictionary without copying it or taking the lock, so the
            // contents can change while a caller reads it.
            get { return new ReadOnlyDictionary<CanCommandKey, List<CanCommandWatchdog>>(this._watchdogs); }
        }

        #endregion

        #region Properties

        /// <summary>
        ///     Gets or sets Can Port.
        /// </summary>
        protected internal ICanPort CanPort { get; private set; }

        /// <summary>
        /// Gets the device change notifier.
        /// </summary>
        /// <value>The device change notifier.</value>
        protected IManagedDeviceChangeNotifier DeviceChangeNotifier { get { return this._deviceChangeNotifier as IManagedDeviceChangeNotifier; } }

        /// <summary>
        /// Gets or sets an object to use to lock the port.
        /// </summary>
        /// <value>The port lock.</value>
        protected object PortLock { get; private set; }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// The add control translator.
        /// </summary>
        /// <param name="commandKey">
        /// The command key.
        /// </param>
        /// <param name="controlTranslator">
        /// The control translator.
        /// </param>
        public void AddControlTranslator(CanCommandKey commandKey, IControlTranslator controlTranslator) {
            lock (this.PortLock) {
                this._controlTranslators.AddOrUpdate(commandKey, controlTranslator);
            }
        }

        /// <summary>
        ///     Closes the serial connection and establishes a disconnected event.
        /// </summary>
        public void Disable() {
            this.Disable(false);
        }

        /// <summary>
        /// Disables the specified unexpected.
        /// </summary>
        /// <param name="unexpected">if set to <c>true</c> [unexpected].</param>
        /// <param name="message">The message.</param>
        /// <param name="recoverable">if set to <c>true</c>, then this is possibly recoverable.</param>
        public virtual void Disable(bool unexpected, string message = null, bool recoverable = false) {
            if (string.IsNullOrEmpty(message)) {
                message = unexpected ? Resource.MP_UnknownDisconnect : "An expected disconnect";
            }

            this._logger.InfoFormatted("Disabling CAN communication because '{0}' [Unexpected: {1}, Recoverable: {2}]", message, unexpected, recoverable);

            // An expected disable cancels any pending reconnect. An unexpected one leaves
            // _awaitingReconnection set so WhenDeviceChanges can restore the port.
            if (!unexpected) {
                if (this._awaitingReconnection) {
                    this._logger.InfoFormatted("Stopping the reconnection attempt");
                }

                this._awaitingReconnection = false;
            }

            var start = DateTime.Now;
            this.LockPort(t => {
                if (this._logger.IsDebugEnabled) {
                    var elapsed = DateTime.Now - start;
                    if (elapsed.TotalMilliseconds > 100) {
                        this._logger.DebugFormatted("Took longer than expected ({0} ms) to gain port lock to disable CAN for [{1}]", elapsed.TotalMilliseconds, message);
                    }
                }

                this.IsEnabled = false;
                this.CleanupPort();

                // Pending watchdogs are dropped silently only on an expected disable. On an
                // unexpected one they are left for RaiseDisconnected to report as timeouts.
                if (!unexpected) {
                    foreach (var watchdog in this._watchdogs.SelectMany(p => p.Value)) {
                        watchdog.TimedOut -= this.WhenWatchdogTimesOutCommand;
                        watchdog.Cancel();
                    }

                    this._watchdogs.Clear();

                    // The notifier is stopped only on an expected disable, because an unexpected
                    // one still needs device-added events in order to reconnect.
                    this.DeviceChangeNotifier?.Stop();
                }
            }, "Disable");

            // This runs outside the port lock because joining the parsing thread can wait up to
            // 250 ms, and that thread may itself be waiting for the port lock.
            this.CleanupReceiveThread();
            // ReSharper disable once ExplicitCallerInfoArgument
            RaiseDisconnected(new DisabledEventArgs(null, message, unexpected, recoverable));
        }

        private void CleanupReceiveThread() {
            Logger.Info("Cleaning up CAN receive thread");
            lock (this._receiveLock) {
                if (this._receivedData != null) {
                    try {
                        // CompleteAdding lets a Take that is blocking in the parsing thread end,
                        // so the thread can exit before it is joined.
                        this._receivedData.CompleteAdding();
                    } catch (ObjectDisposedException ex) {
                        Logger.Error(ex.Message, ex);
                    }

                    this._receivedData.Dispose();
                    this._receivedData = null;
                }

                try {
                    // The current thread is not joined to itself, which happens when a reply
                    // handler on the parsing thread calls Disable.
                    if (this._parsingThread != null && this._parsingThread != Thread.CurrentThread &&
                        !this._parsingThread.Join(250)) {
                        Logger.Error("Failed to join the CAN receive thread");
                    }
                } catch (Exception ex) {
                    Logger.Error(ex.Message, ex);
                } finally {
                    this._parsingThread = null;
                }
            }
        }

        /// <summary>
        /// The dispose.
        /// </summary>
        public void Dispose() {
            this._logger.Debug("Disposing CAN communication");
            this.Disable();
            this._deviceChangeNotifier.DeviceChanged -= this.WhenDeviceChanges;

            if (this._createdDeviceChangeNotifier) {
                this._logger.Debug("Disposing Device Change Notifier");

                (this._deviceChangeNotifier as IDisposable)?.Dispose();
            }
        }

        /// <summary>
        ///     Starts the serial connection.
        /// </summary>
        public void Enable() {
            this.Enable(null);
        }

        public bool IsGatewayActive { get; set; }

        /// <summary>
        ///     Starts the serial connection.
        /// </summary>
        public virtual void Enable(byte[] moduleAddresses) {
            this.Enable(moduleAddresses, false);
        }

        public virtual void Enable(byte[] moduleAddresses, bool isReconnect) {
            if (moduleAddresses == null || moduleAddresses.Length == 0) {
                this.Logger.DebugFormatted("Connecting to all module addresses available since none were supplied");
            }

            this.LockPort(t =>
            {
                if (this._disconnectionRaised != null) {
                    // A reconnect attempt is dropped if an expected disable cancelled
                    // _awaitingReconnection in the meantime. Note the non-short-circuit &; both
                    // sides are plain bools.
                    if (!this._awaitingReconnection & isReconnect) {
                        this._logger.InfoFormatted("Reconnection was aborted");
                        return;
                    }

                    this._logger.InfoFormatted("Opening CAN port, resetting previous disconnection event");
                    this._disconnectionRaised = null;
                }

                if (this.CanPort != null) {
                    if (this.CanPort.IsOpen) {
                        this.Logger.Warn("Enable was called and the port was already opened");
                        return;
                    }
                    this.Logger.Warn("Enable was called and the port already existed.  Cleaning up the old port.");
                    this.CleanupPort();
                }

                // Any port name containing "EMU", in any case, selects the emulator even when
                // EnableEmulator is false.
                if (this.EnableEmulator || (this.PortName?.ToUpperInvariant().Contains("EMU") ?? false)) {
                    this.CanPort = this._portProvider.GetEmulatedPort(moduleAddresses, this._logger, this.EmulatorDirectory);
                } else {
                    this.CanPort = this._portProvider.GetCanPort(this.PortName, moduleAddresses, this.Logger);
                }

                // Handlers are attached before Open so that no frame or error raised while the
                // port is opening is missed.
                this.CanPort.CanErrorReceived += this.WhenCanErrorIsReceived;
                this.CanPort.CanDataReceived += this.WhenCanDataIsReceived;
                try {
                    this.CanPort.Open();
                } catch (DeviceEnableException) {
                    throw;
                } catch (Exception ex) {
                    var message = Resource.CANCommunicationConnectionFailed;
                    if (this.EnableEmulator) {
                        message = ex.Message;
                    }
                    
                    throw new DeviceEnableException(message, ex);
                }

                // Open may return without throwing and still leave the port closed; that case is
                // treated as a failure.
                if (this.CanPort.IsOpen) {
                    this.DeviceChangeNotifier?.Start();

                    this.IsEnabled = true;
                    // ReSharper disable once ExplicitCallerInfoArgument
                    this.RaiseConnected(new EnabledEventArgs(null, isReconnect));
                } else {
                    this._logger.Error("Attempted to enable CAN communication but the port was not successfully opened.");
                    throw new DeviceEnableException(Resource.FailedToOpenCANPort);
                }
            }, "ENABLE");
        }

        /// <summary>
        ///     Sends a command to the ELBELIA 800.
        /// </summary>
        /// <param name="canData">The CAN data to send to the ELBELIA 800.</param>
        /// <param name="timeout">The timeout (in milliseconds) to wait for the reply. <c>0</c> for no expected timeout. Timeouts will be raised via the CommandErrorReceived event.</param>
        /// <param name="type">The type of command to send. If null will try and determine from package data.</param>
        /// <returns>
        /// Returns <see cref="HM800CommandCode" /> indicating success/failure of data being written to the serial port.
        /// A value of <see cref="HM800CommandCode.CommandAccepted" /> indicates success.
        /// </returns>
        public int SendCommand(CanData canData, int timeout = DefaultCanCommandTimeout, CanCommandType? type = null) {
            // When no type is given, a CANopen packet whose type has a reply is sent as a Command.
            // Every other CANopen packet is sent as a Reply, and non-CANopen data is always sent
            // as a Command.
            if (!type.HasValue) {
                if (canData.IsCanOpen) {
                    type = CanOpen.PacketTypeHasReply(canData.PacketType) ? CanCommandType.Command : CanCommandType.Reply;
                } else {
                    type = CanCommandType.Command;
                }
            }

            return LockPort(t => {
                var addressCommandKey = this.GetWatchdogKey(canData, false);
                if (SerialCanPort.CANLoggingEnabled) {
                    this.Logger.DebugFormatted("Watchdog key for outgoing command: {0}", addressCommandKey);
                }

                // Only one command per key may be outstanding. A second Command with the same
                // address, command id and control is refused rather than queued, because its reply
                // could not be told apart from the first one's.
                if (type == CanCommandType.Command && this._watchdogs.ContainsKey(addressCommandKey)) {
                    this._logger.InfoFormatted("Watchdog {0} already exists. The command is pending.", addressCommandKey);
                    if (this._logger.IsDebugEnabled) {
                        var watchdogs = this._watchdogs[addressCommandKey];
                        if (watchdogs.Count > 0) {
                            foreach (var pending in watchdogs) {
                                this._logger.DebugFormatted("Pending watchdog status: Is timed out: {0}. Is waiting {1}", pending.IsTimedOut, pending.IsWaiting);
                            }
                        }
                    }

                    // 0x74
                    return (int)HM800CommandCode.ResponseAlreadyPending;
                }

                if (this.CanPort == null) {
                    string data = null;
                    if (canData.Data != null) {
                        data = BitConverter.ToString(canData.Data);
                    }
                    this.Logger.ErrorFormatted("Can port is not available to write command {0:X2} to address {1:X2} with data {2}", canData.GetUniversalCommandId(), canData.GetSlaveCanAddress(), data);
                    return (int)HM800CommandCode.CommandNotSent;
                }

                // The key is rebuilt from its parts before the watchdog is created, so the
                // watchdog holds its own key value.
                addressCommandKey = new CanCommandKey(addressCommandKey.CanAddress, addressCommandKey.CommandId, addressCommandKey.Control);

                CanCommandWatchdog watchdog = null;
                // Replies sent by this side expect no answer, so no watchdog is created for them.
                if (type != CanCommandType.Reply) {
                    watchdog = new CanCommandWatchdog(addressCommandKey, timeout);
                    // The watchdog is registered before the write so that a reply arriving on
                    // another thread during Write can already find and cancel it.
                    this.AddWatchdog(watchdog);
                    watchdog.TimedOut += this.WhenWatchdogTimesOutCommand;
                }

                int result;
                try {
                    result = this.CanPort.Write(canData);
                } catch (Exception ex) {
                    RaiseErrorOccurred(new ExceptionEventArgs(ex.Message, ex));

                    result = (int)HM800CommandCode.CommandNotSent;
                }

                if (type == CanCommandType.Reply) {
                    return result;
                }

                // A result of 0 means the write succeeded, and only then does the watchdog timer
                // start. On any other result the watchdog is cancelled and its key removed, so the
                // caller can retry without getting ResponseAlreadyPending.
                if (result == 0 && watchdog != null) {
                    if (SerialCanPort.CANLoggingEnabled) {
                        if (watchdog.IsCancelled) {
                            this.Logger.DebugFormatted("Watchdog was cancelled before it started for command with key {0}.", addressCommandKey);
                        } else {
                            this.Logger.DebugFormatted("Watchdog starting for command with key {0}.", addressCommandKey);
                        }
                    }

                    watchdog.Start();
                } else if (result != 0 && watchdog != null) {
                    watchdog.TimedOut -= this.WhenWatchdogTimesOutCommand;
                    watchdog.Cancel();
                    // This removes the whole list for the key. That is correct only because the
                    // duplicate check above keeps at most one pending Command per key.
                    this._watchdogs.Remove(addressCommandKey);
                }

                return result;
            }, $"SendCommand {canData.GetUniversalCommandId():X2}");
        }

        /// <summary>
        ///     Sends a command with data to the ELBELIA 800.
        /// </summary>
        /// <param name="canAddress">The address of the slave that will be receiving the data.</param>
        /// <param name="commandId">A valid CAN command ID.</param>
        /// <param name="data">The data to write in the CAN command (maximum of 7 bytes).</param>
        /// <param name="timeout">The timeout (in milliseconds) to wait for the reply. <c>0</c> for no expected timeout. Timeouts will be raised via the CommandErrorReceived event.</param>
        /// <param name="type">if the command is expected to have a response.</param>
        /// <returns>
        /// Returns <see cref="HM800CommandCode" /> indicating success/failure of data being written to the serial port.
        /// A value of <see cref="HM800CommandCode.CommandAccepted" /> indicates success.
        /// </returns><remarks>
        /// The CanAddress[4], PortNumber[4], NumberOfBytes[4] fields of the command are calculated and provided for you.
        /// </remarks>
        public int SendCommand(byte canAddress, byte commandId, byte[] data, int timeout = DefaultCanCommandTimeout, CanCommandType type = CanCommandType.Command) {
            CanData canData = new CanData(commandId, canAddress, data);
            return SendCommand(canData, timeout, type);
        }

        /// <summary>
        ///     Sends a command with no data to the ELBELIA 800.
        /// </summary>
        /// <param name="canAddress">The address of the slave that will be receiving the data.</param>
        /// <param name="commandId">A valid CAN command ID.</param>
        /// <param name="timeout">The timeout (in milliseconds) to wait for the reply. <c>0</c> for no expected timeout. Timeouts will be raised via the CommandErrorReceived event.</param>
        /// <param name="type">if the command is expected to have a response.</param>
        /// <returns>
        /// Returns <see cref="HM800CommandCode" /> indicating success/failure of data being written to the serial port.
        /// A value of <see cref="HM800CommandCode.CommandAccepted" /> indicates success.
        /// </returns><remarks>
        /// The CanAddress[4], PortNumber[4], NumberOfBytes[4] fields of the command are calculated and provided for you.
        /// </remarks>
        public int SendCommand(byte canAddress, byte commandId, int timeout = DefaultCanCommandTimeout, CanCommandType type = CanCommandType.Command) {
            return this.SendCommand(canAddress, commandId, null, timeout, type);
        }

        /// <summary>
        /// Sends the frame.
        /// </summary>
        /// <param name="frame">The frame.</param>
        /// <returns>
        ///   <c>0</c> if success.
        /// </returns>
        public int SendFrame(CanFrame frame) {
            return LockPort(t => this.CanPort.Write(frame), $"Send {frame}");
        }

        #endregion

        #region Methods

        /// <summary>
        ///     Raises for command error received.
        /// </summary>
        /// <param name="e">The <see cref="HM800CommandErrorEventArgs" /> instance containing the event data.</param>
        protected virtual void RaiseCommandErrorReceived(HM800CommandErrorEventArgs e) {
            this.CommandErrorReceived?.Invoke(this, e);
        }

        /// <summary>
        ///     Raises for command reply received.
        /// </summary>
        /// <param name="e">The <see cref="HM800CommandReplyEventArgs" /> instance containing the event data.</param>
        protected virtual void RaiseCommandReplyReceived(HM800CommandReplyEventArgs e) {
            this.CommandReplyReceived?.Invoke(this, e);
        }

        /// <summary>
        ///     Raises for connected.
        /// </summary>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        protected virtual void RaiseConnected(EnabledEventArgs e) {
            lock (this.PortLock) {
                if (this._disconnectionRaised != null) {
                    this._logger.DebugFormatted("Clearing previous disconnection [{0}] because we are now connected", this._disconnectionRaised.Reason);
                    this._disconnectionRaised = null;
                }
            }
            this.Connected?.Invoke(this, e);
        }

        /// <summary>
        ///     Raises for disconnected.
        /// </summary>
        /// <param name="e">The <see cref="DisabledEventArgs" /> instance containing the event data.</param>
        protected virtual void RaiseDisconnected(DisabledEventArgs e) {
            var start = DateTime.Now;

            this.LockPort(t => {
                // A repeat disconnection with the same Recovering, Unexpected and Recoverable
                // flags is suppressed, so listeners see each kind of disconnect state only once. A
                // change in any flag replaces the stored event and is raised again.
                if (this._disconnectionRaised != null) {
                    if (e.Recovering == this._disconnectionRaised.Recovering &&
                        e.Unexpected == this._disconnectionRaised.Unexpected &&
                        e.Recoverable == this._disconnectionRaised.Recoverable) {
                        this._logger.InfoFormatted("Disconnection raised previously for [{0}].  Ignoring disconnection for [{1}]", this._disconnectionRaised.Reason, e.Reason);
                        return;
                    }

                    this._logger.InfoFormatted("Updating disconnection reason from [{0}] to [{1}]", this._disconnectionRaised.Reason, e.Reason);
                    // An expected disconnect that arrives while a reconnect is pending overrides
                    // it, so the later device-added event will not reopen the port.
                    if (!e.Unexpected && this._awaitingReconnection) {
                        this._awaitingReconnection = false;
                        this._logger.InfoFormatted(
                            "Stopping await for reconnection since we are forcing disconnection");
                    }
                }

                // On an unexpected loss every pending command is failed with a timeout error. The
                // dictionary and the lists are copied because TimeoutWatchog removes entries while
                // this loop runs.
                if (e.Unexpected) {
                    this._logger.InfoFormatted("Sending timeouts for watchdogs because of an unexpected disconnected");
                    foreach (var pairs in new Dictionary<CanCommandKey, List<CanCommandWatchdog>>(this._watchdogs)) {
                        foreach (var watchdog in new List<CanCommandWatchdog>(pairs.Value)) {
                            this.TimeoutWatchog(watchdog);
                        }
                    }
                }

                this._disconnectionRaised = e;
            }, "Raise Disconnect");

            // Listeners are invoked outside the port lock so that a handler calling back into this
            // class cannot deadlock.
            this.Disconnected?.Invoke(this, e);
            var elapsed = DateTime.Now - start;
            this._logger.DebugFormatted("Notified Disconnect took {1} ms: '{0}'", e.Reason, elapsed.TotalMilliseconds);
        }

        /// <summary>
        ///     Raises for error occurred.
        /// </summary>
        /// <param name="e">The <see cref="ExceptionEventArgs" /> instance containing the event data.</param>
        protected virtual void RaiseErrorOccurred(ExceptionEventArgs e) {
            this.ErrorOccurred?.Invoke(this, e);
        }

        private void AddWatchdog(CanCommandWatchdog watchdog) {
            if (!this._watchdogs.ContainsKey(watchdog.Key)) {
                this._watchdogs.Add(watchdog.Key, new List<CanCommandWatchdog>());
            }

            this._watchdogs[watchdog.Key].Add(watchdog);
        }

        private void CleanupPort() {
            lock (PortLock) {
                if (this.CanPort != null) {
                    this.CanPort.CanErrorReceived -= this.WhenCanErrorIsReceived;
                    this.CanPort.CanDataReceived -= this.WhenCanDataIsReceived;                    
                    this.CanPort.Dispose();
                    this.CanPort = null;
                }
            }
        }

        /// <summary>
        /// Gets the watchdog.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        private CanCommandWatchdog GetWatchdog(CanCommandKey key) {
            if (!this._watchdogs.ContainsKey(key)) {
                return null;
            }

            var watchdogs = this._watchdogs[key];
            CanCommandWatchdog watchdog = null;

            // Watchdogs for the same key are kept in send order; a reply cancels the oldest one
            // first. The key is removed once its list is empty so that ContainsKey in SendCommand
            // reflects only pending commands.
            if (watchdogs.Count > 0) {
                watchdog = watchdogs[0];
                watchdogs.RemoveAt(0);
            }

            if (watchdogs.Count == 0) {
                this._watchdogs.Remove(key);
            }

            return watchdog;
        }

        private CanCommandKey GetWatchdogKey(CanData canData, bool isReply) {
            var canAddress = canData.GetSlaveCanAddress();
            var commandId = canData.GetUniversalCommandId();
            var control = this.GetControl(canData, isReply);
            return this.GetWatchdogKey(canAddress, commandId, control);
        }

        /// <summary>
        /// For CANopen segment and block reads the subindex tells concurrent transfers apart. Other
        /// CANopen packets use the low byte of the index as the control value.
        /// </summary>
        private byte GetControl(CanData canData, bool isReply) {
            if (canData.IsCanOpen) {
                if (canData.PacketType == PacketType.SegmentRead || canData.PacketType == PacketType.BlockRead) {
                    return canData.SubIndex;
                }

                return (byte)canData.Index;
            }
            return this.GetControl(isReply, canData.GetSlaveCanAddress(), canData.GetUniversalCommandId(), canData.Data);
        }

        /// <summary>
        /// Without a registered translator the control is 0, so all commands with the same address
        /// and id share one key.
        /// </summary>
        private byte GetControl(bool reply, byte canAddress, short commandId, byte[] data) {
            var control = (byte)0;
            var key = new CanCommandKey(canAddress, commandId);
            var translator = this._controlTranslators.ContainsKey(key) ? this._controlTranslators[key] : null;
            if (translator != null) {
                control = reply ? translator.GetControlFromReply(data) : translator.GetControlFromCommand(data);
            }
            return control;
        }

        private CanCommandKey GetWatchdogKey(byte canAddress, short commandId, byte control) {
            return new CanCommandKey(canAddress, commandId, control);
        }
        #endregion

        private void ProcessCanDataReply(CanData canData) {
            if (canData.IsCanOpen) {
                // This stays true once any CANopen frame has been seen.
                this.IsReceivingCanOpenData = true;
            }

            // Frames that arrive after a disable are dropped and not queued.
            if (!this.IsEnabled) {
                this.Logger.ErrorFormatted("CAN port was not enabled when data {0:X2}:{1} was received", canData.GetUniversalCommandId(),BitConverter.ToString(canData.Data));
                return;
            }

            try {
                lock (this._receiveLock) {
                    if (this._receivedData == null) {
                        this._receivedData = new BlockingCollection<CanData>();
                    }

                    // The parsing thread is created lazily and recreated if it has exited, for
                    // example after Disable completed the collection.
                    if (this._parsingThread == null || !this._parsingThread.IsAlive) {
                        this._logger.Debug("Creating receive data thread");
                        this._parsingThread = new Thread(this.ProcessReceivedData) {
                            IsBackground = true,
                            Name = "CAN",
                            Priority = ThreadPriority.AboveNormal
                        };

                        this._parsingThread.Start();
                    }

                    try {
                        this._receivedData.Add(canData);
                    } catch (Exception ex) {
                        this.Logger.ErrorFormatted("Failed to add can data reply {0:X2}:{1} to be processed. {2}", canData.CommandId, BitConverter.ToString(canData.Data), ex.Message);
                    }
                }
            } catch (Exception ex) {
                Logger.Error(ex.Message, ex);
                RaiseErrorOccurred(new ExceptionEventArgs("Failed to receive CAN data", ex));
            }
        }

        private void ProcessReceivedData() {
            this.Logger.Debug("Starting CAN reply processing thread");
            try {
                while (true) {
                    CanData canData;
                    try {
                        // A completed or null collection ends the loop, which stops the thread
                        // after CleanupReceiveThread.
                        if (this._receivedData == null || this._receivedData.IsCompleted ||
                            this._receivedData.IsAddingCompleted) {
                            break;
                        }
                    } catch (NullReferenceException ex) {
                        // can be disposed.
                        this.Logger.Debug(ex.Message, ex);
                        continue;
                    }

                    try {
                        // Take blocks until data arrives or adding is completed. An
                        // InvalidOperationException from completion loops back to the check above,
                        // which then exits.
                        canData = this._receivedData.Take();
                    } catch (InvalidOperationException ex) {
                        this.Logger.Debug(ex.Message, ex);
                        continue;
                    } catch (ArgumentNullException ex) {
                        this.Logger.Debug(ex.Message, ex);
                        continue;
                    } catch (NullReferenceException ex) {
                        this.Logger.Debug(ex.Message, ex);
                        continue;
                    }

                    if (canData != null) {
                        Stopwatch timer = Stopwatch.StartNew();
                        try {
                            this.RaiseCommandReplyReceived(new HM800CommandReplyEventArgs(canData));
                        } catch(Exception ex) {
                            this.Logger.Error($"receive command {canData.GetUniversalCommandId():X2}:{BitConverter.ToString(canData.Data)} failed. {ex.Message}", ex);
                            // The failed frame is skipped and the thread goes on with the next
                            // one.
                            continue;
                        }
                    }
                }
            } catch (ObjectDisposedException ex) {
                this.Logger.Warn("Receive data collection was disposed", ex);
            }

            this.Logger.Info("Exiting CAN reply processing thread");
        }

        public bool IsReceivingCanOpenData { get; private set; }

        #region Event Handling

        private void WhenCanDataIsReceived(object sender, CanDataReceivedEventArgs e)
        {
            CanData adjustedData;
            if (e.Data.IsCanOpen) {
                adjustedData = e.Data;
            } else {
                // Non-CANopen replies carry the command id with the high bit set; clearing bit
                // 0x80 makes the reply's key match the key built for the outgoing command, so the
                // pending watchdog can be found. For example a reply with id 0xA3 is matched
                // against command 0x23.
                adjustedData = new CanData((byte)(e.Data.CommandId & ~0x80), e.Data.SequenceNumber, e.Data.Sender,
                    e.Data.Receiver, e.Data.Data);
            }
            var cancelled = false;
            var watchdogKey = new CanCommandKey();
            this.LockPort(t => {
                // The key is built with isReply false on purpose, so the control byte comes from
                // the same translator method that keyed the outgoing command.
                watchdogKey = this.GetWatchdogKey(adjustedData, false);
                var watchdog = this.GetWatchdog(watchdogKey);
                // If the watchdog is null then we should still process the data received, because it might be a response to an outside control command.
                if (watchdog != null) {
                    cancelled = true;
                    watchdog.TimedOut -= this.WhenWatchdogTimesOutCommand;
                    watchdog.Cancel();
                } else 
                    if (adjustedData.SequenceNumber != 255 && (!adjustedData.IsCanOpen || CanOpen.PacketTypeHasReply(adjustedData.PacketType))) {
                        this.Logger.DebugFormatted("Received a reply for command {0:X2} from {1:X2} that did not have a watchdog", adjustedData.CommandId, adjustedData.Sender);
                    }
            }, $"Received {adjustedData.GetUniversalCommandId():X2}");

            if (cancelled && SerialCanPort.CANLoggingEnabled) {
                this.Logger.DebugFormatted("Cancelling watchdog with key: {0}", watchdogKey);
            }

            // Data is always passed on, even when no watchdog matched, because it may answer a
            // command that this class did not send.
            this.ProcessCanDataReply(adjustedData);
        }

        /// <summary>
        ///     Handles the CanErrorReceived event of the CAN port.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="CanErrorReceivedEventArgs" /> instance containing the event data.</param>
        private void WhenCanErrorIsReceived(object sender, CanErrorReceivedEventArgs e) {
            this.Logger.WarnFormatted("Received a CAN error {0}", e.Error);

            // Errors are handled off the port's event thread because the handling raises events
            // and takes the port lock.
            Task.Run(() => this.ProcessCanError(e));
        }

        private void ProcessCanError(CanErrorReceivedEventArgs e) {
            string message;
            
            switch (e.Error) {
            case CanError.ReadError:
                message = Resource.CANReadFailure;
                break;
            case CanError.WriteError:
                message = Resource.MP_DeviceWriteError;
                break;
            case CanError.InvalidPacket:
                message = Resource.InvalidCANPacket;
                break;
            case CanError.OtherError:
                message = Resource.UknownCANError;
                break;
            case CanError.PortError:
                message = Resource.CANPortError;
                break;
            // An I/O cancellation is treated as a transient drop: a recovering disconnect, then an
            // immediate reconnect, without reopening the port.
            case CanError.IoCancelled:
                // ReSharper disable once ExplicitCallerInfoArgument
                this.RaiseDisconnected(new DisabledEventArgs(null, Resource.MP_AttemptingToRestoreConnection, true, true) {Recovering = true});
                this.IsEnabled = true;
                // ReSharper disable once ExplicitCallerInfoArgument
                this.RaiseConnected(new EnabledEventArgs(null, true));

                return;
            case CanError.AccessDenied:
                message = Resource.MP_USBUnplugged;
                break;
            default:
                throw new ArgumentOutOfRangeException();
            }

            this._logger.ErrorFormatted("Received CAN Error '{0}' {1}: {2}", message, e.Frame, e.Exception);
            this.RaiseErrorOccurred(new ExceptionEventArgs(message, e.Exception ?? new Exception(message)));
            // Clean up if it is not open.
            if (this.CanPort == null || !this.CanPort.IsOpen) {
                this.IsEnabled = false;
                if (!this._awaitingReconnection) {
                    // ReSharper disable once ExplicitCallerInfoArgument
                    var args = new DisabledEventArgs(null, message, true, true, e.Exception);
                    this.RaiseDisconnected(args);
                }
            } else if (!this.CanPort.CheckConnection()) {
                    this.IsEnabled = false;
                // ReSharper disable once ExplicitCallerInfoArgument
                var args = new DisabledEventArgs(null, message, true, true, e.Exception);
                this.RaiseDisconnected(args);
            }
        }

        private void WhenDeviceChanges(object sender, DeviceChangedEventArgs e) {
            this._logger.DebugFormatted("Received a device change event from {0} via {1}", sender, e.Sender);

            if (e.DeviceRemoved) {
                // ignore if it is already running, we'll wait for the reconnect.
                if (this._awaitingReconnection) {
                    this.Logger.Debug(
                        "Already attempting reconnect, but received another device removal event.");
                    return;
                }

                var isConnected = false;
                this.LockPort(t => {
                    // Removal of some other USB device leaves this port connected, and nothing
                    // further is done.
                    isConnected = this.CanPort != null && this.CanPort.CheckConnection();
                }, "Device Change");

                if (!isConnected) {
                    // This is set before Disable(true) so that the unexpected disable keeps the
                    // reconnect pending.
                    this._awaitingReconnection = true;
                    this._logger.ErrorFormatted("The CAN port is no longer connected after a USB device was unplugged.");
                    this.Disable(true, Resource.MP_USBUnplugged, true);
                }
            } else if (this._awaitingReconnection) {
                // wait for it to be added back
                if (!e.DeviceAdded) {
                    return;
                }

                // ReSharper disable once ExplicitCallerInfoArgument
                this.RaiseDisconnected(new DisabledEventArgs(null, Resource.MP_AttemptingToRestoreConnection, true, true) {Recovering = true});
                try {
                    // A short pause gives the re-added device time to become usable before it is
                    // opened.
                    Thread.Sleep(100);
                    this.Logger.InfoFormatted("Attempting reconnection to CAN port");
                    // The module addresses found before the outage are reused. If the port is
                    // already gone this is null, and Enable then connects to all modules.
                    this.Enable(this.ConnectedModules, true);
                    if (this.IsEnabled) {
                        this._logger.InfoFormatted("Successfully reconnected to CAN {0}", this.CanPort.GetHashCode());
                    }
                } catch (Exception ex) {
                    this._logger.ErrorFormatted("Failed to reconnect. {0} {1}", ex.Message, ex);
                }

                // A failed reconnect is reported as a final unexpected disconnect that is not
                // marked recoverable.
                if (!this.IsEnabled || this.CanPort == null) {
                    this.Disable(true, Resource.MP_ConnectionRetryFailed);
                }

                // Cleared whatever the outcome, so the next removal event starts a new attempt.
                this._awaitingReconnection = false;
            }
        }

        private void WhenWatchdogTimesOutCommand(object sender, EventArgs e) {
            var watchdog = sender as CanCommandWatchdog;
            if (watchdog == null) {
                return;
            }

            this.TimeoutWatchog(watchdog);
        }

        private void TimeoutWatchog(CanCommandWatchdog watchdog) {
            if (watchdog == null) {
                return;
            }

            this.Logger.ErrorFormatted("Watchdog with key {0} timed out.", watchdog.Key);
            watchdog.TimedOut -= this.WhenWatchdogTimesOutCommand;

            // The whole key is removed, not just this watchdog. This relies on at most one pending
            // command per key.
            this.LockPort(t => {
                if (!this._watchdogs.ContainsKey(watchdog.Key)) {
                    return;
                }

                this._watchdogs.Remove(watchdog.Key);
            }, "Watchdog Timeout");

            this.Logger.ErrorFormatted("Sending timeout error for watchdog with key {0}.", watchdog.Key);
            // The error is raised on a pool thread so that listeners do not run on the watchdog
            // timer or under the port lock.
            Task.Factory.StartNew(() =>
                                  this.RaiseCommandErrorReceived(
                                      new HM800CommandErrorEventArgs(
                                          watchdog.Key.CommandId,
                                          watchdog.Key.CanAddress, 
                                          watchdog.Key.Control,
                                          (Byte)HM800CommandCode.AcknowledgeTimedOut, 
                                          0)),
                                  CancellationToken.None,
                                  TaskCreationOptions.PreferFairness,
                                  TaskScheduler.Default,
                                  CultureInfo.CurrentUICulture);
        }
        #endregion


        /// <summary>
        /// Provides a default provider of ports.
        /// </summary>
        /// <seealso cref="ELBELIA.Devices.HM800.CAN.IO.ICanPortProvider" />
        public class DefaultCanPortProvider : ICanPortProvider
        {
            /// <summary>
            /// Gets an actual port.
            /// </summary>
            /// <param name="portName">Name of the port.</param>
            /// <param name="moduleAddresses">The module addresses.</param>
            /// <param name="logger">The logger.</param>
            /// <returns></returns>
            public ICanPort GetCanPort(string portName, byte[] moduleAddresses, IDeviceLogger logger)
            {
                return new SerialCanPort(portName, moduleAddresses, new HM800CanPortDetector(), logger);
            }

            /// <summary>
            /// Gets an emulated port.
            /// </summary>
            /// <param name="moduleAddresses">The module addresses.</param>
            /// <param name="logger">The logger.</param>
            /// <returns></returns>
            public ICanPort GetEmulatedPort(byte[] moduleAddresses, IDeviceLogger logger)
            {
                return new Emulator.EmulatedCanPort(logger);
            }

            /// <summary>
            /// Gets the emulated port.
            /// </summary>
            /// <param name="moduleAddresses">The module addresses.</param>
            /// <param name="logger">The logger.</param>
            /// <param name="emulatorFile">The emulator file.</param>
            /// <returns></returns>
            public ICanPort GetEmulatedPort(byte[] moduleAddresses, IDeviceLogger logger, string emulatorFile)
            {
                var port = new Emulator.EmulatedCanPort(logger);
                // A directory the emulator already has is kept. The given one is used only when it
                // is not empty.
                if (port.EmulatorDirectory == null &&
                    !string.IsNullOrEmpty(emulatorFile))
                {
                    port.EmulatorDirectory = emulatorFile;
                }

                return port;
            }
        }
    }
}
