namespace ELBELIA.Devices.HM800.CAN.IO.Emulator.ISO11783Legacy
{
    using System;
    using System.Xml.Serialization;

    /// <summary>
    ///     Represents a variable that can be manipulated during emulator operation
    /// </summary>
    /// <seealso cref="ELBELIA.Devices.HM800.CAN.IO.Emulator.ISO11783Legacy.EmulatorObject" />
    [Serializable]
    [XmlRoot(ElementName = "Var", Namespace = "urn:example:hm800emulator", IsNullable = false)]
    [XmlType(TypeName = "Var")]
    public class EmulatorVariable : EmulatorObject
    {
        #region Public Properties

        /// <summary>
        ///     Gets or sets the name of the variable.
        /// </summary>
        /// <value>The name.</value>
        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        ///     Gets or sets the value of the variable
        /// </summary>
        /// <value>The value.</value>
        public object Value { get; set; }

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        [XmlAttribute]
        public override string Id
        {
            // For a variable, Id is an alias of Name, so the XML Id attribute sets the name. The
            // base placeholder never applies here.
            get { return Name; }
            set { Name = value; }
        }
        #endregion

        #region Public Methods

        /// <summary>
        ///     Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        ///     A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Used for display only; a null Value prints as an empty string.
            return $"{this.Name}: {this.Value}";
        }

        /// <summary>
        /// Validates syntax of object
        /// </summary>
        public override void ValidateSyntax(ISO11783LegacyHM800Emulator emulator)
        {
            // Because Id mirrors Name, this message shows an empty or null id whenever it fires.
            if (string.IsNullOrEmpty(this.Name))
            {
                throw new System.Security.XmlSyntaxException($"Emulator variable {this.Id} must have a name");
            }
        }
        #endregion
    }
}
