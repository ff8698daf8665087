/*
 * Confirms the three writes of a moisture curve to an analog module. Each 2-byte reply carries a
 * status in byte 0 and the part number in byte 1. Acknowledgements for parts 1 and 2 finalize
 * their commands, and the part 3 acknowledgement also installs the command executor's pending
 * curve as the module's curve. A failed status or an unknown part fails all three store commands.
 */
using System;
using ELBELIA.Devices.HM800.Modules;
using ELBELIA.Devices.Properties;

namespace ELBELIA.Devices.HM800.Commands.Handlers
{
    public class StoreMoistureCurveCommandHandler : ModuleCommandReplyHandler<AnalogModule>
    {
        public StoreMoistureCurveCommandHandler(AnalogModule module)
            : base(module)
        {
        }
        
        public override bool HandleError(Exception error, IModuleCommandFinalizer commandFinalizer)
        {
            commandFinalizer.Finalize((int)DeviceCommands.STORE_CURVE_PART1, error);
            commandFinalizer.Finalize((int)DeviceCommands.STORE_CURVE_PART2, error);
            commandFinalizer.Finalize((int)DeviceCommands.STORE_CURVE_PART3, error);
            return true;
        }

        public override bool Parse(bool unsolicited, byte[] data, IModuleCommandFinalizer commandFinalizer)
        {
            if (!ValidateDataExactLength(data, 2, commandFinalizer))
                return false;

           

            // A status above 1 reports an error; the store commands are failed and the part byte
            // is not used.
            if (data[0] > 1)
            {
                var error = new DeviceCommandException(Resource.AnalogErrorStoreCurveUnknown);
                HandleError(error, commandFinalizer);
                return true;
            }

            // Status 0 and status 1 are both accepted, so the replies 00 03 and 01 03 each
            // finalize part 3.
            byte write = data[1];

            try
            {
                switch (write)
                {
                    case 1: //Part 1 PGA Configuration and Misc Info
                        commandFinalizer.Finalize((int)DeviceCommands.STORE_CURVE_PART1);
                        break;

                    case 2: //Part 2 Moisture Curve data
                        commandFinalizer.Finalize((int)DeviceCommands.STORE_CURVE_PART2);
                        break;

                    case 3: //Part 3 Moisture Curve data
                        // The curve becomes the module's only after the device confirms the last
                        // part, so a failure in this handler before then leaves the module's
                        // previous curve unchanged.
                        Module.MoistureCurve = Module.CommandExecutor.PendingCurve;
                        commandFinalizer.Finalize((int)DeviceCommands.STORE_CURVE_PART3);
                        break;

                    default:
                        var error = new DeviceCommandException(Resource.AnalogErrorStoreCurveUnknown);
                        HandleError(error, commandFinalizer);
                        break;
                }
            }
            catch (Exception e)
            {
                // The error is reported before the rethrow, so the store commands have already
                // failed when the exception leaves Parse.
                Module.Logger.Error(e.Message, e);
                HandleError(e, commandFinalizer);
                throw;
            }
            return true;
        }
    }
}
