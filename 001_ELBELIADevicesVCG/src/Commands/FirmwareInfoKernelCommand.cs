/*
 * Tracks a module's firmware version, which can arrive over two protocols. RetrieveFirmwareVersion
 * reads six CANopen SDO sub-indexes in turn. ProcessSdoReply stores each one in a pending field,
 * and the fields are then assembled into a FirmwareVersion with a build timestamp.
 * RetrieveFirmwareVersionLegacy sends an older PDO request; ProcessReply passes that non-CANopen
 * reply to HandleLegacyCanData, where ParseBuildNumber decodes it. The legacy-request flag decides
 * which path completes the pending command. The same legacy traffic also tracks whether the module
 * is in its bootloader and fails a pending reset command when it is.
 */
using ELBELIA.Devices.Commands;
using static ELBELIA.Devices.VCG.VCG;
using System;
using System.Threading.Tasks;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.Firmware;
using ELBELIA.Devices.VCG.Properties;
using JS.Common;

namespace ELBELIA.Devices.VCG.Commands
{
    public class FirmwareInfoKernelCommand : SDOCommand<IVCGModule, Sdo.FirmwareInfo>
    {
        public FirmwareInfoKernelCommand(IVCGModule module, byte address) : base(
            Sdo.FirmwareInfoIndex, VCG.GetKernelCommandKey(address, Sdo.FirmwareInfoIndex),
            module)
        {
            ReceiverNodeId = address;
            // Unlike registered properties, this one is created directly, so it is not added to
            // any property group here.
            Version =
                new DeviceProperty<FirmwareVersion>(nameof(Version), Resources.FirmwareInfoKernelCommand_FirmwareInfoKernelCommand_Version);
        }

        public DeviceProperty<FirmwareVersion> Version { get; set; }

        public bool IsLegacyVersion { get; private set; }


        /// <summary>
        /// Legacy handling runs first, so a bootloader packet sets IsInBootLoader before the check
        /// below; the reply always continues to the base class afterwards.
        /// </summary>
        protected internal override void ProcessReply(CanDataReceivedEventArgs args)
        {
            var packet = args.Data;
            if (!packet.IsCanOpen)
            {
                HandleLegacyCanData(args);
            }

            if (IsInBootLoader)
            {
                // Any CANopen packet, or a legacy packet whose command ID (with bit 7 cleared) is
                // neither 3 nor 4, shows the module has left the bootloader.
                if (packet.IsCanOpen || ((packet.CommandId & ~0x80) != 3 && (packet.CommandId & ~0x80) != 4))
                {
                    IsInBootLoader = false;
                }
            }

            base.ProcessReply(args);
        }

