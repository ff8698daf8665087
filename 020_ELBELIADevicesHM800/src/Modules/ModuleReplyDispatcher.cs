using System;
using System.Collections.Generic;
using System.Globalization;
using ELBELIA.Devices.HM800.Commands.Executors;
using System.Linq;
using ELBELIA.Devices.HM800.Properties;

namespace ELBELIA.Devices.HM800.Modules {
    /// <summary>
    /// Executes commands and dispatches unsolicited replies from the HM800 electronics
    /// </summary>
    public class ModuleReplyDispatcher : IDisposable {

        #region Fields

        /// <summary>
        /// A non-CANopen reply with this sequence number was not sent in answer to a command and is
        /// treated as unsolicited.
        /// </summary>
        private const byte UnsolicitedCommandSequenceNumber = 0xFF;

        /// <summary>
        /// Executors and modules are keyed by module address; both maps are filled and emptied
        /// together so an address in one is expected in the other.
        /// </summary>
        private readonly Dictionary<byte, IModuleCommandExecutor> _commandProviderLookup =
            new Dictionary<byte, IModuleCommandExecutor>();

        private readonly IDeviceLogger _logger;

        private readonly Dictionary<byte, ICanModule> _moduleLookup =
           new Dictionary<byte, ICanModule>();

        private readonly IModuleMessageProvider _messageProvider;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ModuleReplyDispatcher"/> class.
        /// </summary>
        /// <param name="messageProvider">
        /// The message provider.
        /// </param>
        /// <param name="logger">
        /// The logger.
        /// </param>
        /// <exception cref="System.ArgumentNullException">The message provider is a null reference
        /// or
        /// The logger is a null reference</exception>
        public ModuleReplyDispatcher(IModuleMessageProvider messageProvider, IDeviceLogger logger) {
            if (messageProvider == null) {
                throw new ArgumentNullException("messageProvider");
            }

            if (logger == null) {
                throw new ArgumentNullException("logger");
            }

            _messageProvider = messageProvider;
            _logger = logger;
            // Subscribed here and removed in Dispose; without disposing, the provider keeps this
            // dispatcher alive.
            _messageProvider.CommandReplyReceived += WhenMessageProviderCommandReplyIsReceived;
            _messageProvider.CommandErrorReceived += WhenMessageProviderCommandErrorIsReceived;
        }

        #endregion

        #region Public Events

        /// <summary>
        /// Raised for errors that are not handled
        /// </summary>
        public event EventHandler<ErrorEventArgs> Error;

        /// <summary>
        /// Raised when a module has an issue that is probably not recoverable.
        /// </summary>
        public event EventHandler<FatalModuleErrorEventArgs> FatalModuleError;

        /// <summary>
        /// Fires when a module reports that something happened without being commanded to respond.
        /// </summary>
        public event EventHandler<UnsolicitedReplyEventArgs> UnsolicitedReplyReceived;

        #endregion

        public byte[] ModuleAddresses
        {
            get
            {
                // Returns a snapshot copy, so callers can iterate while modules are registered or
                // removed.
                return _moduleLookup.Select(e => e.Value.Address).ToArray();
            }
        }

        public IList<ICanModule> Modules
        {
            get
            {
                return _moduleLookup.Select(e => e.Value).ToArray();
            }
        } 

        #region Public Methods and Operators

