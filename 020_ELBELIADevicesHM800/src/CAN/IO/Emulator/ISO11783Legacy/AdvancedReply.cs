/*
 * Builds a computed reply to a CAN request for the legacy XML emulator. ProcessRequest may refresh
 * Delay from VariableDelay, then sends at once or starts a one-shot timer for the receiver
 * address. GetReplyBytes assembles the reply command ID, a sequence byte from a parameter or
 * copied from the request, and the bytes of each Data parameter. SendResponse raises the result as
 * received data on the emulator's port. The timer map and the last emulator seen are shared
 * between the request thread and timer callbacks, and timer bookkeeping is done under a lock on
 * the map.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using ELBELIA.Devices.HM800.Properties;
using System.Threading;

namespace ELBELIA.Devices.HM800.CAN.IO.Emulator.ISO11783Legacy
{
	/// <summary>
	/// Provides the ability to calculate reply bytes using functions and advanced parameters
	/// </summary>
	[Serializable]
	[XmlType(TypeName = "AdvancedReply")]
	[XmlRoot(ElementName = "AdvancedReply", Namespace = "urn:example:hm800emulator", IsNullable = false)]
	public class AdvancedReply : EmulatorAction
	{
		/// <summary>
		/// At most one delayed reply per receiver address can be pending; its entry is removed when
		/// the timer fires.
		/// </summary>
		private Dictionary<byte, Timer> _timers = new Dictionary<byte, Timer>();

		/// <summary>
		/// Set on every ProcessRequest and read when a delayed reply is built, so a timer uses the
		/// emulator of the most recent request.
		/// </summary>
		private ISO11783LegacyHM800Emulator _emulator;

		/// <summary>
		/// Amount of time in milliseconds before reply is sent
		/// </summary>
		[XmlAttribute]
		public int Delay { get; set; }

		/// <summary>
		/// When present, its value overwrites Delay on each request, so the last computed delay
		/// stays in Delay.
		/// </summary>
		public EmulatorParameter VariableDelay { get; set; }

		/// <summary>
		/// Command ID used to build CMD field of reply.
		/// </summary>
		[XmlAttribute]
		public string CommandId { get; set; }

		/// <summary>
		/// CMD to assign to result (Optional)
		/// </summary>
		[XmlAttribute]
		public string ReplyCommandId { get; set; }

		/// <summary>
		/// Command ID used to build CMD field of reply.
		/// </summary>
		[XmlIgnore]
		public byte CmdId
		{
			get
			{
				// Hex text, so "1A" gives 0x1A; an empty ID gives 0xFF.
				if (string.IsNullOrEmpty (CommandId)) return 0xFF;
				return byte.Parse (CommandId, System.Globalization.NumberStyles.HexNumber);
			}
			set
			{
				CommandId = value.ToString ("X2");
			}
		}

		/// <summary>
		/// CMD to assign to result (Optional)
		/// </summary>
		[XmlIgnore]
		public byte ReplyCmdId
		{
			get
			{
				// Without an explicit reply ID, the request ID with bit 0x80 set is used, so "05"
				// gives 0x85.
				if (string.IsNullOrEmpty (ReplyCommandId)) return (byte) (CmdId | 0x80);
				return byte.Parse (ReplyCommandId, System.Globalization.NumberStyles.HexNumber);
			}
			set
			{
				ReplyCommandId = value.ToString ("X2");
			}
		}

		public EmulatorParameter SequenceNumber { get; set; }

		[XmlAttribute]
		public string SequenceNumberIndex { get; set; }

		[XmlElement ("Data")]
		public List<EmulatorParameter> DataBytes { get; set; }

		/// <summary>
		/// XmlSerializer calls this by naming convention, so a zero Delay is left out of the
		/// written XML.
		/// </summary>
		public bool ShouldSerializeDelay ()
		{
			return Delay != 0;
		}

		public override void ProcessRequest(CanData request, ISO11783LegacyHM800Emulator emulator )
		{
			this._emulator = emulator;

			if (VariableDelay != null)
			{
				Delay = Convert.ToInt32(VariableDelay.GetParameterValue(emulator, request));
			}

			// With no Data elements nothing is sent, though Delay may still have been updated.
			if (DataBytes != null)
			{
				if (Delay > 0)
				{
					lock (_timers)
					{
						//There's a timer for that address already, bug out!
						if (_timers.ContainsKey (request.Receiver) && request.Receiver != 0xFF)
						{
							emulator.Logger.WarnFormatted ("A command is already pending for CMD:{0:X2} to {1:X2}", CommandId, request.Receiver);
							return;
						}

						if (_timers.ContainsKey (request.Receiver))
						{
							emulator.Logger.WarnFormatted ("A command is already pending for CMD:{0:X2} to {1:X2}", CommandId, request.Receiver);
							return;
						}

						var arg = new Tuple<CanData, ICanPortControl> (request, emulator.Can);
						// Due after Delay milliseconds with an infinite period, so the callback
						// runs once, on a thread-pool thread.
						var timer = new Timer (WhenDelayExpires, arg, Delay, Timeout.Infinite);
						_timers.Add (request.Receiver, timer);
					}
				}
				else
					SendResponse (request, emulator.Can);
			}
		}

		private void SendResponse (CanData request, ICanPortControl can)
		{
			if (this.DataBytes != null)
			{
				var replyBytes = this.GetReplyBytes (_emulator, request);
				can.Logger.DebugFormatted ("Reply to {0:X2} for {2} with data: {1}", request.Receiver, BitConverter.ToString (replyBytes), this.CommandId);
				// The first two reply bytes become the command ID and sequence number, and the
				// rest become the payload. The request's receiver goes in the third CanData
				// argument and 0 in the fourth, the reverse of the port's Write.
				can.RaiseCanDataReceived (new CanDataReceivedEventArgs (new CanData (replyBytes[0], replyBytes[1], request.Receiver, 0, replyBytes.SubArray (2, replyBytes.Length - 2))));
			}
		}

		private byte[] GetReplyBytes(ISO11783LegacyHM800Emulator emulator, CanData request)
		{
			var data = new List<byte>();
			data.Add(this.ReplyCmdId);

			if (this.SequenceNumber != null)
				data.Add (Convert.ToByte (this.SequenceNumber.GetParameterValue (emulator, request)));
			else
			{
				var requestData = new List<byte> () { request.CommandId, request.SequenceNumber };
				if (request.Data != null)
					requestData.AddRange (request.Data);

				// The index points into [CommandId, SequenceNumber, data…]: 1 echoes the request's
				// sequence number and 2 copies the first data byte. An index past the end throws
				// ArgumentOutOfRangeException.
				data.Add (requestData[Convert.ToInt32 (this.SequenceNumberIndex)]);
			}

			if (this.DataBytes != null)
			{
				foreach (EmulatorParameter node in this.DataBytes)
				{
					var bytes = node.GetBytes (emulator, request);
					data.AddRange(bytes);
				}
			}

			return data.ToArray();
		}

		/// <summary>
		/// Runs on a timer thread. The timer is disposed and its entry removed before sending, so a
		/// new request to that address can schedule again. Send errors are logged rather than
		/// rethrown.
		/// </summary>
		private void WhenDelayExpires (object state)
		{
			lock (_timers)
			{
				var args = (Tuple<CanData, ICanPortControl>)state;

				var timer = _timers[args.Item1.Receiver];
				timer?.Dispose();

				if (!_timers.Remove (args.Item1.Receiver))
					args.Item2.Logger.WarnFormatted ("No timer found matching {0} for advanced reply with command ID {1}", args.Item1, CommandId);

				try
				{
					SendResponse (args.Item1, args.Item2);
				}
				catch (Exception ex)
				{
					_emulator.Logger.Error (ex);
				}
			}
		}

		/// <summary>
		/// Requires at least one command ID, and either a SequenceNumber parameter (validated in
		/// turn) or a SequenceNumberIndex that parses as an int. Each Data parameter is validated
		/// too.
		/// </summary>
		public override void ValidateSyntax (ISO11783LegacyHM800Emulator emulator)
		{
			if (string.IsNullOrEmpty (CommandId) && string.IsNullOrEmpty (ReplyCommandId))
				throw new System.Security.XmlSyntaxException (string.Format (Resources.AdvancedReply_ValidateSyntax_Advanced_reply__0__is_missing_required_command_IDs, Id));

			if (SequenceNumber == null && string.IsNullOrEmpty (SequenceNumberIndex))
				throw new System.Security.XmlSyntaxException (string.Format (Resources.AdvancedReply_ValidateSyntax_Advanced_reply__0__is_missing_sequence_number_parameter, Id));

			if (SequenceNumber != null)
				SequenceNumber.ValidateSyntax (emulator);
			else
			{
				if (!int.TryParse (SequenceNumberIndex, out int sequenceIndex))
					throw new System.Security.XmlSyntaxException (string.Format (Resources.AdvancedReply_ValidateSyntax_Advanced_reply__0__has_an_invalid_sequence_number_index___1__, Id, SequenceNumberIndex));
			}

			if (this.DataBytes != null)
			{
				foreach (EmulatorParameter node in this.DataBytes)
				{
					node.ValidateSyntax (emulator);
				}
			}
		}
	}
}
