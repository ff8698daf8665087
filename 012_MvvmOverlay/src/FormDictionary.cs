/*
 * Keeps form items keyed by their Key in a private Dictionary and forwards nearly every dictionary
 * operation straight to it. The two public Add overloads take the key from the item itself, and
 * the label overload builds a LabelFormItem on the fly. Only the indexer getter goes further.
 * After a miss at the top level, it walks the values depth-first and descends into any item that
 * is itself an IEnumerable<FormItem>, so a field nested inside a group can be read by its own key.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Mvvm.Overlay
{
    public class FormDictionary : IFormDictionary
    {
        /// <summary>
        /// Holds top-level items only; nested items live inside their group items and are reached
        /// by the indexer getter through FindKey.
        /// </summary>
        readonly Dictionary<string, FormItem> _items = new Dictionary<string, FormItem>();

        IEnumerator<KeyValuePair<string, FormItem>> IEnumerable<KeyValuePair<string, FormItem>>.GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        void ICollection<KeyValuePair<string, FormItem>>.Add(KeyValuePair<string, FormItem> item)
        {
            _items.Add(item.Key, item.Value);
        }
        public void Clear()
        {
            _items.Clear();
        }

        bool ICollection<KeyValuePair<string, FormItem>>.Contains(KeyValuePair<string, FormItem> item)
        {
            // Both the key and the value must match; the value comparison uses the stored item's
            // Equals.
            return _items.ContainsKey(item.Key) && _items[item.Key].Equals(item.Value);
        }

        public void CopyTo(KeyValuePair<string, FormItem>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<string, FormItem>>)_items).CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Removes by key alone; the value in the pair is not compared.
        /// </summary>
        bool ICollection<KeyValuePair<string, FormItem>>.Remove(KeyValuePair<string, FormItem> item)
        {
            return _items.Remove(item.Key);
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }
        public bool ContainsKey(string key)
        {
            return _items.ContainsKey(key);
        }

        void IDictionary<string, FormItem>.Add(string key, FormItem value)
        {
            _items.Add(key, value);
        }
        public bool Remove(string key)
        {
            return _items.Remove(key);
        }
        public bool TryGetValue(string key, out FormItem value)
        {
            return _items.TryGetValue(key, out value);
        }
        public FormItem this[string key]
        {
            // ContainsKey and TryGetValue see only top-level keys, but this getter also finds
            // nested items and throws KeyNotFoundException when nothing matches. The setter writes
            // a top-level entry only.
            get { return FindKey(key); }
            set { _items[key] = value; }
        }
        public ICollection<string> Keys
        {
            get { return _items.Keys; }
        }
        public ICollection<FormItem> Values
        {
            get { return _items.Values; }
        }
        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        public void Add(FormItem formItem)
        {
            _items.Add(formItem.Key, formItem);
        }

        /// <summary>
        /// Each label gets a fresh GUID key, so adding the same text twice does not collide.
        /// </summary>
        public void Add(string label, bool isBold = false)
        {
            var item = new LabelFormItem(label) { IsBold = isBold };
            _items.Add(item.Key, item);
        }

        /// <summary>
        /// Direct lookup comes first; the recursive search runs only on a top-level miss.
        /// </summary>
        private FormItem FindKey(string key)
        {
            if (_items.ContainsKey(key))
                return _items[key];

            var found = FindKey(key, _items.Values);
            if (found == null)
                throw new KeyNotFoundException(string.Format("{0} was not found", key));
            return found;
        }
        
        /// <summary>
        /// Depth-first: each item is checked by its own key before its children, and the first
        /// match in enumeration order wins. Returns null rather than throwing so the caller
        /// decides. Example: for key "city" inside a SingleLineFormItem keyed "row1", the outer
        /// item fails the key check, is enumerated as IEnumerable&lt;FormItem&gt;, and the inner
        /// item is returned.
        /// </summary>
        private static FormItem FindKey(string key, IEnumerable<FormItem> values)
        {
            foreach (var item in values)
            {
                if (item.Key.Equals(key))
                    return item;

                var formItems = item as IEnumerable<FormItem>;
                if (formItems != null)
                {
                    var found = FindKey(key, formItems);
                    if (found != null)
                        return found;
                }
            }
            return null;
        }
    }
}
