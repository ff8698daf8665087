/*
 * Extension methods that insert-or-overwrite and remove-if-present on dictionaries, each throwing
 * ArgumentNullException on a null dictionary; every method looks the key up with ContainsKey
 * before acting.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;

namespace System.Collections.Generic
{
    /// <summary>
    /// Provides a container for static extentions to the IDictionary class.
    /// </summary>
    internal static class DictionaryExtension
    {
        /// <summary>
        /// Passing a concrete Dictionary picks this overload over the IDictionary one, because C#
        /// prefers the more specific receiver type.
        /// </summary>
        public static void AddOrUpdate<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            if (dictionary == null) throw new ArgumentNullException("dictionary");
            // Add on an existing key throws ArgumentException, so the lookup chooses between Add
            // and indexer assignment; a null key throws from ContainsKey.
            if (!dictionary.ContainsKey(key))
            {
                dictionary.Add(key, value);
            }
            else
            {
                dictionary[key] = value;
            }
        }

        public static void AddOrUpdate<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            if(dictionary == null) throw new ArgumentNullException("dictionary");
            if(!dictionary.ContainsKey(key))
            {
                dictionary.Add(key, value);
            }
            else
            {
                dictionary[key] = value;
            }
        }

        public static void RemoveIfPresent<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key)
        {
            if (dictionary == null) throw new ArgumentNullException("dictionary");
            // The lookup decides whether Remove is called at all; a missing key leaves the
            // dictionary unchanged.
            if (dictionary.ContainsKey(key))
            {
                dictionary.Remove(key);
            }
        }

        public static void RemoveIfPresent<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            if (dictionary == null) throw new ArgumentNullException("dictionary");
            if (dictionary.ContainsKey(key))
            {
                dictionary.Remove(key);
            }
        }
    }
}
