/*
 * Decodes a moisture-data reply from an analog module into nine readings and routes them according
 * to which command is pending. Parse first checks that a GET_STATIC, DIAGNOSTIC_MODE or
 * BUSHEL_DATA command is waiting, unless the reply is unsolicited. It then sends 17-byte replies
 * whose last byte is 3 to ParseEM2SensorInfo, and decodes every other reply of at least 17 bytes
 * as readings. A static reading also updates the tare check value and can fail its command on a
 * tare warning, while any other reading finalizes DIAGNOSTIC_MODE. HandleError reports one
 * transformed exception against all nine properties and fails the single pending command it picks.
 */
using System;
using ELBELIA.Devices.HM800.Modules;
using ELBELIA.Devices.HM800.Properties;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.Properties;
using System.Text;
using JS.Common.Logging;
using System.Linq;
using System.Globalization;

namespace ELBELIA.Devices.HM800.Commands.Handlers
{
    public class MoistureDataCommandHandler : ModuleCommandReplyHandler<AnalogModule>
    {
        public MoistureDataCommandHandler(AnalogModule module)
            : base(module)
        {
        }

        /// <summary>
        /// Picks the pending command to fail with the precedence GET_STATIC, then DIAGNOSTIC_MODE,
        /// then BUSHEL_DATA. When none of the three is pending it returns false without touching
        /// anything, so callers can tell the error was not consumed.
        /// </summary>
        public override bool HandleError(Exception error, IModuleCommandFinalizer commandFinalizer)
        {
            if(!commandFinalizer.HasCommand((int)DeviceCommands.GET_STATIC) && !commandFinalizer.HasCommand((int)DeviceCommands.DIAGNOSTIC_MODE) 
                && !commandFinalizer.HasCommand((int)DeviceCommands.BUSHEL_DATA)) 
                return false;

            int commandId;
            if(commandFinalizer.HasCommand((int)DeviceCommands.GET_STATIC))
                commandId = (int)DeviceCommands.GET_STATIC;
            else if(commandFinalizer.HasCommand((int)DeviceCommands.DIAGNOSTIC_MODE))
                commandId = (int)DeviceCommands.DIAGNOSTIC_MODE;
            else
                commandId = (int)DeviceCommands.BUSHEL_DATA;

            // The exception is transformed once against the chosen command, and that same instance
            // is reported for every reading and then used to finalize, so all listeners receive
            // one error.
            var transformedException = commandFinalizer.TransformException(commandId, error);
            Module.NotifyPropertyQueryError(AnalogModule.ProbeTemperaturePropertyName, transformedException);
            Module.NotifyPropertyQueryError(AnalogModule.SupplyVoltagePropertyName, transformedException);
            Module.NotifyPropertyQueryError(AnalogModule.EMVoltagePropertyName, transformedException);
            Module.NotifyPropertyQueryError(AnalogModule.EMFrequencyPropertyName, transformedException);
            Module.NotifyPropertyQueryError(AnalogModule.MoistureVoltagePropertyName, transformedException);
            Module.NotifyPropertyQueryError(AnalogModule.AbsoluteMoistureVoltagePropertyName, transformedException);
            Module.NotifyPropertyQueryError(AnalogModule.MoistureErrorStatusPropertyName, transformedException);
            Module.NotifyPropertyQueryError(AnalogModule.EMTestWeightPropertyName, transformedException);
            Module.NotifyPropertyQueryError(AnalogModule.MoisturePropertyName, transformedException);
            commandFinalizer.Finalize(commandId, transformedException);
            return true;
        }

