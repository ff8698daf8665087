namespace ELBELIA.Devices.HM800.CAN.IO.Emulator.ISO11783Legacy
{
    using System;
    using System.Linq;
    using System.Xml.Serialization;

    /// <summary>
    ///     Runs an inner Python script
    /// </summary>
    /// <seealso cref="ELBELIA.Devices.HM800.CAN.IO.Emulator.ISO11783Legacy.EmulatorAction" />
    [Serializable]
    [XmlRoot(ElementName = "RunScript", Namespace = "urn:example:hm800emulator", IsNullable = false)]
    [XmlType(TypeName = "RunScript")]
    public class ScriptRunner : EmulatorAction
    {
        #region Public Enums

        /// <summary>
        ///     Where the execution should occur relative to other emulator execution
        /// </summary>
        public enum ExecutionPriority
        {
            /// <summary>
            ///     The default
            /// </summary>
            Default = 0,

            /// <summary>
            ///     The first
            /// </summary>
            First = 1,

            /// <summary>
            ///     The last
            /// </summary>
            Last = 2
        }
        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets or sets the priority.
        /// </summary>
        /// <value>The priority.</value>
        [XmlAttribute]
        public ExecutionPriority Priority { get; set; }

        /// <summary>
        ///     Determines whether the specified <see cref="Priority" /> should be serialized.
        /// </summary>
        /// <returns>
        ///     <c>true</c> if this instance should serialize priority; otherwise, <c>false</c>.
        /// </returns>
        public bool ShouldSerializePriority()
        {
            // Default is the enum's zero value, so it is omitted from the XML and restored as
            // Default when absent.
            return this.Priority != ExecutionPriority.Default;
        }

        /// <summary>
        ///     Gets or sets the name of the script.
        /// </summary>
        /// <value>The name of the script.</value>
        [XmlAttribute]
        public string ScriptName { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Validates syntax of object
        /// </summary>
        public override void ValidateSyntax(ISO11783LegacyHM800Emulator emulator)
        {
            if (string.IsNullOrEmpty(this.ScriptName))
            {
                throw new System.Security.XmlSyntaxException($"RunScript action is missing ScriptName value.");
            }

            // Validation needs Scripts to be deserialized. A null Scripts list throws here.
            if (emulator.Scripts.All(n => n.Name != this.ScriptName))
            {
                throw new System.Security.XmlSyntaxException(
                    $"RunScript ScriptName '{this.ScriptName}' refers to unknown script.");
            }
        }

        /// <summary>
        ///     Processes the request.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="emulator">The emulator.</param>
        public override void ProcessRequest(CanData request, ISO11783LegacyHM800Emulator emulator)
        {
            // First finds the script by name. Load-time validation ensures a match exists while
            // Scripts is unchanged.
            var script = emulator.Scripts.First(n => n.Name == this.ScriptName);

            // When names are duplicated, the first script with that name runs.
            script.ProcessRequest(request, emulator);
        }
        #endregion
    }
}
