namespace ELBELIA.Alta
{
    using System;
    using System.Runtime.Serialization;

    #region Custom Exceptions

    /// <summary>
    /// Serializable, with the protected serialization constructor, so it can cross serialization
    /// boundaries.
    /// </summary>
    [Serializable]
    public class HarvestException : Exception
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="HarvestException"/> class.
        /// </summary>
        public HarvestException() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="HarvestException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public HarvestException(string message) : base(message) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="HarvestException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="innerException">The inner exception.</param>
        public HarvestException(string message, Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="HarvestException"/> class.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo" /> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="StreamingContext" /> that contains contextual information about the source or destination.</param>
        /// <exception cref="ArgumentNullException">The <paramref name="info" /> parameter is a null reference (Nothing in Visual Basic).</exception>
        protected HarvestException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        #endregion Constructors
    }

    #endregion Custom Exceptions
}
