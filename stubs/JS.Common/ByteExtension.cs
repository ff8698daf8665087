// Stand-in for JS.Common.ByteExtension: bit, nibble and sub-array helpers on bytes.
using System;

namespace JS.Common
{
    public static class ByteExtension
    {
        public static bool IsBitSet(this byte value, int bit) => (value & (1 << bit)) != 0;

        public static int GetBit(this byte value, int bit) => IsBitSet(value, bit) ? 1 : 0;

        /// <summary>The value with the bit set or cleared.</summary>
        public static byte SetBit(this byte value, int bit, bool set) =>
            set ? (byte)(value | (1 << bit)) : (byte)(value & ~(1 << bit));

        public static byte GetHighNibble(this byte value) => (byte)(value >> 4);

        public static byte GetLowNibble(this byte value) => (byte)(value & 0x0F);

        public static T[] SubArray<T>(this T[] data, int index, int length)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            var result = new T[length];
            Array.Copy(data, index, result, 0, length);
            return result;
        }
    }
}
