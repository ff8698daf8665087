/*
 * Reads the EM2 firmware version from a fixed node as three SDO sub-indexes and exposes it as a
 * sensor-info property. RetrieveVersion issues the major, minor and patch reads one after another
 * on a worker task. ProcessSdoReply stores each reply in a pending field, and once all reads
 * succeed the three fields are combined into a Version. InvalidateMoistureProperties adds or
 * removes that property from the device's info list depending on the moisture sensor type.
 */
using ELBELIA.Devices.Commands;
using static ELBELIA.Devices.VCG.VCG;
using System;
using System.Linq;
using System.Threading.Tasks;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.Properties;
using ELBELIA.Devices.VCG.Properties;
using JS.Common;

namespace ELBELIA.Devices.VCG.Commands
{
    public class EM2VersionCommands : SDOCommand<IH2GrainGage, Sdo.SoftwareVersion>
    {
        /// <summary>
        /// The node address 22 is fixed here rather than passed in. The property's refresher calls
        /// RetrieveVersion without forcing, so a cached value is reused.
        /// </summary>
        public EM2VersionCommands(IH2GrainGage grainGage) :
            base(Sdo.EM2Info, VCG.GetKernelCommandKey(22, Sdo.EM2Info), grainGage)
        {
            Version =
                RegisterProperty<Version>(Sdo.SoftwareVersion.MajorVersion,
                    "EM2 Version", Resources.EM2VersionCommands_EM2VersionCommands_EM2_Firmware_Version,
                    refresher: () => RetrieveVersion())
                    .AsInfo(ReservedPropertyGroupings.SensorInfo);
        }

        public DeviceProperty<Version> Version { get; set; }

        public DeviceCommandResult RetrieveVersion(bool forceRefresh = false)
        {
            var result = new DeviceCommandResult();
            // A cached version completes the result at once, unless forceRefresh is set.
            if (!forceRefresh && Version.Value != null)
            {
                result.Complete(true);
                return result;
            }

            Task.Run(() =>
            {
                // Each read waits up to 5000 with the same wait flag. Once a read fails, the
                // accumulator keeps that failed result and no later reads are sent; for example, a
                // failed minor read means the patch is never requested and its failure is
                // reported.
                var command = new[]
                {
                    Sdo.SoftwareVersion.MajorVersion,
                    Sdo.SoftwareVersion.MinorVersion,
                    Sdo.SoftwareVersion.PatchVersion
                }.Aggregate(default(IDeviceCommandResult),
                    (acc, index) =>
                        acc != null && !acc.CompletedSuccessfully ? acc : Read(index).Wait(true, 5000));

                if (command.CompletedSuccessfully)
                {
                    // The pending fields were filled by ProcessSdoReply while each read was waited
                    // on.
                    Version.SetValue(new Version(_pendingMajor, _pendingMinor, _pendingPatch));
                    result.Complete(result.CompletedSynchronously);
                }
                else
                {
                    result.Complete(command.Exception, command.CompletedSynchronously);
                }
            });
            return result;
        }

        private int _pendingMajor;
        private int _pendingMinor;
        private int _pendingPatch;

        protected override void ProcessSdoReply(CanDataReceivedEventArgs args)
        {
            switch ((Sdo.SoftwareVersion) args.Data.SubIndex)
            {
                case Sdo.SoftwareVersion.MajorVersion:
                    // Each part is parsed as a little-endian 32-bit integer from the start of the
                    // payload.
                    _pendingMajor = EndianAwareBitConverter.ToInt32(args.Data.Data, 0, Endianness.LittleEndian);
                    break;
                case Sdo.SoftwareVersion.MinorVersion:
                    _pendingMinor = EndianAwareBitConverter.ToInt32(args.Data.Data, 0, Endianness.LittleEndian);
                    break;
                case Sdo.SoftwareVersion.PatchVersion:
                    _pendingPatch = EndianAwareBitConverter.ToInt32(args.Data.Data, 0, Endianness.LittleEndian);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // The command is completed only if a read is outstanding, so a reply that arrives
            // unrequested updates the field without completing anything.
            if (IsPending)
            {
                args.Handled = true;
                CompleteCommand();
            }
        }

        public void InvalidateMoistureProperties(MoistureSensorType type)
        {
            // The version stays listed only for the EM sensor type; any other type unregisters it.
            bool registered = type == MoistureSensorType.EM;

            SetRegistered(Version, registered, infoGroupings: ReservedPropertyGroupings.SensorInfo);
        }

        /// <summary>
        /// Does nothing unless the device is a ComponentContainer. Each listing is removed when
        /// unregistering and present, and added only when registering, absent, and given a
        /// non-empty grouping list. Callers that pass no diagnostic groupings can therefore only
        /// remove a diagnostic listing.
        /// </summary>
        private void SetRegistered(DeviceProperty property, bool registered,
            DevicePropertyGrouping[] diagnosticGroupings = null,
            params DevicePropertyGrouping[] infoGroupings)
        {
            var container = Device as ComponentContainer;
            if (container != null)
            {
                if (container.HasDiagnostic(property) && !registered)
                {
                    container.UnregisterDiagnostic(property, diagnosticGroupings);
                }
                else if (!container.HasDiagnostic(property) && registered && diagnosticGroupings != null && diagnosticGroupings.Any())
                {
                    property.AsDiagnostic(diagnosticGroupings);
                }

                if (container.HasInfo(property) && !registered)
                {
                    container.UnregisterInfo(property, infoGroupings);
                }
                else if (!container.HasInfo(property) && registered && infoGroupings != null && infoGroupings.Any())
                {
                    property.AsInfo(infoGroupings);
                }
            }
        }
    }
}
