using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Xml.Serialization;
using ELBELIA.Devices.HM800.Properties;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;

namespace ELBELIA.Devices.HM800.CAN.IO.Emulator.ISO11783Legacy
{
	/// <summary>
	/// A class that implements handlers used in the emulator
	/// </summary>
	[Serializable]
	[XmlType(TypeName = "Handler")]
	[XmlRoot(ElementName = "Handler", Namespace = "urn:example:hm800emulator", IsNullable = false)]
	public class EmulatorCommandHandler : EmulatorObject
	{
		private Dictionary<byte, Timer> _timers = new Dictionary<byte, Timer>();
		private ISO11783LegacyHM800Emulator _emulator;

		/// <summary>
		/// Name of the handler used when building reply
		/// </summary>
		[XmlAttribute]
		public string Name { get; set; }

		/// <summary>
		/// Module address that handler responds to
		/// </summary>
		[XmlAttribute]
		public string ModuleAddress { get; set; }

		/// <summary>
		/// Command ID that handler responds to
		/// </summary>
		[XmlAttribute]
		public string CommandId { get; set; }

		/// <summary>
		/// Amount of time in milliseconds before reply is sent
		/// </summary>
		[XmlAttribute()]
		public int Delay { get; set; }

		/// <summary>
		/// Bytes to send as the reply
		/// </summary>
		[XmlElement (DataType = "hexBinary")]
		public byte[] Reply { get; set; }

		/// <summary>
		/// Module address that handler responds to
		/// </summary>
		[XmlIgnore]
		public byte Address
		{
			get
			{
				if (string.IsNullOrEmpty(ModuleAddress)) return 0xFF;
				return byte.Parse (this.ModuleAddress, System.Globalization.NumberStyles.HexNumber);
			}
			set
			{
				this.ModuleAddress = value.ToString ("X2");
			}
		}

		/// <summary>
		/// Command ID of the handler
		/// </summary>
		[XmlIgnore]
		public byte CmdId
		{
			get
			{
				if (string.IsNullOrEmpty (CommandId)) return 0xFF;
				return byte.Parse(CommandId, System.Globalization.NumberStyles.HexNumber);
			}
			set
			{
				this.CommandId = value.ToString ("X2");
			}
		}

		/// <summary>
		/// Conditions that are required for handler to process
		/// </summary>
		[XmlElement ("Condition")]
		public List<EmulatorCondition> Conditions { get; set; }

		/// <summary>
		/// Actions to be performed when handler processes
		/// </summary>
		[XmlElement(typeof(VariableSetter), ElementName = "Setter")]
		[XmlElement(typeof(AdvancedReply), ElementName = "AdvancedReply")]
		[XmlElement(typeof(SaveStateAction), ElementName = "SaveState")]
		[XmlElement(typeof(ScriptRunner), ElementName = "RunScript")]
		public List<EmulatorAction> Actions { get; set; }

