/*
 * Decodes BDS data replies of exactly 40 bytes into ten little-endian floats and stores them on
 * the BDS module. ValidateData returns an exception instead of throwing, which leaves the caller
 * to decide how to fail the command. NotifyDataQueryError fails pending queries for the same ten
 * properties that ParseDataReply fills. ParseDataReply reads offsets 0 to 39 without checking the
 * length, so it should run only after ValidateData has returned null.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using ELBELIA.Devices.HM800.Modules;

namespace ELBELIA.Devices.HM800.Commands.Handlers
{
    /// <summary>
    /// Represents the base command handler for a replied to the BDS data gathering commands in the load cell module
    /// </summary>
    public abstract class BDSDataCommandHandler : ModuleCommandReplyHandler<BDSModule>
    {
        // 10 floats * 4 bytes/float == 40 bytes
        private const int DataReplyLength = 40;

        /// <summary>
        /// Initializes a new instance of the <see cref="BDSDataCommandHandler"/> class.
        /// </summary>
        /// <param name="module">The BDS module the handler is responsible for.</param>
        protected BDSDataCommandHandler(BDSModule module)
            : base(module)
        {
        }

        /// <summary>
        /// Validates the data.
        /// </summary>
        /// <param name="data">The data.</param>
        protected Exception ValidateData(byte[] data)
        {
            // A null reply becomes an empty-packet error, which is logged and returned rather than
            // thrown.
            if (data == null)
            {
                var error = GetEmptyPacketError("ParseDataRequest");
                Module.Logger.Error(error.Message);
                return error;
            }
            // Any length other than 40 is rejected. For example, a 41-byte reply is refused as a
            // whole, not cut down to 40 bytes.
            if (data.Length != DataReplyLength)
            {
                var error = GetInvalidPacketLengthError(DataReplyLength, data, "ParseDataRequest");
                Module.Logger.Error(error.Message);
                return error;
            }
            // Null tells the caller that the buffer is safe to pass to ParseDataReply.
            return null;
        }

        /// <summary>
        /// Notifies of data query error.
        /// </summary>
        /// <param name="exception">The exception.</param>
        protected void NotifyDataQueryError(Exception exception)
        {
            // These names match the ten values decoded in ParseDataReply, so a query waiting on
            // any of them receives the error.
            Module.NotifyPropertyQueryError("BDSLoadCellVoltage", exception);
            Module.NotifyPropertyQueryError("BDSWeight", exception);
            Module.NotifyPropertyQueryError("UncompensatedBDSWeight", exception);
            Module.NotifyPropertyQueryError("BDSTestWeight", exception);
            Module.NotifyPropertyQueryError("BDSSlopeAndMotionVoltage", exception);
            Module.NotifyPropertyQueryError("BDSQ", exception);
            Module.NotifyPropertyQueryError("BDSBoardTemperature", exception);
            Module.NotifyPropertyQueryError("BDSAccelerometerTemperature", exception);
            Module.NotifyPropertyQueryError("BDSSystemVoltage", exception);
            Module.NotifyPropertyQueryError("BDSFiveVoltSupplyVoltage", exception);
        }

        /// <summary>
        /// Parses the data replys
        /// </summary>
        /// <param name="data">The data to be parsed</param>
        /// <param name="isDiagnostic">Indicates if a log should be generated</param>
        protected void ParseDataReply(byte[] data, bool isDiagnostic)
        {
            // Value i is the 4-byte single at offset 4*i. For example, the net weight comes from
            // bytes 8 to 11 and the supply voltage from bytes 36 to 39. The raw weight (offset 4)
            // comes before the net weight (offset 8) on the wire.
            double lcV, rawW, netW, testW, slopeMotionV, q, boardTemp, accelTemp, systemV, supplyV;
            lcV = EndianAwareBitConverter.ToSingle(data.SubArray(0, 4), 0, Endianness.Little);
            rawW = EndianAwareBitConverter.ToSingle(data.SubArray(4, 4), 0, Endianness.Little);
            netW = EndianAwareBitConverter.ToSingle(data.SubArray(8, 4), 0, Endianness.Little);
            testW = EndianAwareBitConverter.ToSingle(data.SubArray(12, 4), 0, Endianness.Little);
            slopeMotionV = EndianAwareBitConverter.ToSingle(data.SubArray(16, 4), 0, Endianness.Little);
            q = EndianAwareBitConverter.ToSingle(data.SubArray(20, 4), 0, Endianness.Little);
            boardTemp = EndianAwareBitConverter.ToSingle(data.SubArray(24, 4), 0, Endianness.Little);
            accelTemp = EndianAwareBitConverter.ToSingle(data.SubArray(28, 4), 0, Endianness.Little);
            systemV = EndianAwareBitConverter.ToSingle(data.SubArray(32, 4), 0, Endianness.Little);
            supplyV = EndianAwareBitConverter.ToSingle(data.SubArray(36, 4), 0, Endianness.Little);
            // Regular updates write the module's typed members directly. Diagnostic updates go
            // through TrySetPropertyValue by property name, with the extra flag set to true.
            if (!isDiagnostic)
            {
                Module.LoadCellVoltage = lcV;
                Module.Weight = netW;
                Module.UncompensatedWeight = rawW;
                Module.SlopeAndMotionVoltage = slopeMotionV;
                Module.Q = q;
                Module.BoardTemperature = boardTemp;
                Module.AccelerometerTemperature = accelTemp;
                Module.SystemVoltage = systemV;
                Module.FiveVoltSupplyVoltage = supplyV;
                Module.TestWeight = testW;
                // A fresh data reply clears any tare warning set earlier by a check-tare reply.
                // The diagnostic branch leaves the warning as it is.
                Module.HasTareWarning = false;     // reset tare warning
            }
            else
            {
                // create a log for the properties that updates on a diagnostic timer
                Module.TrySetPropertyValue("BDSLoadCellVoltage", lcV, true);
                Module.TrySetPropertyValue("BDSWeight", netW, true);
                Module.TrySetPropertyValue("UncompensatedBDSWeight", rawW, true);
                Module.TrySetPropertyValue("BDSSlopeAndMotionVoltage", slopeMotionV, true);
                Module.TrySetPropertyValue("BDSQ", q, true);
                Module.TrySetPropertyValue("BDSBoardTemperature", boardTemp, true);
                Module.TrySetPropertyValue("BDSAccelerometerTemperature", accelTemp, true);
                Module.TrySetPropertyValue("BDSSystemVoltage", systemV, true);
                Module.TrySetPropertyValue("BDSFiveVoltSupplyVoltage", supplyV, true);
                Module.TrySetPropertyValue("BDSTestWeight", testW, true);
            }

            // Runs on both paths, after all ten values have been stored, so the logged data
            // reflects this reply.
            Module.LogDiagnosticData();
        }
    }
}
