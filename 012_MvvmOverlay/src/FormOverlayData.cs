/*
 * Holds the items, title and cancel option that a form overlay displays. FormItems is a read-only
 * snapshot of the dictionary's values taken in the constructor, while the indexer reads through to
 * the live dictionary.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Mvvm.Overlay
{
    public class FormOverlayData
    {
        readonly IDictionary<string, FormItem> _formItems;
        readonly IReadOnlyCollection<FormItem> _items;

        public FormOverlayData(IDictionary<string, FormItem> formItems)
        {
            AllowCancel = true;
            _formItems = formItems;
            // Copied with ToList, so items added to the dictionary later do not appear in
            // FormItems.
            _items = new ReadOnlyCollection<FormItem>(formItems.Values.ToList());
        }
        public FormOverlayData(IFormDictionary formItems) : this((IDictionary<string, FormItem>)formItems){}
        
        public IReadOnlyCollection<FormItem> FormItems
        {
            get { return _items; }
        }

        public string Title { get; set; }
        public bool AllowCancel { get; set; }

        public FormItem this[string item]
        {
            // Lookup is delegated, so when the dictionary is a FormDictionary, nested items are
            // found too.
            get { return _formItems[item]; }
        }
    }

}