        private void HandleLegacyCanData(CanDataReceivedEventArgs args)
        {
            var packet = args.Data;
            // Clearing bit 7 lets a command ID match whether or not that bit is set.
            switch (packet.CommandId & ~0x80)
            {
                case 0x03:
                    // The warning is logged only on entry into the bootloader state, not on every
                    // repeated packet.
                    if (!IsInBootLoader)
                    {
                        Logger.Warn(string.Format("Module {0:X2} is in bootloader mode", ReceiverNodeId));
                    }

                    IsInBootLoader = true;
                    // A pending reset cannot succeed while the module sits in the bootloader, so
                    // it is failed with a reload-firmware message.
                    var resetNodeCommand = ((IVCGCommunication) Device).CommandRegistry.Get<ResetNodeCommand>();
                    if (resetNodeCommand.IsPending)
                    {
                        resetNodeCommand.FailCommand(new DeviceCommandException(Resources
                            .FirmwareInfoKernelCommand_HandleLegacyCanData_Module_is_in_bootloader__Reload_firmware_to_module_));
                    }

                    break;
                case 0x09:
                    ParseBuildNumber(packet);
                    args.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// Decodes the legacy payload: bytes 1 and 2 are major and minor, and byte 5 is the build
        /// type. The day is the top five bits of byte 3, the month is the low three bits of byte 3
        /// shifted left with bit 7 of byte 4 as its lowest bit, and the year is the low seven bits
        /// of byte 4 plus 2000. For example, byte 3 = 0x51 and byte 4 = 0x98 give day 10 and month
        /// (0x02 | 1) = 3.
        /// </summary>
        private void ParseBuildNumber(CanData canData)
        {
            var data = canData.Data;
                
            var day = (data[3] >> 3) & 0xFF;
            var month = (byte) ((data[3] << 1) & ~0xF0) | (data[4] >> 7);
            var year = (data[4] & ~0x80) + 2000;
                
            DateTime timestamp = default(DateTime);
            // An out-of-range or zero-year date leaves the timestamp at default(DateTime) instead
            // of failing the version.
            if (year > 2000 && month >= 1 && month <= 12 && day >= 1 && day <= DateTime.DaysInMonth(year, month))
            {
                try
                {
                    timestamp = new DateTime(year, month, day);
                }
                catch (ArgumentOutOfRangeException e)
                {
                    Logger.Error("Failed to parse build date" + e.Message, e);
                }
            }
            else
            {
                Logger.Error("Failed to parse build date");
            }

            // An undefined build type is only logged; the value is still cast below and maps to a
            // null release type.
            if (!Enum.IsDefined(typeof(BuildType), (int) data[5]))
            {
                Logger.Error($"Failed to determine build type from {data[5]:X}");
            }

            var version = new Version(data[1], data[2]);
            var releaseType = (BuildType) Enum.ToObject(typeof(BuildType), data[5]);
            Logger.Info($"{Device.DisplayName} build version: {version} type: {releaseType} date: {timestamp}");
            Version.SetValue(new FirmwareVersion(version, timestamp, GetBuildType(releaseType)));
            IsLegacyVersion = true;

            // The legacy reply completes the command only when the legacy path requested it;
            // otherwise it just updates the version.
            if (_isLegacyVersionRequested && IsPending)
            {
                CompleteCommand();
            }
        }


        /// <summary>
        /// Several build types share a release type: NonRelease reports as Debug and
        /// ReleaseCandidate as Beta. Any value not listed yields null.
        /// </summary>
        private FirmwareReleaseType? GetBuildType(BuildType buildType)
        {
            switch (buildType)
            {
                case BuildType.None:
                    return FirmwareReleaseType.None;
                case BuildType.ReleaseToManufacturing:
                    return FirmwareReleaseType.Release;
                case BuildType.Debug:
                    return FirmwareReleaseType.Debug;
                case BuildType.NonRelease:
                    return FirmwareReleaseType.Debug;
                case BuildType.AlphaTest:
                    return FirmwareReleaseType.Alpha;
                case BuildType.BetaTest:
                    return FirmwareReleaseType.Beta;
                case BuildType.ReleaseCandidate:
                    return FirmwareReleaseType.Beta;
            }

            return null;
        }

        public bool IsInBootLoader { get; private set; }

        private int _pendingMajorVersion;
        private int _pendingMinorVersion;
        private int _pendingPatchVersion;
        private FirmwareReleaseType _pendingBuildType;
        private int _pendingBuildDate;
        private int _pendingBuildTime;
        private bool _isLegacyVersionRequested;

        /// <summary>
        /// Any SDO reply proves the module is running normal firmware, so the bootloader flag is
        /// cleared first. Every field is a little-endian 32-bit value, and an unknown sub-index
        /// throws.
        /// </summary>
        protected override void ProcessSdoReply(CanDataReceivedEventArgs args)
        {
            IsInBootLoader = false;
            switch ((Sdo.FirmwareInfo) args.Data.SubIndex)
            {
                case Sdo.FirmwareInfo.MajorVersion:
                    _pendingMajorVersion = JS.Common.EndianAwareBitConverter.ToInt32(args.Data.Data, 0, Endianness.LittleEndian);
                    Logger.DebugFormatted("FirmwareMajorVersion SDO Recieved:" + _pendingMajorVersion);
                    break;
                case Sdo.FirmwareInfo.MinorVersion:
                    _pendingMinorVersion = JS.Common.EndianAwareBitConverter.ToInt32(args.Data.Data, 0, Endianness.LittleEndian);
                    Logger.DebugFormatted("FirmwareMinorVersion SDO Recieved:" + _pendingMinorVersion);
                    break;
                case Sdo.FirmwareInfo.PatchVersion:
                    _pendingPatchVersion = JS.Common.EndianAwareBitConverter.ToInt32(args.Data.Data, 0, Endianness.LittleEndian);
                    Logger.DebugFormatted("FirmwarePatchVersion SDO Recieved:" + _pendingPatchVersion);
                    break;
                case Sdo.FirmwareInfo.BuildType:
                    _pendingBuildType =
                        (FirmwareReleaseType) JS.Common.EndianAwareBitConverter.ToInt32(args.Data.Data, 0, Endianness.LittleEndian);
                    Logger.DebugFormatted("FirmwareBuildTypeSDO Recieved:" + _pendingBuildType);
                    break;
                case Sdo.FirmwareInfo.BuildDate:
                    _pendingBuildDate = JS.Common.EndianAwareBitConverter.ToInt32(args.Data.Data, 0, Endianness.LittleEndian);
                    Logger.DebugFormatted("FirmwareBuildDate SDO Recieved:" + _pendingBuildDate);
                    break;
                case Sdo.FirmwareInfo.BuildTime:
                    _pendingBuildTime = JS.Common.EndianAwareBitConverter.ToInt32(args.Data.Data, 0, Endianness.LittleEndian);
                    Logger.DebugFormatted("FirmwareBuildTime SDO Recieved:" + _pendingBuildTime);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Each SDO reply completes the read that asked for it, unless a legacy request is in
            // progress.
            if (IsPending && !_isLegacyVersionRequested)
            {
                IsLegacyVersion = false;
                args.Handled = true;
                CompleteCommand();
            }
        }

        /// <summary>
        /// Reset the legacy flag so SDO replies complete their reads again. A cached SDO-sourced
        /// version is reused unless forceRefresh is set, while a legacy-sourced one is always
        /// re-read.
        /// </summary>
        public DeviceCommandResult RetrieveFirmwareVersion(bool forceRefresh = false)
        {
            _isLegacyVersionRequested = false;

            var result = new DeviceCommandResult();
            if (!forceRefresh && Version.Value?.Version != null && !IsLegacyVersion)
            {
                result.Complete(true);
                return result;
            }

            Task.Run(() =>
            {
                var commands = new[]
                {
                    Sdo.FirmwareInfo.MajorVersion, Sdo.FirmwareInfo.MinorVersion, Sdo.FirmwareInfo.PatchVersion,
                    Sdo.FirmwareInfo.BuildType, Sdo.FirmwareInfo.BuildDate, Sdo.FirmwareInfo.BuildTime
                };
                // The sub-indexes are read in order, each waiting up to 5000 and retried once. A
                // second failure completes the result with that exception, and the version is left
                // unchanged.
                foreach (var command in commands)
                {
                    var res = Read(command).Wait(true, 5000);
                    if (!res.CompletedSuccessfully)
                    {
                        Logger.ErrorFormatted($"Failed to Read Firmware info packets subindex'{command}'. {res.Exception}");
                        res = Read(command).Wait(true, 5000);
                        if (!res.CompletedSuccessfully)
                        {
                            Logger.ErrorFormatted($"Failed to Read Firmware info packets '{command}'. {res.Exception}");
                            result.Complete(res.Exception, res.CompletedSynchronously);
                            return;
                        }
                    }
                }

                try
                {
                    DateTime buildTimestamp;
                    if (_pendingBuildDate > 0)
                    {
                        // Date bits: year = 2000 + bits 0–6, month = bits 7–10, day = bits 11–15.
                        // Time bits: hour = bits 0–4, minute = bits 5–10, second = bits 11 and up
                        // (six bits). Values that form no valid date throw, and the catch below
                        // fails the result.
                        buildTimestamp = new DateTime(2000 + (_pendingBuildDate & 0x7F), ((_pendingBuildDate >> 7) & 0xF), ((_pendingBuildDate >> 11) & 0x1F),
                            _pendingBuildTime & 0x1F, (_pendingBuildTime >> 5) & 0x3F, (_pendingBuildTime >> 11) & 0x3F);
                    }
                    else
                    {
                        Logger.Warn("Invalid firmware build date");
                        buildTimestamp = default(DateTime);
                    }

                    // Unlike the legacy path, the build type is used as received without mapping.
                    Version.SetValue(new FirmwareVersion(new Version(_pendingMajorVersion, _pendingMinorVersion, _pendingPatchVersion),
                        buildTimestamp,
                        _pendingBuildType));
                    IsLegacyVersion = false;
                    result.Complete(result.CompletedSynchronously);
                }
                catch (Exception e)
                {
                    Logger.Error(e.Message, e);
                    result.Complete(e, false);
                }
            });

            return result;
        }

        public void InvalidateVersion()
        {
            // With the value null, the next RetrieveFirmwareVersion skips the cache and reads
            // again.
            Version.SetValue(null);
        }

        /// <summary>
        /// For legacy support, retrieves the firmware version using the older firmware's commands.
        /// </summary>
        public DeviceCommandResult RetrieveFirmwareVersionLegacy()
        {
            // Set before sending so the SDO path stops completing the command and ParseBuildNumber
            // does it instead.
            _isLegacyVersionRequested = true;

            Logger.Debug($"Retrieving firmware version for module {ReceiverNodeId:X2} via legacy commands");

            // Sent as a PDO from the host address to this module's node, so the reply comes back
            // as a non-CANopen packet handled in HandleLegacyCanData.
            return base.Send(false, CanCommandType.Pdo,
                new CanData(HM800.CanKernelCommandIds.GetFirmwareBuildNumber, 0xFF, CanData.HM800HostAddress, ReceiverNodeId));
        }

        public override void Reset()
        {
            IsInBootLoader = false;
            base.Reset();
        }
    }
}