        /// <summary>
        /// This disposes the object
        /// </summary>
        public void Dispose() {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Registers a module with the dispatcher
        /// </summary>
        /// <param name="module">
        /// The module.
        /// </param>
        /// <param name="moduleCommandExecutor">
        /// The module command Executor.
        /// </param>
        /// <exception cref="System.ArgumentNullException">The module is a null reference\nor\nThe module command executor is a null reference</exception>
        public void RegisterModule(ICanModule module, IModuleCommandExecutor moduleCommandExecutor) {
            if (module == null) {
                throw new ArgumentNullException("module");
            }

            if (moduleCommandExecutor == null) {
                throw new ArgumentNullException("moduleCommandExecutor");
            }

            // Dictionary.Add throws on a duplicate address; the module map is added first, so a
            // failing executor add would leave the two maps out of step.
            _moduleLookup.Add(module.Address, module);
            _commandProviderLookup.Add(module.Address, moduleCommandExecutor);
        }

        /// <summary>
        /// Resets the commands.
        /// </summary>
        /// <remarks>Call this when the connection to the DCU is lost.</remarks>
        public void ResetCommands() {
            // Reset commands in progress so they will not have to timeout
            foreach (var item in this._commandProviderLookup) {
                // Lets pending commands end now instead of waiting for their timeouts after a lost
                // connection.
                item.Value.ResetCommands();
            }
        }

        public void SetModuleConnectionStatus(bool connected)
        {
            foreach (var module in this._moduleLookup)
            {
                module.Value.ConnectionAvailable = connected;
            }
        }

        /// <summary>
        /// Unregisters the module from the dispatcher
        /// </summary>
        /// <param name="module">
        /// The module.
        /// </param>
        /// <param name="moduleCommandExecutor">
        /// The module command Executor.
        /// </param>
        /// <exception cref="System.ArgumentNullException">The module is a null reference\nor\nThe module command executor is a null reference</exception>
        public void UnregisterModule(ICanModule module, ModuleCommandExecutor moduleCommandExecutor) {
            if (module == null) {
                throw new ArgumentNullException("module");
            }

            if (moduleCommandExecutor == null) {
                throw new ArgumentNullException("moduleCommandExecutor");
            }

            // Removal is keyed only by address; the passed executor is checked for null but not
            // compared with the registered one.
            if (this._moduleLookup.ContainsKey(module.Address)) {
                this._moduleLookup.Remove(module.Address);
            }

            if (this._commandProviderLookup.ContainsKey(module.Address)) {
                this._commandProviderLookup.Remove(module.Address);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Disposes the object. If disposing is true managed resources will be disposed.
        /// If disposing is false only unmanaged resources will be disposed.
        /// </summary>
        /// <param name="disposing">
        /// The disposing.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && this._messageProvider != null)
            {
                this._messageProvider.CommandReplyReceived -= WhenMessageProviderCommandReplyIsReceived;
                this._messageProvider.CommandErrorReceived -= WhenMessageProviderCommandErrorIsReceived;
            }
        }

        /// <summary>
        /// Processes the unsolicited reply. An overriding method may handle an unsolicited reply before it is handled by the dispatcher.
        /// </summary>
        /// <param name="commandId">
        /// The command id.
        /// </param>
        /// <param name="moduleAddress">
        /// The module address.
        /// </param>
        /// <param name="canData">The can Data.</param>
        /// <returns>
        /// true if processed; otherwise false
        /// </returns>
        protected virtual bool ProcessUnsolicitedReply(byte commandId, byte moduleAddress, CanData canData)
        {
            // A copy of the payload is taken before handlers run, so changes a handler makes to
            // the event data do not reach the executor parse.
            byte[] data = (canData.Data != null) ? (byte[])canData.Data.Clone() : null;

            var args = new UnsolicitedReplyEventArgs(commandId, moduleAddress, canData);
            RaiseUnsolicitedReply(args);
            // A subscriber that sets Handled stops all further dispatch of this reply.
            if (args.Handled)
            {
                return true;
            }

            // Unregistered addresses (possible when ProcessAllNodeIds is set) are reported to
            // subscribers only.
            if (_commandProviderLookup.ContainsKey(moduleAddress) == false)
            {
                return false;
            }

            switch (commandId)
            {
                case ModuleCommands.ReportStatusCommandId:
                    var executor = this._commandProviderLookup[moduleAddress];
                    // Status reports are parsed as command 1 with no payload.
                    return executor.Parse(1, false, null);
                case ModuleCommands.ReportAdcCommandId:
                    byte idToUse = 0;
                    if (HM800ModuleAddresses.IsAnalogModule(moduleAddress))
                    {
                        idToUse = ModuleCommands.ReportAdcCommandId;
                    }
                    else if (HM800ModuleAddresses.IsDspAnalogModule(moduleAddress))
                    {
                        idToUse = ModuleCommands.ReportAdcCommandId;
                    }
                    else if (HM800ModuleAddresses.IsBDSModule(moduleAddress))
                    {
                        idToUse = ModuleCommands.ReportAdcCommandId;
                    }

                    return _commandProviderLookup[moduleAddress].Parse(idToUse, true, data);
                case ModuleCommands.ReportMotorAdcCommandId:
                    return _commandProviderLookup[moduleAddress].Parse(ModuleCommands.ReportMotorAdcCommandId, true, data);
                case ModuleCommands.ErrorCommandId:
                    // Module error frames are always reported as processed, whether or not they
                    // map to a fatal error.
                    this.ProcessModuleError(moduleAddress, data);
                    return true;
                case ModuleCommands.ReportDigitalInputCommandId:
                     return _commandProviderLookup[moduleAddress].Parse(commandId, true, data);
                case ModuleCommands.ReportToteSitingCommandId:
                     return _commandProviderLookup[moduleAddress].Parse(commandId, true, data);
                case ModuleCommands.ReportConveyorReworkCommandId:
                     return _commandProviderLookup[moduleAddress].Parse(commandId, true, data);
                case ModuleCommands.ReportErrorStatusCommandId:
                    return _commandProviderLookup[moduleAddress].Parse(commandId, true, data);
                case ModuleCommands.ReportDiagnosticCommandId:
                    return _commandProviderLookup[moduleAddress].Parse(commandId, true, data);
                default:
                    return _commandProviderLookup[moduleAddress].Parse(commandId, true, data);
            }
        }

        private void ProcessModuleError(byte moduleAddress, byte[] data) {
            // The first byte is the error code; an empty frame is dropped silently.
            if(data == null || data.Length < 1)
            {
                return;
            }

            var errorCode = data[0];
            // Look up the module
            if (!_moduleLookup.ContainsKey(moduleAddress))
            {
                return;
            }
            var module = _moduleLookup[moduleAddress];
            if (module == null)
            {
                return;
            }
            
            Exception ex = null;
            switch (errorCode)
            {
                case ModuleErrorCodes.InvalidCommand:

                    // The invalid-command case reads a second byte for the rejected command id, so
                    // it needs at least two data bytes.
                    if (data.Length < 2)
                    {
                        break;
                    }

                    var commandId = data[1];

                    var invalidCommandException = new HM800Exception(
                        "The command was not supported or unable to be processed by the receiving module.");
                    // A rejected command is failed back to its executor and is not treated as
                    // fatal, since ex stays null.
                    _commandProviderLookup[moduleAddress].HandleError(commandId, invalidCommandException);
                    break;

                case ModuleErrorCodes.Overflow:

                    ex = new HM800Exception(
                        string.Format(
                            CultureInfo.CurrentCulture,
                            "A CAN buffer overflow occurred. Error data: {0}",
                            BitConverter.ToString(data)));
                    break;

                case ModuleErrorCodes.ErrorCounter:

                    ex = new HM800Exception(
                        string.Format(
                        CultureInfo.CurrentCulture,
                            "One of the error counters (RX/TX) has reached or exceeded the warning limit. Error data: {0}", 
                            BitConverter.ToString(data)));
                    // With IgnoreCanErrorCounters set, counter warnings are neither logged nor
                    // raised.
                    if (IgnoreCanErrorCounters)
                    {
                        return;
                    }
                    break;

                case ModuleErrorCodes.BusOff:
                    ex = new HM800Exception(
                        string.Format(
                            CultureInfo.CurrentCulture,
                            "The transmit error count exceeded 255 forcing the CAN controller to reset. Error data: {0}",
                            BitConverter.ToString(data)));
                    break;

                case ModuleErrorCodes.ErrorState:

                    ex = new HM800Exception(
                        string.Format(
                            CultureInfo.CurrentCulture,
                            "The CAN controller error stated changed. Error data: {0}",
                            BitConverter.ToString(data)));
                    break;
            }

            // Only codes that set ex are fatal; unknown codes fall through and are ignored.
            if (ex != null)
            {
                // Error was determinded to be a fatal error
                _logger.Error(ex.Message, ex);
                // Assume that the module can not communicate and raise an event to log it and set 
                // the device state to only allow maintenance.
                this.RaiseFatalModuleError(new FatalModuleErrorEventArgs(module, ex));
            }
        }

        /// <summary>
        /// When true, CAN error-counter warnings from modules are suppressed.
        /// </summary>
        public bool IgnoreCanErrorCounters { get; set; }

        private void WhenMessageProviderCommandErrorIsReceived(object sender, HM800CommandErrorEventArgs e)
        {
            if (!this._moduleLookup.ContainsKey(e.Address))
            {
                return;
            }
            var meesageProvider = this._moduleLookup[e.Address];
            // The executor is looked up by the same address; it is present whenever the module is,
            // since both are registered together.
            var cmd = this._commandProviderLookup[e.Address];
            if(meesageProvider == null)
            {
                _logger.Error(
                    string.Format(CultureInfo.InvariantCulture, "HM800 received error for command {0} for unknown module {1}. This was: ", e.CommandId.ToString("X2", CultureInfo.InvariantCulture), e.Address.ToString("X2", CultureInfo.InvariantCulture)),  
                    e.Exception);
                this.OnErrorOccurred(new ErrorEventArgs(e.Exception.Message, e.Exception));
                return;
            }

            _logger.Error(string.Format(
                CultureInfo.InvariantCulture, 
                "HM800 received error for command {0} for module {1} ({2}): ",
                e.CommandId.ToString("X2", CultureInfo.InvariantCulture),
                 e.Address.ToString("X2", CultureInfo.InvariantCulture),
                 meesageProvider.ModuleName
                 ), e.Exception);
            
            cmd.HandleError(e.CommandId, e.Exception);
        }

        /// <summary>
        /// Gets or sets a value indicating whether all node ids will be processed or just ones that are registered.
        /// </summary>
        /// <value><c>true</c> if [process all node ids]; otherwise, <c>false</c>.</value>
        public bool ProcessAllNodeIds { get; set; }

        /// <summary>
        /// When this is called it will send the command to the named module.
        /// </summary>
        /// <param name="sender">Object that is calling</param>
        /// <param name="e">The args that hold the command to call</param>
        private void WhenMessageProviderCommandReplyIsReceived(object sender, HM800CommandReplyEventArgs e)
        {
            bool isUnsolicited = false;
            // With ProcessAllNodeIds set, any reply from an unregistered address goes the
            // unsolicited route instead of being dropped.
            if (ProcessAllNodeIds && !this._moduleLookup.ContainsKey(e.Address))
            {
                isUnsolicited = true;
            }
            else if (!e.CanData.IsCanOpen && e.CanData.SequenceNumber == UnsolicitedCommandSequenceNumber)
            {
                isUnsolicited = true;
            }

            if (isUnsolicited)
            {
                // Skipped when the serial port already logs CAN traffic, to avoid logging each
                // frame twice.
                if (_logger.IsDebugEnabled && !SerialCanPort.CANLoggingEnabled)
                {
                    _logger.DebugFormatted(CultureInfo.InvariantCulture, "IN:  Unsolicited Command ({2:X2}): {0} Data: {1}", e.CommandId.ToString("X2", CultureInfo.InvariantCulture), ((e.GetData() != null) ? BitConverter.ToString(e.GetData()) : string.Empty), e.Address);
                }

                ProcessUnsolicitedReply(e.CanData.CommandId, e.Address, e.CanData);
                return;
            }
            // Solicited replies from unknown addresses are logged at debug level and dropped.
            if (!this._moduleLookup.ContainsKey(e.Address))
            {
                _logger.DebugFormatted("No module to handle reply from address {0:X2} with data: {1}", e.Address, ((e.GetData() != null) ? BitConverter.ToString(e.GetData()) : string.Empty));
                return;
            }

            var module = this._moduleLookup[e.Address];
            var commandExecutor = this._commandProviderLookup[e.Address];
            // Executors always get a non-null array, empty when the reply carries no data.
            var data = e.GetData() ?? new byte[0];
            if (module == null)
            {
                _logger.InfoFormatted(CultureInfo.InvariantCulture, "Received UNHANDLED HM800 reply. CMD-ID: {0} from {1}: {2}", e.CommandId.ToString("X2", CultureInfo.InvariantCulture), e.Address.ToString("X2", CultureInfo.InvariantCulture), BitConverter.ToString(data));
                return;
            }

            if (this._logger.IsDebugEnabled && !SerialCanPort.CANLoggingEnabled)
            {
                _logger.DebugFormatted(CultureInfo.InvariantCulture, "IN:  Command: {0} from {1} ({2}): {3}", e.CommandId.ToString("X2", CultureInfo.InvariantCulture), e.Address.ToString("X2", CultureInfo.InvariantCulture), module.ModuleName, BitConverter.ToString(data));
            }

            // CANopen packets of an unsolicited type are flagged so the executor does not match
            // them to a pending command.
            bool isCanopen = e.CanData.IsCanOpen && CanOpen.IsPacketTypeUnsolicited(e.CanData.PacketType);
            if (!commandExecutor.Parse(e.CommandId, isCanopen, data, e.CanData))
            {
                this._logger.ErrorFormatted(CultureInfo.InvariantCulture, "Executor {0} did not parse cmdId: {1:X2} from {2:X2} ({3}): {4}", commandExecutor.GetType().Name, e.CommandId, e.Address, module.ModuleName, BitConverter.ToString(data));
            }
        }

        /// <summary>
        /// Raises the <see cref="FatalModuleError" /> event.
        /// </summary>
        /// <param name="args">
        /// The <see cref="FatalModuleErrorEventArgs" /> instance containing the event data.
        /// </param>
        protected virtual void RaiseFatalModuleError(FatalModuleErrorEventArgs args)
        {
            // Raised after the error is logged; handlers are expected to restrict the device to
            // maintenance.
            this.FatalModuleError?.Invoke(this, args);
        }

        /// <summary>
        /// Raises the <see cref="UnsolicitedReplyReceived" /> event.
        /// </summary>
        /// <param name="args">
        /// The <see cref="UnsolicitedReplyEventArgs" /> instance containing the event data.
        /// </param>
        protected virtual void RaiseUnsolicitedReply(UnsolicitedReplyEventArgs args)
        {
            this.UnsolicitedReplyReceived?.Invoke(this, args);
        }

        #endregion

        protected void OnErrorOccurred(ErrorEventArgs e)
        {
            this.Error?.Invoke(this, e);
        }
    }
}
