namespace ELBELIA.Devices.HM800.CAN.IO.Emulator.ISO11783Legacy
{
	/// <summary>
	/// The type of a parameter in a CANCommand
	/// </summary>
	public enum ParameterType
	{
		/// <summary>
		/// A numeric value
		/// </summary>
		Number,

		/// <summary>
		/// An index into an incoming CAN request
		/// </summary>
		ByteIndex,

		/// <summary>
		/// A variable identified by name stored in HMExpr
		/// </summary>
		Variable,

		/// <summary>
		/// A random value
		/// </summary>
		Random,

		/// <summary>
		/// A random value with support for ranges
		/// </summary>
		RandomEx,

		/// <summary>
		/// An Expression identified by name stored in HMExpr
		/// </summary>
		Expression
    }
}
