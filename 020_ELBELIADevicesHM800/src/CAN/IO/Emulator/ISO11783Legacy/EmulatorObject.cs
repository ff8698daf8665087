namespace ELBELIA.Devices.HM800.CAN.IO.Emulator.ISO11783Legacy
{
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// Base object in xml file
    /// </summary>
    [Serializable]
    public abstract class EmulatorObject
    {
        #region Fields

        /// <summary>
        /// Holds the raw value. The Id getter substitutes a placeholder, so serialization checks
        /// this field directly.
        /// </summary>
        private string _id;

        #endregion

        #region Public Methods

        /// <summary>
        /// Called once after deserialization so that a broken configuration fails at load time, not
        /// on the first request.
        /// </summary>
        public abstract void ValidateSyntax(ISO11783LegacyHM800Emulator emulator);
        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets or sets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        [XmlAttribute]
        public virtual string Id
        {
            get
            {
                // A null or whitespace id reads as a fixed placeholder, so error messages that
                // quote Id always have text to show.
                if (string.IsNullOrWhiteSpace(this._id))
                {
                    return "[UNSPECIFIED ID]";
                }

                return this._id;
            }

            set
            {
                this._id = value;
            }
        }

        /// <summary>
        ///     Determines whether the specified <see cref="Id" /> should be serialized.
        /// </summary>
        /// <returns>
        ///     <c>true</c> if this instance should serialize Id; otherwise, <c>false</c>.
        /// </returns>
        public bool ShouldSerializeId()
        {
            // Tests the backing field, not Id, so the placeholder text is never written back into
            // the file.
            return !string.IsNullOrWhiteSpace(this._id);
        }

        #endregion
    }
}
