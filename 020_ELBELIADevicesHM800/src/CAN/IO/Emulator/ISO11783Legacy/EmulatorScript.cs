namespace ELBELIA.Devices.HM800.CAN.IO.Emulator.ISO11783Legacy
{
    using System;
    using System.Xml;
    using System.Xml.Serialization;

    /// <summary>
    ///     Embeds a Python script
    /// </summary>
    /// <seealso cref="ELBELIA.Devices.HM800.CAN.IO.Emulator.ISO11783Legacy.EmulatorAction" />
    [Serializable]
    [XmlRoot(ElementName = "Script", Namespace = "urn:example:hm800emulator", IsNullable = false)]
    [XmlType(TypeName = "Script")]
    public class EmulatorScript : EmulatorAction
    {
        #region Public Properties

        /// <summary>
        ///     Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        ///     Determines whether the specified <see cref="Name" /> should be serialized.
        /// </summary>
        /// <returns>
        ///     <c>true</c> if this instance should serialize name; otherwise, <c>false</c>.
        /// </returns>
        public bool ShouldSerializeName()
        {
            // Scripts without a name are written without the attribute and cannot be reached by
            // RunScript.
            return this.Name != null;
        }

        /// <summary>
        ///     Gets or sets the content.
        /// </summary>
        /// <value>The content.</value>
        [XmlIgnore]
        public string Source { get; set; }

        /// <summary>
        ///     Gets or sets the content.
        /// </summary>
        /// <value>The content.</value>
        [XmlText]
        public XmlNode[] CDataContent
        {
            get
            {
                // The throwaway document exists only to create a CDATA node, so the script text is
                // saved unescaped.
                var dummy = new XmlDocument();

                // A null Source produces an empty CDATA section, which reads back as an empty
                // string rather than null.
                var result = new XmlNode[] { dummy.CreateCDataSection(this.Source) };

                return result;
            }

            set
            {
                if (value == null)
                {
                    this.Source = null;
                    return;
                }

                // Only the first text node is used. Mixed or split content beyond it is dropped.
                var node = value[0];

                if (!(node is XmlCDataSection cdataSection))
                {
                    // Plain escaped text is accepted as well as CDATA, so hand-written files work
                    // either way.
                    this.Source = node.InnerText;
                    return;
                }

                this.Source = cdataSection.Data;
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Validates syntax of object
        /// </summary>
        public override void ValidateSyntax(ISO11783LegacyHM800Emulator emulator)
        {
            if (string.IsNullOrEmpty(this.Source))
            {
                throw new System.Security.XmlSyntaxException($"Script block is missing source code.");
            }
        }
        /// <summary>
        ///     Processes the request.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="emulator">The emulator.</param>
        public override void ProcessRequest(CanData request, ISO11783LegacyHM800Emulator emulator)
        {
            // The script runs in the shared scope, so any variables it assigns remain visible to
            // later scripts and expressions.
            emulator.PythonHost.ExecuteScript(this.Source);
        }
        #endregion
    }
}
