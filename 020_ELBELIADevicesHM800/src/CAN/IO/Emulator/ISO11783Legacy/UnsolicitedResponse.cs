using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Xml.Serialization;

namespace ELBELIA.Devices.HM800.CAN.IO.Emulator.ISO11783Legacy
{
    /// <summary>
    /// [Serializable] class describing an emulator unsolicited response
    /// </summary>
    [Serializable]
    [XmlType("UnsolicitedResponse")]
    [XmlRoot("UnsolicitedResponse", Namespace = "urn:example:hm800emulator", IsNullable = false)]
    public class UnsolicitedResponse : EmulatorObject
    {
        #region Properties
        /// <summary>
        /// The list of Actions to take for a response (script, set variable, reply)
        /// </summary>
        [XmlElement(typeof(ScriptRunner), ElementName = "RunScript")]
        [XmlElement(typeof(VariableSetter), ElementName = "Setter")]
        [XmlElement(typeof(AdvancedReply), ElementName = "AdvancedReply")]
        [XmlElement(typeof(SaveStateAction), ElementName = "SaveState")]
        public List<EmulatorAction> Actions { get; set; }

        /// <summary>
        /// Defines the CommandId for this unsolicited command handler
        /// </summary>
        [XmlIgnore]
        public byte CmdId
        {
            get
            {
                // An empty or missing CommandId yields 255, so the handler matches no real command
                // instead of failing to parse.
                if (string.IsNullOrEmpty(CommandId)) return 255; // No command matching this.
                string strcmd = CommandId;
                // The id is stored as hex text, so "1A" parses to 26; a non-hex string throws
                // FormatException here.
                return Byte.Parse(strcmd, System.Globalization.NumberStyles.HexNumber);
            }
            // Written back as two uppercase hex digits, so 10 is stored as "0A" and round-trips
            // through the getter.
            set { CommandId = value.ToString("X2"); }
        }

        /// <summary>
        /// The command id for the response.
        /// </summary>
        [XmlAttribute]
        public string CommandId { get; set; }

        /// <summary>
        /// The name of this command (empty is fine)
        /// </summary>
        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        /// The address to send this unsoclicited response
        /// </summary>
        [XmlAttribute]
        public string ModuleAddress { get; set; }

        /// <summary>
        /// The hex reply
        /// </summary>
        [XmlElement(DataType = "hexBinary")]
        public byte[] Reply { get; set; }
        #endregion

        #region Public Methods
        /// <summary>
        /// Validates basic syntax of an unsolicited response
        /// </summary>
        public override void ValidateSyntax(ISO11783LegacyHM800Emulator emulator)
        {
            // Only the command id is required; Name may be empty, and ModuleAddress and Reply are
            // not checked here.
            if (string.IsNullOrEmpty(CommandId))
            {
                throw new XmlSyntaxException(string.Format("Command Handler {0} is missing a command id", Name));
            }
        }

        /// <summary>
        /// This method is called by the manager or by the command class itself.  It causes the unsolicited response
        /// params and result script to execute, and then the reply is sent if one is defined.
        /// </summary>
        public bool Send(ISO11783LegacyHM800Emulator emulator)
        {
            // ModuleAddress is parsed as hex before the try block, so a missing or malformed
            // address throws to the caller rather than returning false.
            CanData canData = new CanData(CmdId, 0xFF, 0x00, Byte.Parse(ModuleAddress, System.Globalization.NumberStyles.HexNumber), new byte[0]);

            try
            {
                if (Actions != null)
                {
                    // Ordering is by rank: First-priority scripts 0, all other actions 1,
                    // Last-priority scripts 2. OrderBy is stable, so actions with the same rank
                    // keep their XML order.
                    foreach (EmulatorAction action in Actions.OrderBy(n =>
                    {
                        var script = n as ScriptRunner;
                        // Scripts get priority actions in the following way:
                        // first priority scripts get executed before commands
                        // last priority scripts get executed after commands
                        // other script priorities are not supported
                        if (script != null && script.Priority == ScriptRunner.ExecutionPriority.First)
                        {
                            return 0;
                        }
                        else if (script != null && script.Priority == ScriptRunner.ExecutionPriority.Last)
                        {
                            return 2;
                        }
                        return 1;
                    }))
                    {
                        // Every action sees the same CanData, so a change one action makes to it
                        // is visible to the actions after it.
                        action.ProcessRequest(canData, emulator);
                    }
                }

                // The reply goes out only after all actions have run, so any variables they set
                // are already in place.
                if (Reply != null)
                {
                    SendResponse(canData.Receiver, emulator.Can);
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any failure in an action or in the reply is logged and raised as a send failure
                // on the CAN port, and Send returns false instead of throwing.
                emulator.Logger.ErrorFormatted("Emulator Unsolicited Command '{0}' failed to send because '{1}'", Name, ex.Message);
                emulator.Can.RaiseCanErrorReceived(new CanErrorReceivedEventArgs(CanError.SendFailure, null, ex));
                return false;
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Sends a response back over the can bus
        /// </summary>
        private void SendResponse(byte address, ICanPortControl can)
        {
            if (Reply != null)
            {
                can.Logger.DebugFormatted("Reply to {0:X2} for {2} with data: {1}", address, BitConverter.ToString(Reply.ToArray()), Name ?? CommandId);
                // The first two reply bytes fill the first two CanData fields and the rest is the
                // payload, so a reply of 01 02 AA BB gives payload AA BB; a reply shorter than two
                // bytes throws.
                can.RaiseCanDataReceived(new CanDataReceivedEventArgs(new CanData(Reply[0], Reply[1], address, 0x00, Reply.SubArray(2, Reply.Length - 2))));
            }
        }
        #endregion
    }
}
