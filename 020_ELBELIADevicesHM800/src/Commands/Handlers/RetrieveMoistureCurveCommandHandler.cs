/*
 * Rebuilds a moisture curve from three reply packets read in order, and publishes it to the module
 * after the third. Byte 0 of each packet selects the part. Part 1 creates PendingCurve with the
 * name, coefficients and tare values, parts 2 and 3 append points, and part 3 moves the finished
 * curve to the module. Types 4 to 6 trigger one reset-and-retry of the retrieval; _resetting
 * records that a retry is under way, so a second such packet fails the commands. HandleError fails
 * all three GET_CURVE parts at once.
 */
using System;
using ELBELIA.Devices.HM800.Modules;
using ELBELIA.Devices.Properties;
using System.Text;
using System.Linq;
using JS.Common.Units;

namespace ELBELIA.Devices.HM800.Commands.Handlers
{
    public class RetrieveMoistureCurveCommandHandler : ModuleCommandReplyHandler<AnalogModule>
    {
        /// <summary>
        /// Holds the curve between part 1 and part 3. It is null before part 1 runs and again once
        /// part 3 publishes it.
        /// </summary>
        public MoistureCurve PendingCurve { get; private set; }
        /// <summary>
        /// True while a reset-and-retry started by a type 4–6 packet is outstanding; any successful
        /// part and HandleError clear it.
        /// </summary>
        private bool _resetting;

        public RetrieveMoistureCurveCommandHandler(AnalogModule module)
            : base(module)
        {
        }
        
        public override bool HandleError(Exception error, IModuleCommandFinalizer commandFinalizer)
        {
            _resetting = false;

            commandFinalizer.Finalize((int)DeviceCommands.GET_CURVE_PART1, error);
            commandFinalizer.Finalize((int)DeviceCommands.GET_CURVE_PART2, error);
            commandFinalizer.Finalize((int)DeviceCommands.GET_CURVE_PART3, error);
            return true;
        }

