// Stand-in for the maker's JS.Common extension helpers (enums from bytes, 64-bit reads, guards, maps on nullables, ring buffer ranges).
using System;
using System.Collections.Generic;
using System.Linq;

namespace JS.Common
{
    public static class VcgExtensions
    {
        public static T ToEnum<T>(this byte value) where T : struct, Enum => (T)Enum.ToObject(typeof(T), value);

        public static long ToInt64(this byte[] value, int startIndex = 0, Endianness endianness = Endianness.Little) => EndianAwareBitConverter.ToInt64(value, startIndex, endianness);

        public static void ThrowIfTrue(this bool value, Exception exception)
        {
            if (value)
                throw exception;
        }

        public static void ThrowIfFalse(this bool value, Exception exception)
        {
            if (!value)
                throw exception;
        }

        /// <summary>The largest selected value, or the default when the sequence is empty.</summary>
        public static TResult MaxOrDefault<T, TResult>(this IEnumerable<T> source, Func<T, TResult> selector) =>
            source.Select(selector).DefaultIfEmpty().Max();

        /// <summary>Maps a value that may be null (null stays null).</summary>
        public static TResult? Map<T, TResult>(this T? value, Func<T, TResult> map) where T : struct where TResult : struct =>
            value.HasValue ? map(value.Value) : null;

        public static void Add<T>(this RingBuffer<T> buffer, T[] items)
        {
            foreach (var item in items)
                buffer.Add(item);
        }

        extension(EndianAwareBitConverter)
        {
            public static byte[] GetBytes(bool value, Endianness endianness = Endianness.Little) => BitConverter.GetBytes(value);
        }
    }
}
