/*
 * Decodes a six-byte build-info reply into the firmware module's build version, build date and
 * build type, then completes RetrieveBuildInfo. Bytes 1 and 2 hold the version, bytes 3 and 4 pack
 * the date into day, month and year bit fields, and byte 5 holds the build type. An invalid date
 * or an undefined build type is logged and routed through HandleError. HandleError then flags the
 * three build properties and fails the command.
 */
using System;
using System.Globalization;
using ELBELIA.Devices.Firmware;
using ELBELIA.Devices.HM800.Modules;
using ELBELIA.Devices.Properties;

namespace ELBELIA.Devices.HM800.Commands.Handlers
{
    /// <summary>
    /// Handles the Get Build Info command.
    /// </summary>
    public class BuildInfoCommandHandler : ModuleCommandReplyHandler<HM800FirmwareModule>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BuildInfoCommandHandler" /> class.
        /// </summary>
        /// <param name="module">The HM800 module.</param>
        public BuildInfoCommandHandler(HM800FirmwareModule module)
            : base(module)
        {
        }

        /// <inheritdoc />
        public override bool HandleError(Exception error, IModuleCommandFinalizer commandFinalizer)
        {
            // The property notifications receive the raw error, and only the finalize uses the
            // transformed exception.
            Module.NotifyPropertyQueryError(HM800Module.BuildVersionPropertyName, error);
            Module.NotifyPropertyQueryError(HM800Module.BuildDatePropertyName, error);
            Module.NotifyPropertyQueryError(HM800Module.BuildTypePropertyName, error);
            commandFinalizer.Finalize(CommandKey.RetrieveBuildInfo, commandFinalizer.TransformException(CommandKey.RetrieveBuildInfo, error));
            return true;
        }

        /// <inheritdoc />
        public override bool Parse(bool unsolicited, byte[] data, IModuleCommandFinalizer commandFinalizer)
        {
            // Any length other than 6 fails this check, and Parse then returns false.
            if (!ValidateDataExactLength(data, 6, commandFinalizer))
            {
                return false;
            }

            // Day is the top five bits of byte 3, so it ranges from 0 to 31, and the 0xFF mask
            // does not change it. For example, 0x7C gives 15.
            int day = (data[3] >> 3) & 0xFF;
            // Month is four bits: the low three bits of byte 3, shifted up one place, plus the top
            // bit of byte 4 as the lowest bit. For example, 0x7C and 0x99 give 0x08 | 1 = 9.
            int month = (byte)((data[3] << 1) & 0x0F) | data[4] >> 7;
            // Year is the low seven bits of byte 4 plus 2000, so it ranges from 2000 to 2127.
            int year = (data[4] & 0x7F) + 2000;

            DateTime date;
            // The else branch rejects a zero year field (year 2000), month 0 or 13 to 15, day 0,
            // and any day past the month's length, such as day 30 of month 2.
            if (year > 2000 && month >= 1 && month <= 12 && day >= 1 && day <= DateTime.DaysInMonth(year, month))
            {
                try
                {
                    date = new DateTime(year, month, day);
                }
                catch (ArgumentOutOfRangeException)
                {
                    var packetError = GetPacketError(string.Format(CultureInfo.CurrentCulture, Resource.HM800Module_ParseBuildInfo_The_date_in_the_packet_is_invalid_), data, GetType().Name);
                    Module.Logger.Error(packetError.Message);
                    HandleError(packetError, commandFinalizer);
                    return true;
                }
            }
            else
            {
                var packetError = GetPacketError(string.Format(CultureInfo.CurrentCulture, Resource.HM800Module_ParseBuildInfo_The_date_in_the_packet_is_invalid_), data, GetType().Name);
                Module.Logger.Error(packetError.Message);
                HandleError(packetError, commandFinalizer);
                return true;
            }

            // The build type byte must match a defined BuildType value; otherwise the packet is
            // rejected before any property changes.
            if (!Enum.IsDefined(typeof(BuildType), (int)data[5]))
            {
                var packetError = GetPacketError(string.Format(CultureInfo.CurrentCulture, Resource.HM800Module_ParseBuildInfo_The_build_type_result_value___0___is_out_of_range_, data[5]), data, GetType().Name);
                Module.Logger.Error(packetError.Message);
                HandleError(packetError, commandFinalizer);
                return true;
            }

            // Byte 0 is not read; byte 1 is the major version and byte 2 the minor version.
            var version = new Version(data[1], data[2]);
            var type = (BuildType)Enum.ToObject(typeof(BuildType), data[5]);
            // The module is updated only after every check has passed, so a rejected packet leaves
            // the previous build properties in place.
            Module.BuildVersion = version;
            Module.BuildDate = date;
            Module.BuildType = type;
            commandFinalizer.Finalize(CommandKey.RetrieveBuildInfo);
            return true;
        }
    }
}