        /// <summary>
        /// Returns false when a solicited reply has no relevant command pending or is too short,
        /// and true once the reply was decoded or routed. An exception thrown while decoding is
        /// logged, reported through HandleError and then rethrown.
        /// </summary>
        public override bool Parse(bool unsolicited, byte[] data, IModuleCommandFinalizer commandFinalizer)
        {
            // Unsolicited replies skip this check and fall through to the non-static branch below,
            // which finalizes DIAGNOSTIC_MODE.
            if (!unsolicited && !commandFinalizer.HasCommand((int)DeviceCommands.GET_STATIC) 
                && !commandFinalizer.HasCommand((int)DeviceCommands.DIAGNOSTIC_MODE) && !commandFinalizer.HasCommand((int)DeviceCommands.BUSHEL_DATA))
            {
                Module.Logger.ErrorFormatted("Received a reply for moisture data [{0}] but we currently don't have a pending command", BitConverter.ToString(data));
                return false;
            }

            if(data == null || data.Length < 1)
                return HandleError(new DeviceCommandException(Resources.MoistureDataCommandHandler_Parse_Received_a_moisture_data_response_with_no_data_to_parse_), commandFinalizer);

            // A 17-byte reply ending in 3 carries sensor information rather than readings and is
            // finalized as BUSHEL_DATA there; every other reply goes on to the minimum-length
            // check.
            if (data.Length == 17 && data[16] == 3)
                return ParseEM2SensorInfo(data, commandFinalizer);

            // Readings occupy bytes 0 to 15 as eight little-endian 16-bit fields; byte 16 is not
            // decoded on this path.
            if (!ValidateDataMinimumLength(data, 17, commandFinalizer))
                return false;

            try
            {
                // Stored in tenths of a degree with an offset of 100: raw 1250 gives 0.1 × 1250 −
                // 100 = 25.0, and raw 0 gives −100.
                double probeTemperature = 0.1 * (EndianAwareBitConverter.ToUInt16(data.SubArray(0, 2), 0, Endianness.Little)) - 100;
                double supplyVoltage = EndianAwareBitConverter.ToUInt16(data.SubArray(2, 2), 0, Endianness.Little);
                double emVoltage = EndianAwareBitConverter.ToUInt16(data.SubArray(4, 2), 0, Endianness.Little);
                // The raw value is scaled by 1/10000, so raw 12345 gives 1.2345.
                double emFrequency = EndianAwareBitConverter.ToUInt16(data.SubArray(6, 2), 0, Endianness.Little) / 10000.0;
                double absMoistureVoltage = EndianAwareBitConverter.ToUInt16(data.SubArray(8, 2), 0, Endianness.Little);
                // The relative voltage is the absolute reading minus the module's tare voltage,
                // which the curve retrieval handler sets from part 1: absolute 2000 with a tare of
                // 150 gives 1850.
                double moistureVoltage = absMoistureVoltage - Module.MoistureTareVoltage;
                // Test weight and moisture are read as signed values, so negative results survive:
                // raw −150 gives −1.50 test weight, and raw 1532 gives 15.32 moisture.
                double emTestWeight = EndianAwareBitConverter.ToInt16(data.SubArray(10, 2), 0, Endianness.Little) / 100.0;
                double analogMoisture = EndianAwareBitConverter.ToInt16(data.SubArray(12, 2), 0, Endianness.Little) * .01;
                // Enum.ToObject does not reject values without a named member, so every raw 16-bit
                // status reaches the property unchanged.
                MoistureErrorStatus errorStatus =
                    (MoistureErrorStatus)
                    Enum.ToObject(typeof (MoistureErrorStatus),
                                  (int)
                                  EndianAwareBitConverter.ToUInt16(data.SubArray(14, 2), 0, Endianness.Little));

                // The tare check value is updated on a static reading.
                if(commandFinalizer.HasCommand((int)DeviceCommands.GET_STATIC))
                    Module.TrySetPropertyValue(Module.MoistureTareCheckPropertyName, analogMoisture);

                // Static readings are stored through TrySetPropertyValue, and the stored error
                // status then decides how GET_STATIC completes.
                if(commandFinalizer.HasCommand((int)DeviceCommands.GET_STATIC))
                {
                    Module.TrySetPropertyValue(AnalogModule.ProbeTemperaturePropertyName, probeTemperature, true);
                    Module.TrySetPropertyValue(AnalogModule.SupplyVoltagePropertyName, supplyVoltage, true);
                    Module.TrySetPropertyValue(AnalogModule.EMVoltagePropertyName, emVoltage, true);
                    Module.TrySetPropertyValue(AnalogModule.EMFrequencyPropertyName, emFrequency, true);
                    Module.TrySetPropertyValue(AnalogModule.MoistureVoltagePropertyName, moistureVoltage, true);
                    Module.TrySetPropertyValue(AnalogModule.AbsoluteMoistureVoltagePropertyName, absMoistureVoltage, true);
                    Module.TrySetPropertyValue(AnalogModule.MoistureErrorStatusPropertyName, errorStatus, true);
                    Module.TrySetPropertyValue(AnalogModule.EMTestWeightPropertyName, emTestWeight, true);
                    Module.TrySetPropertyValue(AnalogModule.MoisturePropertyName, analogMoisture, true);

                    // On a tare warning the event is raised after GET_STATIC is finalized, whether
                    // or not the command was failed.
                    if (Module.MoistureErrorStatus.IsSet(MoistureErrorStatus.TareWarning))
                    {
                        // When the module is set to fail on warnings, the command fails with a
                        // message that names the moisture property and gives the reading in
                        // display units with the short unit label.
                        if (Module.FailTareCommandOnWarning)
                        {
                            var property = Module.GetProperty(AnalogModule.MoisturePropertyName);
                            string value = DevicePropertyFormatter.GetConvertedValueAsStringInDisplayUnits(property, analogMoisture);
                            string unit = DevicePropertyFormatter.ConvertToDisplayUnitsShort(property.DevicePropertyUnits);
                            commandFinalizer.Finalize((int) DeviceCommands.GET_STATIC,
                                                      new Exception(
                                                          string.Format(CultureInfo.CurrentCulture, Resource.TareWarning_OutOfTareFormatMessage,
                                                                        property.DisplayName, value, unit)));
                        }
                        else
                        {
                            commandFinalizer.Finalize((int) DeviceCommands.GET_STATIC);
                        }
                        
                        Module.RaiseTareWarning(new TareWarningEventArgs(analogMoisture, Module.GetProperty(AnalogModule.MoisturePropertyName), Module.ModuleName));
                    }
                    else
                    {
                        commandFinalizer.Finalize((int) DeviceCommands.GET_STATIC);
                    }
                }
                else
                {
                    // Outside a static reading, values go either through TrySetPropertyValue or
                    // straight into the module's properties, and both paths log the diagnostic
                    // data.
                    if(commandFinalizer.WasCommandExecutedInDiagnosticMode((int)DeviceCommands.DIAGNOSTIC_MODE))
                    {
                        Module.TrySetPropertyValue(AnalogModule.ProbeTemperaturePropertyName, probeTemperature, true);
                        Module.TrySetPropertyValue(AnalogModule.SupplyVoltagePropertyName, supplyVoltage, true);
                        Module.TrySetPropertyValue(AnalogModule.EMVoltagePropertyName, emVoltage, true);
                        Module.TrySetPropertyValue(AnalogModule.EMFrequencyPropertyName, emFrequency, true);
                        Module.TrySetPropertyValue(AnalogModule.MoistureVoltagePropertyName, moistureVoltage, true);
                        Module.TrySetPropertyValue(AnalogModule.AbsoluteMoistureVoltagePropertyName, absMoistureVoltage, true);
                        Module.TrySetPropertyValue(AnalogModule.MoistureErrorStatusPropertyName, errorStatus, true);
                        Module.TrySetPropertyValue(AnalogModule.EMTestWeightPropertyName, emTestWeight, true);
                        Module.TrySetPropertyValue(AnalogModule.MoisturePropertyName, analogMoisture, true);
                        Module.LogDiagnosticData();
                    }
                    else
                    {
                        Module.ProbeTemperature = probeTemperature;
                        Module.SupplyVoltage = supplyVoltage;
                        Module.EMVoltage = emVoltage;
                        Module.EMFrequency = emFrequency;
                        Module.MoistureVoltage = moistureVoltage;
                        Module.AbsoluteMoistureVoltage = absMoistureVoltage;
                        Module.MoistureErrorStatus = errorStatus;
                        Module.EMTestWeight = emTestWeight;
                        Module.Moisture = analogMoisture;
                        Module.LogDiagnosticData();
                    }

                    // This branch finalizes DIAGNOSTIC_MODE even for BUSHEL_DATA and unsolicited
                    // replies.
                    commandFinalizer.Finalize((int) DeviceCommands.DIAGNOSTIC_MODE);
                }
            }
            catch (Exception e)
            {
                // HandleError runs before the rethrow, so the pending command has already failed
                // when the exception leaves Parse.
                Module.Logger.Error(e);
                HandleError(e, commandFinalizer);
                throw;
            }

            return true;
        }

