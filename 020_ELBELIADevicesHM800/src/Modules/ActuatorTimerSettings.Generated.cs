namespace ELBELIA.Devices.HM800.Modules
{
	/// <summary>
	/// An object representing a consolidated data structure containing the actuator timer-related settings.
	/// </summary>
	/// <remarks>
	/// Custom data handling is here because the generated 'Manual DSP Interface' classes don't handle arrays of
	/// mixed data types. This class was created from the SettingDescriptors for the generated ActuatorTimerSettings
	/// class.
	/// </remarks>
	public struct ActuatorTimerSettings
	{
		/// <summary>
		/// Gets or sets a value indicating the transition time from 'Closed' to 'Open' for auxiliary valve 1.
		/// </summary>
		public short Act1OpenTrans { get; set; }

		/// <summary>
		/// Gets or sets a value indicating the hold at the 'Open' state for auxiliary valve 1.
		/// </summary>
		public short Act1OpenState { get; set; }

		/// <summary>
		/// Gets or sets a value indicating the transition time from 'Open' to 'Closed' for auxiliary valve 1.
		/// </summary>
		public short Act1CloseTrans { get; set; }

		/// <summary>
		/// Gets or sets a value indicating the transition time from 'Closed' to 'Open' for auxiliary valve 2.
		/// </summary>
		public short Act2OpenTrans { get; set; }

		/// <summary>
		/// Gets or sets a value indicating the hold at the 'Open' state for auxiliary valve 2.
		/// </summary>
		public short Act2OpenState { get; set; }

		/// <summary>
		/// Gets or sets a value indicating the transition time from 'Open' to 'Closed' for auxiliary valve 2.
		/// </summary>
		public short Act2CloseTrans { get; set; }

		/// <summary>
		/// Gets or sets a value indicating the transition time from 'Closed' to 'Open' for auxiliary valve 3.
		/// </summary>
		public short Act3OpenTrans { get; set; }

		/// <summary>
		/// Gets or sets a value indicating the hold at the 'Open' state for auxiliary valve 3.
		/// </summary>
		public short Act3OpenState { get; set; }

		/// <summary>
		/// Gets or sets a value indicating the transition time from 'Open' to 'Closed' for auxiliary valve 3.
		/// </summary>
		public short Act3CloseTrans { get; set; }

		/// <summary>
		/// Gets or sets a value indicating the transition time from 'Closed' to 'Open' for auxiliary valve 4.
		/// </summary>
		public short Act4OpenTrans { get; set; }

		/// <summary>
		/// Gets or sets a value indicating the hold at the 'Open' state for auxiliary valve 4.
		/// </summary>
		public short Act4OpenState { get; set; }

		/// <summary>
		/// Gets or sets a value indicating the transition time from 'Open' to 'Closed' for auxiliary valve 4.
		/// </summary>
		public short Act4CloseTrans { get; set; }

		/// <summary>
		/// Gets or sets an enumerated type representing the actuator type and limit switch status.
		/// </summary>
		public byte Act1TypeAndLimitSwitch { get; set; }

		/// <summary>
		/// Gets or sets an enumerated type representing the actuator type and limit switch status.
		/// </summary>
		public byte Act2TypeAndLimitSwitch { get; set; }

		/// <summary>
		/// Gets or sets an enumerated type representing the actuator type and limit switch status.
		/// </summary>
		public byte Act3TypeAndLimitSwitch { get; set; }

		/// <summary>
		/// Gets or sets an enumerated type representing the actuator type and limit switch status.
		/// </summary>
		public byte Act4TypeAndLimitSwitch { get; set; }
	}
}
