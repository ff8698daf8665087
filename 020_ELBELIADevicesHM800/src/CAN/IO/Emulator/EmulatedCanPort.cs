/*
 * Emulates an HM800 CAN port in-process. Open loads a legacy XML emulator definition, and Write
 * passes each outgoing request to that emulator. The emulator answers by calling back through the
 * ICanPortControl members, which raise CanDataReceived or CanErrorReceived on this port. Open must
 * succeed before any Write, because Write hands each request straight to the emulator that Open
 * creates. The path is seeded in the constructor from the static EmulatedCanPort.EmulatorFilePath.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using ELBELIA.Devices.HM800.CAN.IO.Emulator.ISO11783Legacy;
using ELBELIA.Devices.HM800.Properties;

namespace ELBELIA.Devices.HM800.CAN.IO.Emulator
{
	[Localizable(false)]
	public class EmulatedCanPort : ICanPort, IDisposable, ICanPortControl
	{
		private IHM800Emulator _emulator;


		public EmulatedCanPort(IDeviceLogger logger)
		{
			Logger = logger;
			// A null static path leaves EmulatorDirectory null, and Open then ends in
			// DeviceEnableException.
			if (CAN.IO.EmulatedCanPort.EmulatorFilePath != null)
				EmulatorDirectory = CAN.IO.EmulatedCanPort.EmulatorFilePath;
		}

		[SuppressMessage ("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "string"), SuppressMessage ("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly"), SuppressMessage ("Microsoft.Design", "CA1056:UriPropertiesShouldNotBeStrings", MessageId = "EmulatorDirectory", Justification = "This is only a test-interface, we need to be able to set this property from scripting access")]
		public string EmulatorDirectory { get; set; }

		public void Dispose()
		{
			_emulator?.Dispose();
		}

		public bool IsOpen { get; private set; }

		public IEnumerable<byte> CommunicatingAddresses
		{ get
		{
			// Before Open, or after a failed Open, there is no emulator and the address list is
			// empty.
			var addresses = _emulator?.Modules ?? new byte[] { };
			return addresses;
		} }

		public void Open()
		{
			// Only a path that is not an existing directory and whose extension contains "xml" in
			// any case (".xml", ".XML") loads an emulator. A null path gives a null extension and
			// ends in the exception below.
			if (!Directory.Exists (EmulatorDirectory)) {
				var extension = Path.GetExtension (EmulatorDirectory);
				if (extension != null && extension.ToLowerInvariant ().Contains ("xml")) {
					IsOpen = true;

					this.Logger.InfoFormatted ("Enabling legacy emulator using file {0}", EmulatorDirectory);
					// The port passes itself so the emulator can send replies and errors back
					// through the ICanPortControl members below.
					_emulator = ISO11783LegacyHM800Emulator.Deserialize (EmulatorDirectory, this);
					return;
				} else {
					throw new DeviceEnableException ($"Failed to load emulator from '{EmulatorDirectory}'");
				}
			}

			// In directory mode no emulator can be created, so the port does not open.
			Logger.InfoFormatted("Enabling emulator using directory {0}", EmulatorDirectory);

			throw new DeviceEnableException ($"Failed to load emulator from '{EmulatorDirectory}'");
		}

		public event EventHandler<CanDataReceivedEventArgs> CanDataReceived;
		public event EventHandler<CanErrorReceivedEventArgs> CanErrorReceived;

		private byte _sequenceNumber;

		/// <summary>
		/// Builds a request with the next sequence number and 0 as the third CanData argument, with
		/// the target address as the fourth; the result comes from the overload below, which
		/// returns 0.
		/// </summary>
		public int Write(byte canAddress, byte commandId, byte[] data)
			=> Write(new CanData(commandId, GetSequenceNumber (), 0, canAddress, data));

		public int Write(CanData data)
		{
		    // When CAN logging is on, each frame the data would be split into is logged before the
		    // emulator sees the request.
		    if (SerialCanPort.CANLoggingEnabled)
		    {
		        foreach (var frame in CanFrame.CreateDataFrames(data))
		            Logger.DebugFormatted("OUT: {0}", frame);
		    }

		    _emulator.ProcessRequest(data);

			return 0;
		}

		public int Write(CanFrame frame)
		{
			var canData = frame.ToCanData();
			return Write(canData);
		}


		/// <summary>
		/// Reports a connection only once Open has loaded an emulator.
		/// </summary>
		public bool CheckConnection() => _emulator != null;

		/// <summary>
		/// The explicit ICanPortControl members route the emulator's callbacks to the protected
		/// raise methods, which subclasses can override.
		/// </summary>
		void ICanPortControl.RaiseCanErrorReceived(CanErrorReceivedEventArgs arg) => RaiseCanErrorReceived(arg);

		void ICanPortControl.Write(CanFrame frame) => Write(frame);

		public ICanPort CanPort => this;

		public bool IsDetectingModules => false;

		void ICanPortControl.RaiseCanDataReceived(CanDataReceivedEventArgs arg) => RaiseCanDataReceived(arg);

		public IDeviceLogger Logger { get; }

		/// <summary>
		/// Cycles 1, 2, …, 254, 0: on reaching 255 it increments once more and wraps, so 255 is
		/// never returned. The field starts at 0, so the first request gets 1.
		/// </summary>
		private byte GetSequenceNumber()
		{
			++_sequenceNumber;
			if (_sequenceNumber == byte.MaxValue)
				return ++_sequenceNumber;

			return _sequenceNumber;
		}

		protected virtual void RaiseCanDataReceived(CanDataReceivedEventArgs e)
		{
			CanDataReceived?.Invoke(this, e);
		}

		protected virtual void RaiseCanErrorReceived(CanErrorReceivedEventArgs e)
		{
			CanErrorReceived?.Invoke(this, e);
		}
	}
}
