/*
 * Converts numbers to and from byte arrays in a chosen byte order, however the machine stores
 * them, plus small bit and nibble helpers for CAN packet bytes. Writes take BitConverter's
 * machine-order bytes and reverse them when the requested order differs. Reads first copy the
 * requested slice into a new array, reverse that copy if needed, and then let BitConverter read it
 * from index 0.
 */
using System;

namespace ELBELIA.Devices.HM800
{
    /// <summary>
    /// BitConverter that reads and writes in the byte order it is given, whatever the machine's.
    /// </summary>
    public static class EndianAwareBitConverter
    {
        /// <summary>
        /// BitConverter returns a new array, so reversing it in place in Order changes nothing the
        /// caller holds.
        /// </summary>
        public static byte[] GetBytes(short value, Endianness endianness) => Order(BitConverter.GetBytes(value), endianness);
        public static byte[] GetBytes(ushort value, Endianness endianness) => Order(BitConverter.GetBytes(value), endianness);
        public static byte[] GetBytes(int value, Endianness endianness) => Order(BitConverter.GetBytes(value), endianness);
        public static byte[] GetBytes(uint value, Endianness endianness) => Order(BitConverter.GetBytes(value), endianness);
        public static byte[] GetBytes(float value, Endianness endianness) => Order(BitConverter.GetBytes(value), endianness);
        public static byte[] GetBytes(double value, Endianness endianness) => Order(BitConverter.GetBytes(value), endianness);

        /// <summary>
        /// Example: ToUInt16({0x12, 0x34}, 0, Big) on a little-endian machine copies the two bytes,
        /// reverses them to {0x34, 0x12}, and returns 0x1234 (4660).
        /// </summary>
        public static short ToInt16(byte[] value, int startIndex, Endianness endianness) => BitConverter.ToInt16(Read(value, startIndex, 2, endianness), 0);
        public static ushort ToUInt16(byte[] value, int startIndex, Endianness endianness) => BitConverter.ToUInt16(Read(value, startIndex, 2, endianness), 0);
        public static int ToInt32(byte[] value, int startIndex, Endianness endianness) => BitConverter.ToInt32(Read(value, startIndex, 4, endianness), 0);
        public static uint ToUInt32(byte[] value, int startIndex, Endianness endianness) => BitConverter.ToUInt32(Read(value, startIndex, 4, endianness), 0);
        public static float ToSingle(byte[] value, int startIndex, Endianness endianness) => BitConverter.ToSingle(Read(value, startIndex, 4, endianness), 0);
        public static double ToDouble(byte[] value, int startIndex, Endianness endianness) => BitConverter.ToDouble(Read(value, startIndex, 8, endianness), 0);

        /// <summary>
        /// True when the requested order matches the machine. Any value other than Little counts as
        /// big-endian.
        /// </summary>
        private static bool IsMachineOrder(Endianness endianness) => (endianness == Endianness.Little) == BitConverter.IsLittleEndian;

        /// <summary>
        /// Reverses the given array in place and returns that same array.
        /// </summary>
        private static byte[] Order(byte[] bytes, Endianness endianness)
        {
            if (!IsMachineOrder(endianness))
                Array.Reverse(bytes);
            return bytes;
        }

        private static byte[] Read(byte[] value, int startIndex, int length, Endianness endianness)
        {
            // A null source throws before Array.Copy. A slice running past the end of the array
            // throws from Array.Copy.
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            // Copying keeps the caller's buffer unchanged when the bytes are reversed.
            var bytes = new byte[length];
            Array.Copy(value, startIndex, bytes, 0, length);
            return Order(bytes, endianness);
        }
    }

    /// <summary>Byte and byte array helpers of the CAN packet code.</summary>
    public static class ByteExtension
    {
        /// <summary>Copies <paramref name="length"/> bytes starting at <paramref name="index"/>.</summary>
        public static byte[] SubArray(this byte[] data, int index, int length)
        {
            // A length of 0 yields an empty array. An index or length past the end throws from
            // Array.Copy.
            var result = new byte[length];
            Array.Copy(data, index, result, 0, length);
            return result;
        }

        /// <summary>
        /// Bit 0 is the least significant bit.
        /// </summary>
        public static bool IsBitSet(this byte value, int bit) => (value & (1 << bit)) != 0;

        public static int GetBit(this byte value, int bit) => IsBitSet(value, bit) ? 1 : 0;

        /// <summary>
        /// Example: SetBit(0x05, 1, true) gives 0x07; SetBit(0x05, 0, false) gives 0x04.
        /// </summary>
        public static byte SetBit(this byte value, int bit, bool set) =>
            set ? (byte)(value | (1 << bit)) : (byte)(value & ~(1 << bit));

        /// <summary>The <paramref name="count"/> bits starting at bit <paramref name="start"/>, shifted down.</summary>
        public static byte GetBits(this byte value, int start, int count) => (byte)((value >> start) & ((1 << count) - 1));

        /// <summary>
        /// Example: 0xA7 gives 0x0A.
        /// </summary>
        public static byte GetHighNibble(this byte value) => (byte)(value >> 4);

        /// <summary>
        /// Example: 0xA7 gives 0x07.
        /// </summary>
        public static byte GetLowNibble(this byte value) => (byte)(value & 0x0F);
    }
}
