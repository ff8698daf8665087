using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace ELBELIA.Devices.HM800.CAN.IO.Emulator.ISO11783Legacy
{
	/// <summary>
	/// A class that implements creating results from requests and handles async responses
	/// </summary>
	[Serializable]
	public abstract class EmulatorAction : EmulatorObject
	{
		/// <summary>
		/// Called for every request whose handler conditions are met; actions send replies
		/// themselves through emulator.Can.
		/// </summary>
		public abstract void ProcessRequest(CanData request, ISO11783LegacyHM800Emulator emulator);
	}
}
