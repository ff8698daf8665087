/*
 * Turns weight data packets from an analog module into property values and command completions,
 * for both solicited replies to GetWeight or DiagnosticLoadCellData and unsolicited packets. Parse
 * drops solicited packets that no weight command is waiting for. It then checks the length and
 * accepts either a 1-byte status or a 26-byte data packet. Next it decodes the little-endian
 * fields and chooses one of three paths: the GetWeight path with tare-warning handling, the
 * diagnostic path, or a direct-assignment path. Every failure goes through HandleError, which
 * transforms the error for the pending command, reports it against each weight property and
 * finalizes that command. Both methods return true on every path.
 */
using System;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.HM800.Modules;

namespace ELBELIA.Devices.HM800.Commands.Handlers
{
	public class WeightDataCommandHandler : ModuleCommandReplyHandler<AnalogModule>
	{
		/// <summary>
		/// Fixed at construction from the module's runtime type; it selects the diagnostic path for
		/// unsolicited packets.
		/// </summary>
		private readonly bool _isDsp;
        public WeightDataCommandHandler(AnalogModule module) : base(module)
        {
			_isDsp = module is DspModule;
        }

        public override bool HandleError(Exception error, IModuleCommandFinalizer commandFinalizer)
        {
            // With no weight command pending there is nothing to finalize, so the error is dropped
            // and still reported as handled.
            if (!commandFinalizer.HasCommand(Commands.Common.GetWeight)
                && !commandFinalizer.HasCommand(Commands.Diagnostic.DiagnosticLoadCellData))
            {
                return true;
            }

            // When both commands are pending, GetWeight takes precedence.
            var command = commandFinalizer.HasCommand(Commands.Common.GetWeight)
                ? Commands.Common.GetWeight
                : Commands.Diagnostic.DiagnosticLoadCellData;

            // The transformed exception is used both for the property errors and for finalizing
            // the command, so listeners and the caller see the same error.
            var deviceException = commandFinalizer.TransformException(command, error);

            // These fourteen property names match the ones Parse sets through TrySetPropertyValue,
            // so a name added there also needs adding here. The tare-check property is not
            // reported.
            Module.NotifyPropertyQueryError("UncompensatedWeight", deviceException);
            Module.NotifyPropertyQueryError("Q", deviceException);
            Module.NotifyPropertyQueryError("SlopeAndMotionVoltage", deviceException);
            Module.NotifyPropertyQueryError("AccelerometerEop", deviceException);
            Module.NotifyPropertyQueryError("CompensatedWeightEop", deviceException);
            Module.NotifyPropertyQueryError("CompensatedTestWeightEop", deviceException);
            Module.NotifyPropertyQueryError("UncompensatedWeightEop", deviceException);
            Module.NotifyPropertyQueryError("UncompensatedTestWeightEop", deviceException);
            Module.NotifyPropertyQueryError("LoadCell1Voltage", deviceException);
            Module.NotifyPropertyQueryError("LoadCell2Voltage", deviceException);
            Module.NotifyPropertyQueryError("LoadCell3Voltage", deviceException);
            Module.NotifyPropertyQueryError("WeightErrorStatus", deviceException);
            Module.NotifyPropertyQueryError("AnalogWeight", deviceException);
            Module.NotifyPropertyQueryError("GHMTestWeight", deviceException);

            commandFinalizer.Finalize(command, deviceException);

            return true;
        }

