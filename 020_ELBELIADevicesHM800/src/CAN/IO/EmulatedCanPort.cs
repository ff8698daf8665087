/*
 * Holds one process-wide path setting that each new emulator-based CAN port copies into its own
 * EmulatorDirectory when the setting is not null.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using ELBELIA.Devices.HM800.Properties;

namespace ELBELIA.Devices.HM800.CAN.IO
{
	[Obsolete]
	public static class EmulatedCanPort
	{
		[SuppressMessage ("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "string"), SuppressMessage ("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly"), SuppressMessage ("Microsoft.Design", "CA1056:UriPropertiesShouldNotBeStrings", MessageId = "EmulatorFilePath", Justification = "This is only a test-interface, we need to be able to set this property from scripting access")]
		public static string EmulatorFilePath { get; set; }
	}
}
