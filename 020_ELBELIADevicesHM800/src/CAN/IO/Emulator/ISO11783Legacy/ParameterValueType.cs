namespace ELBELIA.Devices.HM800.CAN.IO.Emulator.ISO11783Legacy
{
    /// <summary>
    /// The possible parameter types
    /// </summary>
    public enum ParameterValueType
    {
        /// <summary>
        /// byte
        /// </summary>
        Byte,

        /// <summary>
        /// Int32
        /// </summary>
        Int32,

        /// <summary>
        /// Int16
        /// </summary>
        Int16,

        /// <summary>
        /// UInt16
        /// </summary>
        UInt16,

        /// <summary>
        /// UInt32
        /// </summary>
        UInt32,

        /// <summary>
        /// double
        /// </summary>
        Double,

        /// <summary>
        /// float
        /// </summary>
        Float,

        /// <summary>
        /// An undefined byte array
		/// Note: Max length is 25 bytes
        /// </summary>
        ByteArray
    }
}
