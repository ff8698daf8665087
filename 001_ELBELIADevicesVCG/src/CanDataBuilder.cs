using System;
using System.Collections.Generic;
using System.Linq;
using JS.Common;

namespace ELBELIA.Devices.VCG
{
    /// <summary>
    /// A Builder class used to build <see cref="CanData"/>
    /// objects up by adding bytes from left to right to it's
    /// data fields.
    /// Byte ordering is little-endian.
    /// </summary>
    public class CanDataBuilder
    {
        private readonly CanData _baseData;
        private readonly List<byte> _payload;

        /// <summary>
        /// Gets a <see cref="CanDataBuilder"/> with just CanData available
        /// </summary>
        /// <param name="baseData"></param>
        public CanDataBuilder(CanData baseData)
        {
            _baseData = baseData;
            // The payload starts as a copy of any bytes already in the base data, so added bytes
            // follow them and are not written over them.
            _payload = baseData.Data?.ToList() ?? new List<byte>();
        }

        /// <summary>
        /// Adds a byte to the payload in order of first added first (left to right)
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public CanDataBuilder AddByte(byte val)
        {
            return ThisHelper(() => _payload.Add(val));
        }

        /// <summary>
        /// Adds a signed 8-bit number to the payload in order of first added first (left to right)
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public CanDataBuilder AddSByte(sbyte val)
        {
            // The cast keeps the two's-complement bit pattern, so -1 is stored as 0xFF.
            return ThisHelper(() => _payload.Add((byte)val));
        }

        /// <summary>
        /// Adds an unsigned 16-bit number to the payload in order of first added first (left to right)
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public CanDataBuilder AddU16(ushort val)
        {
            // Little-endian puts the low byte first, so 0x1234 is added as 0x34 then 0x12.
            return AppendHelper(EndianAwareBitConverter.GetBytes(val, Endianness.LittleEndian));
        }

        /// <summary>
        /// Adds a signed 16-bit number to the payload in order of first added first (left to right)
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public CanDataBuilder AddS16(short val)
        {
            return AppendHelper(EndianAwareBitConverter.GetBytes(val, Endianness.LittleEndian));
        }

        /// <summary>
        /// Adds an unsigned 32-bit number to the payload in order of first added first (left to right)
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public CanDataBuilder AddU32(uint val)
        {
            // A 32-bit value adds four bytes, so 0x01020304 is added as 04 03 02 01.
            return AppendHelper(EndianAwareBitConverter.GetBytes(val, Endianness.LittleEndian));
        }


        /// <summary>
        /// Adds a signed 32-bit number to the payload in order of first added first (left to right)
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public CanDataBuilder AddS32(int val)
        {
            return AppendHelper(EndianAwareBitConverter.GetBytes(val, Endianness.LittleEndian));
        }

        /// <summary>
        /// Pads the payload with the given number of 0's
        /// </summary>
        /// <param name="count"></param>
        /// <returns></returns>
        public CanDataBuilder Pad(int count)
        {
            // A count of zero or less gives an empty range and adds nothing.
            return Enumerable.Range(0, Math.Max(0, count)).Aggregate(this, (t, i) => t.AddByte(0));
        }

        /// <summary>
        /// Adds 0's as padding until a given total number of bytes are present in the payload
        /// </summary>
        /// <param name="length"></param>
        /// <returns></returns>
        public CanDataBuilder PadTo(int length)
        {
            // If the payload is already at or past the length, the difference is zero or negative
            // and nothing is added or removed. For example, 3 bytes padded to 8 adds 5 zeros.
            return Pad(length - _payload.Count);
        }

        /// <summary>
        /// Maps a given byte in the payload via a selection function
        /// </summary>
        /// <param name="index"></param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public CanDataBuilder MapByte(int index, Func<byte, byte> selector)
        {
            // The index must already exist in the payload, or the list indexer throws.
            _payload[index] = selector(_payload[index]);
            return this;
        }

        /// <summary>
        /// Builds and returns this CanData object,
        /// effectively no longer modifying this object.
        /// </summary>
        /// <returns></returns>
        public CanData Build()
        {
            // Build writes into the CanData passed in and returns that same object, so calling
            // Build again after more additions changes it again.
            _baseData.Data = _payload.ToArray();
            return _baseData;
        }

        /// <summary>
        /// Adds array a bytes(uint8) to the payload
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public CanDataBuilder AddBytes(IEnumerable<byte> bytes)
        {
            return AppendHelper(bytes);
        }

        /// <summary>
        /// Runs the action and returns this builder so that calls can be chained.
        /// </summary>
        private CanDataBuilder ThisHelper(Action proc)
        {
            proc();
            return this;
        }

        private CanDataBuilder AppendHelper(IEnumerable<byte> bytes)
        {
            return ThisHelper(() => _payload.AddRange(bytes));
        }

        public static CanDataBuilder Create(CanData data)
        {
            return new CanDataBuilder(data);
        }

        public static CanDataBuilder CreateTpdo1(byte address)
        {
            return Create(CanData.CreateTpdo1Data(address: address));
        }

        public static CanDataBuilder CreateTpdo2(byte subindex, byte address)
        {
            return Create(CanData.CreateTpdo2Data(new[] {subindex}, address: address));
        }

        public static CanDataBuilder CreateTpdo3(byte subindex, byte address)
        {
            return Create(CanData.CreateTpdo3Data(new[] {subindex}, address: address));
        }

        public static CanDataBuilder CreateTpdo4(byte subindex, byte address)
        {
            return Create(CanData.CreateTpdo4Data(new[] {subindex}, address: address));
        }

        /// <summary>
        /// The message number goes first and the error count second, after any bytes the error data
        /// already holds.
        /// </summary>
        public static CanDataBuilder CreateError(byte messageNumber, byte errorCount, byte address)
        {
            return Create(CanData.CreateErrorData(address: address))
                .AddByte(messageNumber)
                .AddByte(errorCount);
        }
    }
}
