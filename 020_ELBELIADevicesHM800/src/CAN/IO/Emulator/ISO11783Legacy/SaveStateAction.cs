namespace ELBELIA.Devices.HM800.CAN.IO.Emulator.ISO11783Legacy
{
    using System;
    using System.Xml.Serialization;

    /// <summary>
    ///     Saves state of emulated ELBELIA-800 to XML serialized file
    /// </summary>
    /// <seealso cref="ELBELIA.Devices.HM800.CAN.IO.Emulator.ISO11783Legacy.EmulatorAction" />
    [Serializable]
    [XmlRoot(ElementName = "SaveStateAction", Namespace = "urn:example:hm800emulator", IsNullable = false)]
    [XmlType(TypeName = "SaveStateAction")]
    public class SaveStateAction : EmulatorAction
    {
        #region Public Methods
        /// <summary>
        /// Validates syntax of object
        /// </summary>
        public override void ValidateSyntax(ISO11783LegacyHM800Emulator emulator)
        {
        }
        /// <summary>
        ///     Processes the request.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="emulator">The emulator.</param>
        public override void ProcessRequest(CanData request, ISO11783LegacyHM800Emulator emulator)
        {
            // The log shows the command id as the origin; the request's sender is not recorded.
            emulator.Logger.InfoFormatted(
                "Saving emulator file to {0} after request from {1:X2}",
                emulator.Filepath, request.CommandId);

            // This writes back to the loaded path and overwrites the original configuration,
            // including current variable values.
            emulator.Save(emulator.Filepath);
        }
        #endregion
    }
}