        public override bool Parse(bool unsolicited, byte[] data, IModuleCommandFinalizer commandFinalizer)
        {
            int decodeModuleConfigPacket = 45;

            // Every packet type, including the error types 4 to 7, must be at least 45 bytes long
            // before byte 0 is read.
            if (!ValidateDataMinimumLength(data, decodeModuleConfigPacket, commandFinalizer)) //Part 1 moisture curve data Length is 45
                return false;

            byte packetType = data[0];
            try
            {
                switch (packetType)
                {
                    case 1: //Part 1 moisture curve data has header byte = 1

                        /*moisture curve name and correction factors (45 bytes)
                         */

                        byte[] bytes = data.SubArray(27, 18).Where(b => b != 255).ToArray();

                        // The name occupies bytes 27 to 44. The 0xFF bytes are removed first, then
                        // the text ends at the first NUL, so bytes 'A', 'B', 0, 'C' give the name
                        // "AB".
                        int indexNull = Array.IndexOf(bytes, (byte) 0);
                        int nameLength = indexNull != -1 ? indexNull : bytes.Length;

                        string curveName = Encoding.ASCII.GetString(bytes, 0, nameLength).Trim(new[] {(char) 0});
                        if (string.IsNullOrEmpty(curveName))
                            curveName = "Unknown Name";

                        // The floats are little-endian. Bytes 1–4 go to the constructor and bytes
                        // 5–8 to TemperatureCoefficient. Bytes 13–16, 17–20 and 21–24 hold the
                        // EMV, EMF and EMZ coefficients, which arrive in kilograms per hectolitre
                        // and are stored in pounds per bushel.
                        float tempCoeff = EndianAwareBitConverter.ToSingle(data.SubArray(1, 4), 0, Endianness.Little);
                        float emvCoeffKgHl = EndianAwareBitConverter.ToSingle(data.SubArray(13, 4), 0, Endianness.Little);
                        float emfCoeffKgHl = EndianAwareBitConverter.ToSingle(data.SubArray(17, 4), 0, Endianness.Little);
                        float emzCoeffKgHl = EndianAwareBitConverter.ToSingle(data.SubArray(21, 4), 0, Endianness.Little);
                        PendingCurve = new MoistureCurve(curveName, tempCoeff)
                                           {
                                               TemperatureCoefficient = EndianAwareBitConverter.ToSingle(data.SubArray(5, 4), 0, Endianness.Little),
                                               EMVCoefficient =  UnitConverter.ConvertValue(emvCoeffKgHl, Unit.KilogramsPerHectoliter, Unit.PoundsPerBushel),
                                               EMFCoefficient = UnitConverter.ConvertValue(emfCoeffKgHl, Unit.KilogramsPerHectoliter, Unit.PoundsPerBushel),
                                               EMZCoefficient = UnitConverter.ConvertValue(emzCoeffKgHl, Unit.KilogramsPerHectoliter, Unit.PoundsPerBushel)
                                           };

                        // The tare values sit between the floats. Bytes 11–12 hold an unsigned
                        // frequency scaled by 1/10000, and bytes 9–10 and 25–26 hold signed
                        // voltages stored without scaling. MoistureDataCommandHandler subtracts
                        // MoistureTareVoltage from each absolute moisture voltage.
                        Module.EMTareFrequency = EndianAwareBitConverter.ToUInt16(data.SubArray(11, 2), 0, Endianness.Little) / 10000.0;
                        Module.EMTareVoltage = EndianAwareBitConverter.ToInt16(data.SubArray(9, 2), 0, Endianness.Little);
                        Module.MoistureTareVoltage = EndianAwareBitConverter.ToInt16(data.SubArray(25, 2), 0, Endianness.Little);

                        _resetting = false;
                        commandFinalizer.Finalize((int)DeviceCommands.GET_CURVE_PART1);
                        break;

                    case 2: //Part 2 moisture curve data has header byte = 2
                        int startIndex = 1;
                        // Reads eleven 4-byte pairs starting at offsets 1, 5 and so on up to 41,
                        // the last one ending at byte 44. A pair with either value negative is
                        // skipped, so a packet can add fewer than eleven points.
                        while (startIndex < 44)
                        {
                            /*moisture curve data
                             */
                            Int16 voltPoint = EndianAwareBitConverter.ToInt16(data.SubArray(startIndex, 2), 0, Endianness.Little);
                            startIndex += 2;
                            Int16 moistureVoltage
                                = EndianAwareBitConverter.ToInt16(data.SubArray(startIndex, 2), 0, Endianness.Little);
                            if(voltPoint >=0 && moistureVoltage >= 0)
                            {
                                // The first value is scaled by 0.01 and the second by 1/1000: raw
                                // 1500 and 2500 give a point of 15.00 and 2.5.
                                var curvePoint = new MoisturePoint(voltPoint*.01, moistureVoltage/1000.0);
                                // Part 1 must have run first. With PendingCurve null this line
                                // throws, and the catch fails all three parts.
                                PendingCurve.MoisturePoints.Add(curvePoint);
                            }
                            
                            startIndex += 2;
                        }

                        _resetting = false;
                        commandFinalizer.Finalize((int)DeviceCommands.GET_CURVE_PART2);
                        break;

                    case 3: //Part 3 moisture curve data has header byte = 3
                        int startLocation = 1;
                        while (startLocation < 44)
                        {
                            /*moisture curve data
                             */
                            Int16 voltPoin = EndianAwareBitConverter.ToInt16(data.SubArray(startLocation, 2), 0, Endianness.Little);
                            startLocation += 2;
                            Int16 moistureVolts = EndianAwareBitConverter.ToInt16(data.SubArray(startLocation, 2), 0, Endianness.Little);
                            if (voltPoin >= 0 && moistureVolts >= 0)
                            {
                                var curvePoint = new MoisturePoint(voltPoin * .01, moistureVolts / 1000.0);
                                PendingCurve.MoisturePoints.Add(curvePoint);
                            }
                            
                            startLocation += 2;
                        }

                        // The module receives the curve only here, so parts 1 and 2 on their own
                        // never change Module.MoistureCurve.
                        Module.MoistureCurve = PendingCurve;
                        PendingCurve = null;

                        _resetting = false;
                        commandFinalizer.Finalize((int)DeviceCommands.GET_CURVE_PART3);
                        break;

                    case 4:
                    case 5:
                    case 6:
                        // A second reset packet arriving before any part succeeds means the retry
                        // also failed, so all parts are failed instead of retrying again.
                        if(_resetting)
                        {
                            var resetError = GetPacketError(Resource.AnalogErrorSettingsIntegrityFailedResetFailed, data, GetType().Name);
                            Module.Logger.Error(resetError.Message);
                            HandleError(resetError, commandFinalizer);
                            return true;// No further handing of this command needs to be done.
                        }

                        _resetting = true;
                        // With a null result nothing is finalized here, and the commands stay
                        // pending.
                        var error = Module.ResetAndRetryRetrievingMoistureCurve();
                        if(error!=null)
                            HandleError(error, commandFinalizer);
                        break;
                    case 7:
                        var parameterExecutionError = new DeviceCommandException(Resource.CommandErrorInvalidControlCode);
                        HandleError(parameterExecutionError, commandFinalizer);
                        break;
                    default:
                        var unknownPacketError = new DeviceCommandException(Resource.AnalogErrorStoreCurveUnknown);
                        HandleError(unknownPacketError, commandFinalizer);
                        break;
                }
            }
            catch(Exception e)
            {
                // Decoding errors, including a part 2 or 3 that arrives with no pending curve,
                // fail all three parts, and Parse still returns true.
                HandleError(e, commandFinalizer);
            }

            return true;
        }
    }
}