        /// <summary>
        /// Reads the sensor information reply and logs it. Only a DspModule can accept it; any
        /// other module gets an InvalidOperationException reported through HandleError, and the
        /// method returns false.
        /// </summary>
        private bool ParseEM2SensorInfo(byte[] data, IModuleCommandFinalizer commandFinalizer)
        {
            if(!ValidateDataExactLength(data, 17, commandFinalizer))
                return false;

            var dspModule = Module as DspModule;
            if(dspModule == null)
            {
                HandleError(
                    new InvalidOperationException(
                        Resources.MoistureDataCommandHandler_ParseEm2SensorInfo_Moisture_data_DSP_reply_was_received_but_the_module_is_not_a_DSP), commandFinalizer);
                return false;
            }

            try
            {
                //EM 2 sensor information combined with bushel data (17bytes :(05 06 00 00 00 02 01 00 B2 0E 48 45 44 54 20 FF FF)
                int year = data[2];
                int month = data[3];
                int release = data[4];
                // Bytes 2, 3 and 4 become the major, minor and build parts of the firmware version
                // stored on the module.
                dspModule.M2FirmwareVersion = new Version(year, month, release);
                if (data.Length >= 16)
                {
                    year = data[5];
                    month = data[6];
                    release = data[7];
                    // Version of the sensor's hardware
                    var hardwareVersion = new Version(year, month, release);
                    // Bytes 8 to 15 hold the serial text. The 0xFF bytes are dropped first, then
                    // NUL characters and whitespace are trimmed from both ends.
                    byte[] serialNum =
                        data.SubArray(8, 8).Where(b => b != 255).ToArray();
                    string serialNumber =
                        Encoding.ASCII.GetString(serialNum, 0, serialNum.Length).Trim(new[] { (char)0 }).Trim();
                    dspModule.Logger.InfoFormatted("EM Sensor Firmware: {0}. Hardware: {1}.  Serial: {2}",
                        dspModule.M2FirmwareVersion, hardwareVersion, serialNumber);
                }

                // Only a successful decode finalizes BUSHEL_DATA; errors go through HandleError,
                // which fails the pending command it picks.
                commandFinalizer.Finalize((int)DeviceCommands.BUSHEL_DATA);
            }
            catch (Exception e)
            {
                // Unlike the catch in Parse, this one does not rethrow, so the method returns true
                // after the error has been reported.
                Module.Logger.Error(e.Message, e);
                HandleError(e, commandFinalizer);
            }

            return true;
        }
    }
}
