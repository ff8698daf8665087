// Stand-in for JS.Common.EndianAwareBitConverter: BitConverter with the byte order given per call (little endian when none is given).
using System;

namespace JS.Common
{
    public static class EndianAwareBitConverter
    {
        public static byte[] GetBytes(short value, Endianness endianness = Endianness.Little) => Order(BitConverter.GetBytes(value), endianness);

        public static byte[] GetBytes(ushort value, Endianness endianness = Endianness.Little) => Order(BitConverter.GetBytes(value), endianness);

        public static byte[] GetBytes(int value, Endianness endianness = Endianness.Little) => Order(BitConverter.GetBytes(value), endianness);

        public static byte[] GetBytes(uint value, Endianness endianness = Endianness.Little) => Order(BitConverter.GetBytes(value), endianness);

        public static byte[] GetBytes(long value, Endianness endianness = Endianness.Little) => Order(BitConverter.GetBytes(value), endianness);

        public static byte[] GetBytes(ulong value, Endianness endianness = Endianness.Little) => Order(BitConverter.GetBytes(value), endianness);

        public static byte[] GetBytes(float value, Endianness endianness = Endianness.Little) => Order(BitConverter.GetBytes(value), endianness);

        public static byte[] GetBytes(double value, Endianness endianness = Endianness.Little) => Order(BitConverter.GetBytes(value), endianness);

        public static short ToInt16(byte[] value, int startIndex = 0, Endianness endianness = Endianness.Little) => BitConverter.ToInt16(Read(value, startIndex, 2, endianness), 0);

        public static ushort ToUInt16(byte[] value, int startIndex = 0, Endianness endianness = Endianness.Little) => BitConverter.ToUInt16(Read(value, startIndex, 2, endianness), 0);

        public static int ToInt32(byte[] value, int startIndex = 0, Endianness endianness = Endianness.Little) => BitConverter.ToInt32(Read(value, startIndex, 4, endianness), 0);

        public static uint ToUInt32(byte[] value, int startIndex = 0, Endianness endianness = Endianness.Little) => BitConverter.ToUInt32(Read(value, startIndex, 4, endianness), 0);

        public static long ToInt64(byte[] value, int startIndex = 0, Endianness endianness = Endianness.Little) => BitConverter.ToInt64(Read(value, startIndex, 8, endianness), 0);

        public static float ToSingle(byte[] value, int startIndex = 0, Endianness endianness = Endianness.Little) => BitConverter.ToSingle(Read(value, startIndex, 4, endianness), 0);

        public static double ToDouble(byte[] value, int startIndex = 0, Endianness endianness = Endianness.Little) => BitConverter.ToDouble(Read(value, startIndex, 8, endianness), 0);

        private static bool IsMachineOrder(Endianness endianness)
        {
            return (endianness == Endianness.Little) == BitConverter.IsLittleEndian;
        }

        private static byte[] Order(byte[] bytes, Endianness endianness)
        {
            if (!IsMachineOrder(endianness))
                Array.Reverse(bytes);
            return bytes;
        }

        private static byte[] Read(byte[] value, int startIndex, int length, Endianness endianness)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            if (startIndex < 0 || startIndex + length > value.Length)
                throw new ArgumentOutOfRangeException(nameof(startIndex), $"{length} bytes from index {startIndex} exceed the {value.Length} bytes given.");

            var bytes = new byte[length];
            Array.Copy(value, startIndex, bytes, 0, length);
            return Order(bytes, endianness);
        }
    }

    /// <summary>
    /// GetBytes called on the value, To* called on the bytes.
    /// </summary>
    public static class EndianExtensions
    {
        public static byte[] GetBytes(this short value, Endianness endianness = Endianness.Little) => EndianAwareBitConverter.GetBytes(value, endianness);

        public static byte[] GetBytes(this ushort value, Endianness endianness = Endianness.Little) => EndianAwareBitConverter.GetBytes(value, endianness);

        public static byte[] GetBytes(this int value, Endianness endianness = Endianness.Little) => EndianAwareBitConverter.GetBytes(value, endianness);

        public static byte[] GetBytes(this uint value, Endianness endianness = Endianness.Little) => EndianAwareBitConverter.GetBytes(value, endianness);

        public static byte[] GetBytes(this long value, Endianness endianness = Endianness.Little) => EndianAwareBitConverter.GetBytes(value, endianness);

        public static byte[] GetBytes(this ulong value, Endianness endianness = Endianness.Little) => EndianAwareBitConverter.GetBytes(value, endianness);

        public static byte[] GetBytes(this float value, Endianness endianness = Endianness.Little) => EndianAwareBitConverter.GetBytes(value, endianness);

        public static byte[] GetBytes(this double value, Endianness endianness = Endianness.Little) => EndianAwareBitConverter.GetBytes(value, endianness);

        public static short ToInt16(this byte[] value, int startIndex = 0, Endianness endianness = Endianness.Little) => EndianAwareBitConverter.ToInt16(value, startIndex, endianness);

        public static ushort ToUInt16(this byte[] value, int startIndex = 0, Endianness endianness = Endianness.Little) => EndianAwareBitConverter.ToUInt16(value, startIndex, endianness);

        public static int ToInt32(this byte[] value, int startIndex = 0, Endianness endianness = Endianness.Little) => EndianAwareBitConverter.ToInt32(value, startIndex, endianness);

        public static uint ToUInt32(this byte[] value, int startIndex = 0, Endianness endianness = Endianness.Little) => EndianAwareBitConverter.ToUInt32(value, startIndex, endianness);

        public static float ToSingle(this byte[] value, int startIndex = 0, Endianness endianness = Endianness.Little) => EndianAwareBitConverter.ToSingle(value, startIndex, endianness);

        public static double ToDouble(this byte[] value, int startIndex = 0, Endianness endianness = Endianness.Little) => EndianAwareBitConverter.ToDouble(value, startIndex, endianness);
    }
}
