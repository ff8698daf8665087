// Stand-in for JS.Common's general extension helpers (null checks, maps, dictionaries, XML, reflection caches).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace JS.Common
{
    public static class CommonExtensions
    {
        /// <summary>
        /// Returns the value, or throws the exception when it is null.
        /// </summary>
        public static T ThrowIfNull<T>(this T value, Exception exception) where T : class
        {
            if (value == null)
                throw exception ?? new ArgumentNullException();
            return value;
        }

        /// <summary>
        /// Maps a value that may be null to a reference result (null stays null).
        /// </summary>
        public static TResult NullableFlatMap1<T, TResult>(this T value, Func<T, TResult> map)
            where T : class where TResult : class
        {
            return value == null ? null : map(value);
        }

        /// <summary>
        /// Maps a value that may be null to a nullable value result (null stays null).
        /// </summary>
        public static TResult? NullableFlatMap2<T, TResult>(this T value, Func<T, TResult> map)
            where T : class where TResult : struct
        {
            return value == null ? (TResult?)null : map(value);
        }

        /// <summary>
        /// The value of the key, or the default when the dictionary lacks it.
        /// </summary>
        public static TValue TryGetValue1<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            return dictionary.TryGetValue(key, out var value) ? value : default;
        }

        /// <summary>
        /// The value of the key, added from the factory when the dictionary lacks it.
        /// </summary>
        public static TValue GetOrCreateValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TValue> create)
        {
            if (!dictionary.TryGetValue(key, out var value))
            {
                value = create();
                dictionary[key] = value;
            }

            return value;
        }

        public static string GetAttributeValueOrNull(this XmlNode node, string name)
        {
            return node?.Attributes?[name]?.Value;
        }

        /// <summary>
        /// The properties of the type that carry the attribute, keyed by what the selector reads
        /// from the attribute.
        /// </summary>
        public static Dictionary<TKey, PropertyInfo> BuildPropertyReflectionCache<TKey, TAttribute>(this Type type, Func<TAttribute, TKey> keySelector)
            where TAttribute : Attribute
        {
            return type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Select(p => new { Property = p, Attribute = p.GetCustomAttribute<TAttribute>(true) })
                .Where(p => p.Attribute != null)
                .ToDictionary(p => keySelector(p.Attribute), p => p.Property);
        }
    }
}