		/// <summary>
		/// Processes the incoming request
		/// </summary>
		/// <param name="request">The incoming request</param>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		public bool ProcessRequest(CanData request, ISO11783LegacyHM800Emulator emulator)
		{
			// Stored so the timer callback and the catch below can reach the emulator's logger and
			// port.
			_emulator = emulator;

			try
			{
				if (!MeetsConditions(request))
					return false;

				//Process Actions
				if (Actions != null)
				{
					// OrderBy is stable, so actions keep their file order within each group: First
					// scripts, others, then Last scripts.
					var sortedActions = Actions.OrderBy(n =>
					{
						var runner = n as ScriptRunner;

						if (runner?.Priority == ScriptRunner.ExecutionPriority.First)
							return 0;
						if (runner?.Priority == ScriptRunner.ExecutionPriority.Last)
							return 2;

						return 1;
					});

					foreach (var action in sortedActions)
						action.ProcessRequest(request, emulator);
				}

				if (Reply != null)
				{
					if (Delay > 0)
					{
						lock (_timers)
						{
							//There's a timer for that address already, bug out!
							if (_timers.Count > 0 && Address != 0xFF)
							{
								_emulator.Logger.WarnFormatted ("A command is already pending for CMD:{0:X2} to {1:X2}", CommandId, request.Receiver);
								return false;
							}

							if (_timers.ContainsKey (request.Receiver))
							{
								_emulator.Logger.WarnFormatted ("A command is already pending for CMD:{0:X2} to {1:X2}", CommandId, request.Receiver);
								return false;
							}

							var arg = new Tuple<byte, ICanPortControl> (request.Receiver, _emulator.Can);
							var timer = new Timer (WhenDelayExpires, arg, Delay, Timeout.Infinite);
							_timers.Add (request.Receiver, timer);
						}
					}
					else
						SendResponse (request.Receiver, _emulator.Can);
				}

				// True means the conditions matched and the actions ran, even if no reply was
				// sent.
				return true;
			}
			catch (Exception ex)
			{
				// Failures are logged and raised as CanErrorReceived instead of propagating to the
				// caller's Write.
				_emulator.Logger.ErrorFormatted("Emulator Command Handler '{0}' CMD:{1} failed to process request because '{2}'", Name, CommandId, ex.Message);
				_emulator.Can.RaiseCanErrorReceived(new CanErrorReceivedEventArgs(CanError.Unknown, null, ex));
			}

			return false;
		}

		private bool MeetsConditions(CanData request)
		{
			if (Conditions == null)
				return true;

			// Each condition after the first joins the result so far by its Logic: Or, or else And.
			var met = true;
			for (var i = 0; i < Conditions.Count; i++)
				met = i > 0 && Conditions[i].Logic == ConditionLogic.Or ? met || Conditions[i].IsMet(_emulator, request) : met && Conditions[i].IsMet(_emulator, request);

			return met;
		}

		private void WhenDelayExpires (object state)
		{
			lock (_timers)
			{
				var args = (Tuple<byte, ICanPortControl>)state;

				// Throws when the key is missing; unlike AdvancedReply this callback has no catch,
				// so a failure escapes on the timer thread.
				var timer = _timers[args.Item1];
				timer?.Dispose();

				if (!_timers.Remove (args.Item1))
					args.Item2.Logger.WarnFormatted ("No timer found matching {0} for handler {1} with command ID {2}", args.Item1, Name, CommandId);

				SendResponse (args.Item1, args.Item2);
			}
		}

		private void SendResponse (byte address, ICanPortControl can)
		{
			if (Reply != null)
			{
				can.Logger.DebugFormatted ("Reply to {0:X2} for {2} with data: {1}", address, BitConverter.ToString (Reply.ToArray ()), Name ?? CommandId);
				// Reply[0] is the command ID and Reply[1] the sequence number, hence the minimum
				// length of 2 checked in ValidateSyntax.
				can.RaiseCanDataReceived (new CanDataReceivedEventArgs(new CanData (Reply[0], Reply[1], address, 0, Reply.SubArray (2, Reply.Length - 2))));
			}
		}

		public override string ToString ()
		{
			return string.Format ("Name: {0}, Module: {1}, CommandId: {2}", Name, ModuleAddress, CommandId);
		}

		/// <summary>
		/// Validates the <see cref="EmulatorCommandHandler"/>.
		/// </summary>
		/// <param name="emulator">The emulator that contains the handlers.</param>
		public override void ValidateSyntax(ISO11783LegacyHM800Emulator emulator)
		{
			// Replies need at least two bytes so SendResponse can read the command and sequence
			// number.
			if ((Reply != null) && (Reply.Length < 2))
				throw new System.Security.XmlSyntaxException($"Command Handler {Name} {CommandId} has an invalid reply.  Replies must be greater than 1 byte in length.");

			if (string.IsNullOrEmpty (this.CommandId))
				throw new System.Security.XmlSyntaxException ($"Command Handler {Name} is missing a command id");

			if (this.Conditions != null)
				foreach (EmulatorCondition node in this.Conditions)
				{
					node.ValidateSyntax (emulator);
				}

			if (this.Actions != null)
				foreach (EmulatorAction node in this.Actions)
				{
					node.ValidateSyntax (emulator);
				}
		}
	}
}
