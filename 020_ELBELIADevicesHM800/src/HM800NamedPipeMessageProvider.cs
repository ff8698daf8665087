/*
 * Connects to a device handler through IHM800Communication, opens the return named pipe that the
 * handler names, and runs a background thread that reads message-mode packets and turns them into
 * reply, error and connection-state events. Enable decides from the requested module addresses
 * whether an existing connection must be rebuilt, and Connect then connects the device handler
 * before listening, because the return pipe name is only requested while the handler counts as
 * connected. Disconnect tears down in reverse: it stops the read thread, disconnects the handler,
 * disposes the classic scheduler and raises Disconnected. The read thread and the callers share
 * _stopListening, _pipe (guarded by _pipeLock) and IsDeviceHandlerConnected (changed under
 * _locker). Replies are raised on tasks rather than on the read thread, so a slow handler does not
 * hold up pipe reads.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ELBELIA.Devices.HM800.Properties;
using ELBELIA.Devices.Scripting;

namespace ELBELIA.Devices.HM800
{
	/// <summary>
	///     Wraps the high-speed device handler communications through the CAN-IO service with a message provider interface.
	/// </summary>
	public class HM800NamedPipeMessageProvider : IModuleMessageProvider, IDisposable
	{
		#region Constants

		/// <summary>
		/// Reads that fill this whole buffer count as oversize, so the largest packet that is
		/// dispatched is 1023 bytes.
		/// </summary>
		private const int BufferSize = 1024;
		private const string EmulatorPortName = "EMU:";
		/// <summary>
		/// Packet type ids, compared after HandleReturnPipeMessage has cleared the reply bit from
		/// the first byte.
		/// </summary>
		private const byte PidCommunicationError = 0x0E;
		private const byte PidDisconnect = 0x02;
		private const byte PidError = 0x06;
		private const byte PidSendHM800Command = 0x04;
		/// <summary>
		/// High bit that marks a reply; it is masked off packet types and command ids, so 0x84
		/// becomes 0x04.
		/// </summary>
		private const byte PipeReplyHM800Cmd = 0x80;

		#endregion

		#region Declarations

		private readonly IHM800Communication _deviceCommunication;
		private readonly IDeviceLogger _logger;
		private readonly string _readThreadName;
		private readonly HM800ErrorProvider _errorProvider = new HM800ErrorProvider();
		private readonly object _locker = new object();
		private readonly object _pipeLock = new object();
		private Thread _listeningThread;
		private INamedPipeClient _pipe;
		/// <summary>
		/// True whenever no read thread should run; set by StopListening or by a disconnect packet
		/// and polled by the read loop without a lock.
		/// </summary>
		private bool _stopListening;
		/// <summary>
		/// Created lazily for classic grain gage replies and disposed by CleanupSchedulers on each
		/// teardown path.
		/// </summary>
		private ScriptTaskScheduler _classicScheduler;

		#endregion

		#region Constructor

		/// <summary>
		///     Initializes a new instance of the <see cref="HM800NamedPipeMessageProvider" /> class.
		/// </summary>
		/// <param name="deviceCommunication"></param>
		/// <param name="logger"></param>
		public HM800NamedPipeMessageProvider(IHM800Communication deviceCommunication, IDeviceLogger logger)
		{
			_readThreadName = string.Format(CultureInfo.InvariantCulture, Resources.HM800NamedPipeMessageProvider_HM800NamedPipeMessageProvider_Device_Handler_Named_Pipe_Read_Thread);
			if (logger == null)
			{
				throw new ArgumentNullException("logger");
			}

			_logger = logger;
			_deviceCommunication = deviceCommunication;
			// Milliseconds that StartListening waits for IsEnabled after starting the read thread.
			ConnectTimeout = 22000;
			ForceCloseTimeout = 10000;
			// Starts true so no listening state is assumed before the first Connect.
			_stopListening = true;
			PortName = "ATO:";
		}

		#endregion

		#region IModuleMessageProvider Implementation

		public event EventHandler<HM800CommandErrorEventArgs> CommandErrorReceived;
		public event EventHandler<HM800CommandReplyEventArgs> CommandReplyReceived;
		public event EventHandler<EnabledEventArgs> Connected;
		public event EventHandler<DisabledEventArgs> Disconnected;
		public event EventHandler<ExceptionEventArgs> ErrorOccurred;

		/// <summary>
		///     Gets or sets the connected module addresses.
		/// </summary>
		public byte[] ConnectedModules { get; private set; }

		/// <summary>
		///     Gets or sets the emulator file directory.
		/// </summary>
		public string EmulatorDirectory { get; set; }

		/// <summary>
		///     Gets or sets the emulator file path.
		/// </summary>
		public string EmulatorFilePath
		{
			get { return EmulatorDirectory; }
			set { EmulatorDirectory = value; }
		}

		/// <summary>
		///     Gets or sets whether the emulator is enabled.
		/// </summary>
		public bool EnableEmulator { get; set; }

		/// <summary>
		///     Gets whether the message provider is connected.
		/// </summary>
		public bool IsEnabled
		{
			// All three must hold; IsCANConnected calls the communication layer on every read, so
			// this getter does the same.
			get { return IsDeviceHandlerConnected && IsListening && IsCANConnected; }
		}

		/// <summary>
		///     Gets or sets the port name.
		/// </summary>
		public string PortName { get; set; }

		/// <summary>
		///     Disables the message provider.
		/// </summary>
		public void Disable()
		{
			Disconnect();
		}

		/// <summary>
		///     Enables the <see cref="HM800NamedPipeMessageProvider" />
		/// </summary>
		/// <param name="moduleAddresses">The module addresses.</param>
		public void Enable(byte[] moduleAddresses)
		{
			if (moduleAddresses == null)
			{
				throw new ArgumentNullException("moduleAddresses");
			}

			// Reconnect only when the requested set differs. Example: connected {1,2} and
			// requested {2,1} have equal length and every address is present, so no reconnect;
			// requested {1,3} fails the Contains check and forces one. Requested {1,1} against
			// {1,2} also passes both checks.
			var reconnect = false;

			if (ConnectedModules == null)
			{
				reconnect = true;
			}
			else if ((moduleAddresses.Length != ConnectedModules.Length))
			{
				reconnect = true;
			}
			else
			{
				var connectedModulesList = ConnectedModules.ToList();
				if (moduleAddresses.Any(moduleAddress => !connectedModulesList.Contains(moduleAddress)))
				{
					reconnect = true;
				}
			}

			// Stored before Connect because ConnectDeviceHandler passes ConnectedModules and its
			// length to the handler.
			ConnectedModules = moduleAddresses;
			Connect(reconnect);
		}

		/// <summary>
		///     Disconnects the <see cref="HM800NamedPipeMessageProvider" />
		/// </summary>
		public void Disconnect()
		{
			// Each stage is timed only for the debug log; the steps run whether or not either
			// stage was active.
			var before = DateTime.Now;
			if (IsListening)
			{
				StopListening();
			}

			var totalTimeToStopListening = DateTime.Now.Subtract(before);
			_logger.DebugFormatted(CultureInfo.InvariantCulture, "Waited for {0} milliseconds for the pipe read thread to exit.", totalTimeToStopListening.TotalMilliseconds);

			before = DateTime.Now;
			if (IsDeviceHandlerConnected)
			{
				DisconnectDeviceHandler();
			}

			var totalTimetoDisconnectDeviceHandler = DateTime.Now.Subtract(before);
			_logger.DebugFormatted(CultureInfo.InvariantCulture, "Waited for {0} milliseconds for the device handler to disconnect.", totalTimetoDisconnectDeviceHandler.TotalMilliseconds);

			CleanupSchedulers();
			// Raised on every call, even when nothing was connected, with no message and both
			// flags false.
			RaiseDisconnected(new DisabledEventArgs(null, string.Empty, false, false));
		}

		private void CleanupSchedulers()
		{
			if (_classicScheduler != null)
			{
				_classicScheduler.Dispose();
				_classicScheduler = null;
			}
		}

		/// <summary>
		///     Dispose of the <see cref="HM800NamedPipeMessageProvider" /> object.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		///     Releases the resources used by the provider.
		/// </summary>
		/// <param name="disposing">Whether managed resources are being disposed.</param>
		protected virtual void Dispose(bool disposing)
		{
			// Only the managed path does work; a finalizer call with false returns at once.
			if (!disposing)
			{
				return;
			}

			CleanupSchedulers();
			try
			{
				// Errors from teardown are logged, not rethrown, so Dispose does not throw from a
				// disconnect failure.
				Disconnect();
			}
			catch (Exception exception)
			{
				_logger.Error(exception.Message, exception);
			}
		}

		/// <summary>
		/// 	Forwards command error events as a background task as to keep the CAN service from
		/// 	blocking for response completion.
		/// </summary>
		/// <param name="args"></param>
		protected virtual void RaiseCommandErrorReceived(HM800CommandErrorEventArgs args)
		{
			// Runs on the calling thread; HandleReturnPipeMessage is what moves this onto a task.
			if (CommandErrorReceived != null)
			{
				CommandErrorReceived(this, args);
			}
		}

		/// <summary>
		/// 	Forwards command reply events as a background task as to keep the CAN service from
		/// 	blocking for response completion.
		/// </summary>
		/// <param name="args"></param>
		protected virtual void RaiseCommandReplyReceived(HM800CommandReplyEventArgs args)
		{
			if (CommandReplyReceived != null)
			{
				CommandReplyReceived(this, args);
			}
			else
			{
				// Unhandled replies are only logged, not queued, so a reply that arrives before a
				// subscriber is lost.
				_logger.InfoFormatted("Received a command reply for {0:X2} but no listeners were available to handle it", args.CommandId);
			}
		}

		/// <summary>
		///     Forwards the Disconnected event.
		/// </summary>
		/// <param name="args"></param>
		protected virtual void RaiseDisconnected(DisabledEventArgs args)
		{
			// The delegate is copied first so a handler removed on another thread between check
			// and call does not cause a null call.
			var handler = Disconnected;
			if (handler != null)
			{
				handler(this, args);
			}
		}

		/// <summary>
		///     Raises the error occurred event.
		/// </summary>
		/// <param name="exception">Exception to raise</param>
		protected virtual void RaiseErrorOccurred(Exception exception)
		{
			var handler = ErrorOccurred;
			if (handler != null) 
			{
				handler(this, new ExceptionEventArgs(string.Empty, exception));
			}
		}

		#endregion

		#region Properties

		/// <summary>
		///     Gets or sets the connect timeout.
		/// </summary>
		public int ConnectTimeout { get; set; }

		/// <summary>
		///     Gets or sets the force close timeout.
		/// </summary>
		public int ForceCloseTimeout { get; set; }

		/// <summary>
		/// 	Gets whether the CAN is currently connected or needs to be connected.
		/// </summary>
		public bool IsCANConnected
		{
			get
			{
				try
				{
					// A status of 0 means connected; any exception from the check is reported as
					// not connected rather than thrown.
					return (_deviceCommunication.CheckCANConnectionStatus() == 0);
				}
				catch
				{
					return false;
				}
			}
		}

		/// <summary>
		///     Gets whether the device handler is connected.
		/// </summary>
		public bool IsDeviceHandlerConnected { get; private set; }

		/// <summary>
		///     Gets whether the message provider is listening for data.
		/// </summary>
		public bool IsListening { get; private set; }

		#endregion

		#region Methods
		/// <summary>
		///     Connects to the device handler and starts listening on the named pipe.
		/// </summary>
		/// <param name="reconnect">Whether to reconnect or not.</param>
		protected void Connect(bool reconnect)
		{
			// Already enabled and no reconnect requested means nothing to do; with reconnect the
			// full Disconnect runs first. When not fully enabled, the steps below skip whatever
			// part is still up.
			if (IsEnabled)
			{
				if (reconnect)
				{
					Disconnect();
				}
				else
				{
					return;
				}
			}

			ConnectDeviceHandler();
			// If listening fails, the handler connection is undone so the provider is not left
			// half connected, and the original exception is rethrown.
			try
			{
				StartListening();
			}
			catch (Exception)
			{
				DisconnectDeviceHandler();
				throw;
			}
		}

		private void ConnectDeviceHandler()
		{
			lock (_locker)
			{
				if (IsDeviceHandlerConnected)
				{
					return;
				}

				_logger.Info("Connecting to device handler with the following parameters:");
				_logger.InfoFormatted("Module Addresses: {0}", BitConverter.ToString(ConnectedModules));
				_logger.InfoFormatted("Port Name: {0}", EnableEmulator ? EmulatorPortName : PortName);
				// With the emulator enabled the emulator port name replaces PortName for this
				// connect only.
				var connectStatus = _deviceCommunication.Connect(ConnectedModules, ConnectedModules.Length,
				                                                 EnableEmulator
					                                                 ? EmulatorPortName
					                                                 : PortName, string.Empty);
				if (connectStatus != 0)
				{
					_logger.ErrorFormatted(CultureInfo.InvariantCulture,
					                       "Unable to connect to device handler. Error:{0}",
					                       connectStatus);
				}
				// A failed connect only clears the flag here; whether an exception is thrown
				// depends on the CAN check below.
				IsDeviceHandlerConnected = (connectStatus == 0);

				// When CAN is down the handler is disconnected and the flag cleared even if that
				// disconnect throws. The exception carries the mapped handler error when connect
				// itself failed, otherwise a generic CAN failure message.
				if (!IsCANConnected)
				{
					try
					{
						DisconnectDeviceHandler();
					}
					catch (Exception exception)
					{
						_logger.Error("The CAN connection failed after connecting to the device handler.", exception);
					}
					finally
					{
						IsDeviceHandlerConnected = false;
					}


					if (connectStatus != 0)
					{
						var exception = _errorProvider.GetExceptionFromErrorCode(connectStatus);
						throw new HM800MessageProviderException(exception.Message, exception);
					}

					throw new HM800MessageProviderException(Resources.HM800NamedPipeMessageProvider_ConnectDeviceHandler_The_CAN_connection_was_not_successful_);
				}
			}
		}

		private void DisconnectDeviceHandler()
		{
			lock (_locker)
			{
				if (!IsDeviceHandlerConnected)
				{
					return;
				}

				try
				{
					var before = DateTime.Now;
					var result = _deviceCommunication.Disconnect();
					var totalTimeToWait = DateTime.Now.Subtract(before);

					_logger.DebugFormatted(CultureInfo.InvariantCulture, "Waited for {0} milliseconds for result from device handler disconnect.", totalTimeToWait.TotalMilliseconds);

					// A non-zero result kills the CAN IO service process and logs the mapped
					// error; no exception leaves this method and the finally block still clears
					// the connected flag.
					if (result != 0)
					{
						_logger.Warn("Failed to disconnect normally from device handler.  Forcing CAN IO closed.");
						ForceCloseCANService();

						var exception = _errorProvider.GetExceptionFromErrorCode(result);
						_logger.ErrorFormatted(CultureInfo.InvariantCulture, "Failed to disconnect from the device handler: {0}", exception.Message);
					}
				}
				catch (Exception e)
				{
					// Any exception from the handler also leads to a forced close, so after this
					// method the service is either cleanly disconnected or killed.
					ForceCloseCANService();
					_logger.ErrorFormatted(CultureInfo.InvariantCulture, "Failed to disconnect from the device handler: {0}", e.Message);
				}
				finally
				{
					IsDeviceHandlerConnected = false;
				}
			}
		}

		private void ForceCloseCANService()
		{
			lock (_locker)
			{
				_logger.Error("Forcing close of the CAN IO service.");
				// Every process with this name is killed, not just one tied to this provider.
				var processesForForceClose = Process.GetProcessesByName("ELBELIA.CANIO.Service");
				foreach (var p in processesForForceClose)
				{
					p.Kill();
				}
			}
		}

		private string GetReturnPipeName()
		{
			if (!IsDeviceHandlerConnected)
			{
				// An empty name makes StartListening throw, so listening cannot start without a
				// connected handler.
				return string.Empty;
			}

			return _deviceCommunication.GetTransportPipeName();
		}

		private void HandleComStateMessage(int errorCode)
		{
			// Each state code maps to a Disconnected event with its own message and flags, except
			// the reconnected code, which raises Connected; codes not listed fall to the unknown
			// disconnect case.
			switch (errorCode)
			{
				case 0xA7: //CAN_USB_UNPLUGGED
					_logger.Error("The CAN USB cable is unplugged.");
					RaiseDisconnected(new DisabledEventArgs(null, ELBELIA.Devices.Properties.Resource.MP_USBUnplugged, true, true));
					break;
				case 0xAB: //CAN_USB_CHOPPY
					_logger.Error("The CAN USB connection is unstable.");
					RaiseDisconnected(new DisabledEventArgs(null, ELBELIA.Devices.Properties.Resource.MP_USBUnstable, true, true));
					break;
				case 0xAA: //CAN_RETRY_FAILED
					_logger.Error("The CAN failed to automatically reconnect.");
					RaiseDisconnected(new DisabledEventArgs(null, ELBELIA.Devices.Properties.Resource.MP_ConnectionRetryFailed, true, false));
					break;
				case 0xA8: //CAN_TRYING_RECONNECT
					_logger.Error("The CAN is attempting to automatically reconnect.");
					// Recovering is set only for the reconnect-in-progress code so subscribers can
					// tell a pending retry from a final loss.
					RaiseDisconnected(new DisabledEventArgs(null,
															ELBELIA.Devices.Properties.Resource.MP_AttemptingToRestoreConnection,
															true,
															true) { Recovering = true });
					break;
				case 0xA9: //CAN_RECONNECTED
					_logger.Error("The CAN reconnected successfully.");
					RaiseConnected(new EnabledEventArgs(null, true));
					break;
				case 0x99: //CAN_WRITE_ERROR
					_logger.Error("The CAN service was unable to write out the port.");
					RaiseDisconnected(new DisabledEventArgs(null, ELBELIA.Devices.Properties.Resource.MP_DeviceWriteError, true, true));
					break;
				default: //CAN_ERROR
					_logger.ErrorFormatted(CultureInfo.InvariantCulture, "The CAN service lost connection for an unknown reason: {0}", errorCode);
					RaiseDisconnected(new DisabledEventArgs(null, ELBELIA.Devices.Properties.Resource.MP_UnknownDisconnect, true, false));
					break;
			}
		}

		private void HandleReturnPipeMessage(byte[] message)
		{
			// Clears the reply bit when set and leaves the type unchanged otherwise: 0x84 and 0x04
			// both give 0x04.
			var normalizedPacketType = (int) ((PipeReplyHM800Cmd & message[0]) == PipeReplyHM800Cmd
			                                  ? PipeReplyHM800Cmd ^ message[0]
			                                  : message[0]);

			switch (normalizedPacketType)
			{
				case PidSendHM800Command:
					_logger.DebugFormatted(CultureInfo.InvariantCulture, "Received command reply: {0}", BitConverter.ToString(message));

					// Reply layout: byte 1 module, byte 2 command with the reply bit cleared, byte
					// 3 sequence number, and data from byte 4 on. Example 84 05 F6 FF gives module
					// 5, command 0x76 (118) and sequence 0xFF.
					var moduleAddress = message[1];
					var commandReply = (byte) (message[2] & ~PipeReplyHM800Cmd);
					var sequenceNumber = message[3];
					var commandData = message.SubArray(4, message.Length - 4);
					var eventArgs = new HM800CommandReplyEventArgs(new CanData(commandReply, sequenceNumber, moduleAddress,
					                                                           0, commandData));

					var scheduler = TaskScheduler.Default;

					var classicGrainGageCommandIds = new List<byte>
					                                 {
						                                 118,
						                                 122,
						                                 123
					                                 };

					// Only sequence 0xFF with command 118, 122 or 123 goes to the shared classic
					// scheduler; every other reply runs on the default pool scheduler.
					var isClassicGrainGageCommand = sequenceNumber == 0xFF &&
					                                classicGrainGageCommandIds.Contains(commandReply);

					if (isClassicGrainGageCommand)
					{
						if (_classicScheduler == null)
						{
							_classicScheduler = new ScriptTaskScheduler(Resources.HM800NamedPipeMessageProvider_HandleReturnPipeMessage_Classic_Grain_Gage_State_Machine);
						}
						scheduler = _classicScheduler;
					}

					Task.Factory.StartNew(() => RaiseCommandReplyReceived(eventArgs), CancellationToken.None, TaskCreationOptions.PreferFairness, scheduler, CultureInfo.CurrentUICulture);
					break;

				case PidError:
					_logger.DebugFormatted(CultureInfo.InvariantCulture, "Received command error: {0}", BitConverter.ToString(message));

					// Error layout: module, command id and control byte, then two Int32 values
					// read with BitConverter from offsets 4 and 8, so the packet must hold at
					// least 12 bytes.
					var module = message[1];
					var commandId = message[2];
					var control = message[3];
					var hmErrorCode = BitConverter.ToInt32(message, 4);
					var win32ErrorCode = BitConverter.ToInt32(message, 8);

					Task.Factory.StartNew(
						() =>
						RaiseCommandErrorReceived(new HM800CommandErrorEventArgs(commandId, module, control, hmErrorCode, win32ErrorCode)),
						CancellationToken.None,
						TaskCreationOptions.None,
						TaskScheduler.Default,
						CultureInfo.CurrentUICulture);
					break;

				case PidDisconnect:
					// The loop sees this flag on its next check and exits; because the flag is
					// set, the lost-pipe teardown after the loop is skipped.
					_stopListening = true;
					break;

				case PidCommunicationError:
					_logger.DebugFormatted(CultureInfo.InvariantCulture, "Received communication error: {0}", BitConverter.ToString(message));
					// The state code is the Int32 at offset 4 and is handled on a pool task, so
					// its events are not raised on the read thread.
					Task.Factory.StartNew(() => HandleComStateMessage(BitConverter.ToInt32(message, 4)), CultureInfo.CurrentUICulture);
					break;

				default:
					_logger.Error("The incoming message was unrecognized: " + BitConverter.ToString(message));
					return;
			}
		}

		private void ListeningThread()
		{
			// Reset by the thread itself, so a stop requested before the thread starts is
			// overwritten.
			_stopListening = false;
			var buffer = new byte[BufferSize];

			try
			{
				using (_pipe)
				{
					// StartListening spins on IsEnabled, which needs this value to become true.
					IsListening = !_stopListening && _pipe.IsConnected;
					while (!_stopListening && _pipe.IsConnected)
					{
						// When the pipe cannot be read the loop retries at once without any wait.
						if (!_pipe.CanRead)
						{
							continue;
						}

						var bytesRead = _pipe.Read(buffer, 0, buffer.Length);
						// Only 1 to 1023 bytes are dispatched; a zero-byte read is ignored and a
						// full-buffer read is reported as oversize below.
						if (bytesRead > 0 && bytesRead < BufferSize)
						{
							var readData = buffer.SubArray(0, bytesRead);
							HandleReturnPipeMessage(readData);
						}
						else if (!_pipe.IsConnected && bytesRead != 0)
						{
							_logger.Error("Received an invalid message response from the named pipe: " +
							              BitConverter.ToString(buffer));
							_stopListening = true;
						}
						else if (bytesRead != 0)
						{
							RaiseErrorOccurred(new NamedPipeReadFailureException(Resources.HM800NamedPipeMessageProvider_ListeningThread_Received_a_message_that_was_larger_than_the_pipe_buffer__ + BitConverter.ToString(buffer)));
						}
					}

					IsListening = false;
					// The pipe dropped without a stop request, so the handler is disconnected and
					// error and Disconnected events are raised from this thread.
					if (!_pipe.IsConnected && !_stopListening)
					{
						DisconnectDeviceHandler();
						RaiseErrorOccurred(new NamedPipeReadFailureException(Resources.HM800NamedPipeMessageProvider_ListeningThread_An_error_occurred_while_reading_from_the_named_pipe_));
						RaiseDisconnected(new DisabledEventArgs(null, Resources.HM800NamedPipeMessageProvider_ListeningThread_An_error_occurred_while_reading_from_the_named_pipe_, true, false));
						CleanupSchedulers();
					}
				}
			}
			catch (Exception exception)
			{
				IsListening = false;
				// Exceptions after a stop request are expected, because StopListening disposes the
				// pipe under the reader, and are dropped without events.
				if (!_stopListening)
				{
					_logger.Error("An error occurred while reading from the named pipe.", exception);
					DisconnectDeviceHandler();
					RaiseErrorOccurred(exception);
					RaiseDisconnected(new DisabledEventArgs(null, Resources.HM800NamedPipeMessageProvider_ListeningThread_An_error_occurred_while_reading_from_the_named_pipe_, true, false));
					CleanupSchedulers();
				}
			}
			finally
			{
				// The pipe is disposed and cleared under the lock whatever way the loop ended, so
				// StopListening does not find a stale reference.
				lock (_pipeLock)
				{
					if (_pipe != null)
					{
						_pipe.Dispose();
						_pipe = null;
					}
				}
			}
		}

		private void RaiseConnected(EnabledEventArgs args)
		{
			var handler = Connected;
			if (handler != null) 
			{
				handler(this, args);
			}
		}

		private void StartListening()
		{
			if (IsListening)
			{
				return;
			}

			// Requires a connected handler; Connect guarantees this by calling
			// ConnectDeviceHandler first.
			var readPipeName = GetReturnPipeName();

			if (string.IsNullOrEmpty(readPipeName))
			{
				throw new HM800MessageProviderException(Resources.HM800NamedPipeMessageProvider_StartListening_The_device_handler_did_not_provide_a_return_pipe_name_);
			}

			lock (_pipeLock)
			{
				_logger.InfoFormatted("Connecting to {0} pipe.", readPipeName);
				// Opens the local server pipe both ways; message read mode is set only after a
				// successful connect.
				_pipe = _deviceCommunication.GetNewPipeClient(".", readPipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
				_pipe.Connect();

				if (!_pipe.IsConnected)
				{
					throw new HM800MessageProviderException(Resources.HM800NamedPipeMessageProvider_StartListening_The_pipe_to_the_device_handler_did_not_connect_properly_);
				}

				_pipe.ReadMode = PipeTransmissionMode.Message;
			}

			// The thread takes the caller's UI culture so messages raised from it match the
			// caller.
			_listeningThread = new Thread(ListeningThread)
			                   {
				                   Name = _readThreadName,
				                   CurrentUICulture = CultureInfo.CurrentUICulture
			                   };
			_listeningThread.Start();

			// Wait for the listening thread and pipe to know that there is supposedly a connection or not.
			if (!SpinWait.SpinUntil(() => IsEnabled, ConnectTimeout))
			{
				// Thrown when IsEnabled does not become true within ConnectTimeout milliseconds,
				// 22000 by default; the read thread is not stopped here.
				throw new HM800MessageProviderException(Resources.HM800NamedPipeMessageProvider_StartListening_The_device_handler_data_read_thread_did_not_start_correctly_);
			}

		}

		private void StopListening()
		{
			// Set before disposing the pipe so the read thread treats the resulting read failure
			// as a requested stop.
			_stopListening = true;
			lock (_pipeLock)
			{
				if (_pipe != null)
				{
					_pipe.Dispose();
				}
			}

			// Waits at most 5000 ms; the read thread may still be running when this returns.
			_listeningThread.Join(5000);
			CleanupSchedulers();
		}
		#endregion
	}
}
