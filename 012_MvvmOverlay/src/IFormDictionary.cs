/*
 * Dictionary of FormItem values keyed by string, with two more Add overloads: one takes an item,
 * the other a label and a bold flag.
 */
using System.Collections.Generic;

namespace Mvvm.Overlay
{
    public interface IFormDictionary : IDictionary<string, FormItem>
    {
        void Add(FormItem formItem);

        void Add(string label, bool isBold = false);
    }
}