        public override bool Parse(bool unsolicited, byte[] data, IModuleCommandFinalizer commandFinalizer)
        {
            // Unsolicited packets always proceed; solicited ones need a pending weight command or
            // they are logged as hex and discarded.
            if (!unsolicited
                && !commandFinalizer.HasCommand(Commands.Common.GetWeight)
                && !commandFinalizer.HasCommand(Commands.Diagnostic.DiagnosticLoadCellData))
            {
                Module.Logger.WarnFormatted("There was not a pending weight data command when data: [{0}] was received", BitConverter.ToString(data));
                return true;
            }

            var exception = ValidatePacketNotNull(data);
            if (exception != null)
            {
                HandleError(exception, commandFinalizer);
                return true;
            }

            int packetSize;
            // A 1-byte packet is a bare status code. A 26-byte packet carries its size or type in
            // the last byte, index 25. Any other length is reported as an error on the pending
            // command.
            switch (data.Length)
            {
                case 1: packetSize = data[0]; break;
                case 26: packetSize = data[25]; break;
                default:
                    var invalidPacketLength = GetInvalidPacketLengthError(25, data, GetType().Name);
                    HandleError(invalidPacketLength, commandFinalizer);
                    return true;
            }

            // A single Busy byte completes DiagnosticLoadCellData without an error, even when
            // GetWeight is the pending command. Any other 1-byte packet goes on to decoding.
            if (packetSize == (byte)ModuleResponseCode.Busy
                && data.Length == 1)
            {
                commandFinalizer.Finalize(Commands.Diagnostic.DiagnosticLoadCellData);
                return true;
            }

            try
            {
                // Layout of the fields: bytes 0–3 and 4–7 are floats, 8–9 a signed value in
                // hundredths, 10–11 an unsigned value in ten-thousandths, 12–16 single bytes,
                // 17–22 three signed voltages, and 23–24 the error flags. For example, bytes 2C 01
                // at offset 8 give 300, so q is 3.00. Bytes 10 27 at offset 10 give 10000, so
                // slope is 1.0.
                double weight = EndianAwareBitConverter.ToSingle(data.SubArray(0, 4), 0, Endianness.Little);
                double uncompensatedWeight = EndianAwareBitConverter.ToSingle(data.SubArray(4, 4), 0, Endianness.Little);
                var q = EndianAwareBitConverter.ToInt16(data.SubArray(8, 2), 0, Endianness.Little) / 100d;
                var slope = EndianAwareBitConverter.ToUInt16(data.SubArray(10, 2), 0, Endianness.Little) / 10000d;
                // The raw slope ratio scales the module's 1G voltage; a slope of 0.5 with a 1G
                // voltage of 4 gives 2.
                var slopeAndMotion = Module.SlopeAndMotion1GVoltage * slope;

                int accelerometer = data[12];
                int compWeightEop = data[13];
                int compTestWeightEop = data[14];
                int uncompWeightEop = data[15];
                int uncompTestWeightEop = data[16];
                int cell1Voltage = EndianAwareBitConverter.ToInt16(data.SubArray(17, 2), 0, Endianness.Little);
                int cell2Voltage = EndianAwareBitConverter.ToInt16(data.SubArray(19, 2), 0, Endianness.Little);
                int cell3Voltage = EndianAwareBitConverter.ToInt16(data.SubArray(21, 2), 0, Endianness.Little);
                var errorStatusFlags = (WeightErrorStatus)Enum.ToObject(typeof(WeightErrorStatus), EndianAwareBitConverter.ToUInt16(data.SubArray(23, 2), 0, Endianness.Little));

                // A packet size of 2 counts as a tare reply even without a pending GetWeight, so
                // an unsolicited packet of that kind also updates the tare-check property.
                var isFromTareCommand = packetSize == 2 || commandFinalizer.HasCommand(Commands.Common.GetWeight);

                if (isFromTareCommand)
                {
                    Module.TrySetPropertyValue(Module.WeightTareCheckPropertyName, weight);
                }

                // Solicited packets answering GetWeight, or any solicited packet with size 2, set
                // all values through TrySetPropertyValue and then finalize GetWeight.
                if (!unsolicited && (commandFinalizer.HasCommand(Commands.Common.GetWeight) || packetSize == 2))
                {
                    Module.TrySetPropertyValue("UncompensatedWeight", uncompensatedWeight, true);
                    Module.TrySetPropertyValue("Q", slope, true);
                    Module.TrySetPropertyValue("SlopeAndMotionVoltage", slopeAndMotion, true);
                    Module.TrySetPropertyValue("AccelerometerEop", accelerometer, true);
                    Module.TrySetPropertyValue("CompensatedWeightEop", compWeightEop, true);
                    Module.TrySetPropertyValue("CompensatedTestWeightEop", compTestWeightEop, true);
                    Module.TrySetPropertyValue("UncompensatedWeightEop", uncompWeightEop, true);
                    Module.TrySetPropertyValue("UncompensatedTestWeightEop", uncompTestWeightEop, true);
                    Module.TrySetPropertyValue("LoadCell1Voltage", cell1Voltage, true);
                    Module.TrySetPropertyValue("LoadCell2Voltage", cell2Voltage, true);
                    Module.TrySetPropertyValue("LoadCell3Voltage", cell3Voltage, true);
                    Module.TrySetPropertyValue("WeightErrorStatus", errorStatusFlags, true);
                    Module.TrySetPropertyValue("AnalogWeight", weight, true);
                    Module.TrySetPropertyValue("GHMTestWeight", q, true);

                    // The status is read back from the module after the TrySetPropertyValue calls
                    // above, not from the local errorStatusFlags.
                    if (Module.WeightErrorStatus.IsSet(WeightErrorStatus.TareWarning))
                    {
                        // When the module is set to fail on warning, GetWeight fails with a
                        // message showing the weight in display units. Otherwise it completes
                        // normally. Either way, the tare warning event is raised after finalizing.
                        if (Module.FailTareCommandOnWarning)
                        {
                            var dp = Module.GetProperty("AnalogWeight");
                            var convertedValue = DevicePropertyFormatter.GetConvertedValueAsStringInDisplayUnits(dp, weight);
                            var units = DevicePropertyFormatter.ConvertToDisplayUnitsShort(dp.DevicePropertyUnits);

                            commandFinalizer.Finalize(Commands.Common.GetWeight, new System.Exception(
                                string.Format(System.Globalization.CultureInfo.CurrentCulture,
                                Devices.Properties.Resource.TareWarning_OutOfTareFormatMessage, dp.DisplayName, convertedValue, units)));
                        }
                        else
                        {
                            commandFinalizer.Finalize(Commands.Common.GetWeight);
                        }
                        Module.RaiseTareWarning(new TareWarningEventArgs(weight, Module.GetProperty("AnalogWeight"), Module.ModuleName));
                    }
                    else
                    {
                        commandFinalizer.Finalize(Commands.Common.GetWeight);
                    }
                }
				//Added to handle updated DSP Module
                else if ((unsolicited && _isDsp) ||
                         commandFinalizer.WasCommandExecutedInDiagnosticMode(Commands.Diagnostic.DiagnosticLoadCellData))
                {
                    Module.TrySetPropertyValue("UncompensatedWeight", uncompensatedWeight, true);
                    Module.TrySetPropertyValue("Q", slope, true);
                    Module.TrySetPropertyValue("SlopeAndMotionVoltage", slopeAndMotion, true);
                    Module.TrySetPropertyValue("AccelerometerEop", accelerometer, true);
                    Module.TrySetPropertyValue("CompensatedWeightEop", compWeightEop, true);
                    Module.TrySetPropertyValue("CompensatedTestWeightEop", compTestWeightEop, true);
                    Module.TrySetPropertyValue("UncompensatedWeightEop", uncompWeightEop, true);
                    Module.TrySetPropertyValue("UncompensatedTestWeightEop", uncompTestWeightEop, true);
                    Module.TrySetPropertyValue("LoadCell1Voltage", cell1Voltage, true);
                    Module.TrySetPropertyValue("LoadCell2Voltage", cell2Voltage, true);
                    Module.TrySetPropertyValue("LoadCell3Voltage", cell3Voltage, true);
                    Module.TrySetPropertyValue("WeightErrorStatus", errorStatusFlags, true);
                    Module.TrySetPropertyValue("AnalogWeight", weight, true);
                    Module.TrySetPropertyValue("GHMTestWeight", q, true);

                    Module.LogDiagnosticData();

                    if (!unsolicited)
                    {
                        commandFinalizer.Finalize(Commands.Diagnostic.DiagnosticLoadCellData);
                    }
                }
                else
                {

                    // The remaining cases are unsolicited packets from a non-DSP module and
                    // solicited diagnostic replies outside diagnostic mode. They assign the module
                    // properties directly, and the weight goes to Weight rather than AnalogWeight.
                    // DiagnosticLoadCellData is then finalized even for unsolicited packets.
                    Module.UncompensatedWeight = uncompensatedWeight;
                    Module.Q = slope;
                       Module.SlopeAndMotionVoltage = slopeAndMotion;
                    Module.AccelerometerEop = accelerometer;
                    Module.CompensatedWeightEop = compWeightEop;
                    Module.CompensatedTestWeightEop = compTestWeightEop;
                    Module.UncompensatedWeightEop = uncompWeightEop;
                    Module.UncompensatedTestWeightEop = uncompTestWeightEop;
                    Module.LoadCell1Voltage = cell1Voltage;
                    Module.LoadCell2Voltage = cell2Voltage;
                    Module.LoadCell3Voltage = cell3Voltage;
                    Module.WeightErrorStatus = errorStatusFlags;
                    Module.Weight = weight;
                    Module.GHMTestWeight = q;

                    Module.LogDiagnosticData();

                    commandFinalizer.Finalize(Commands.Diagnostic.DiagnosticLoadCellData);
                }
            }
            catch (Exception error)
            {
                // Any decoding or property error is routed to the pending command through
                // HandleError, so the reply is still treated as handled.
                HandleError(error, commandFinalizer);
            }
            return true;
        }

    }

}
