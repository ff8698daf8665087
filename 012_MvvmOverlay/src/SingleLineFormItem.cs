/*
 * Groups several form items into one row whose value is the group's items. Implementing
 * IEnumerable<FormItem> is what lets FormDictionary.FindKey search inside the group. Validity
 * holds only when every child is valid, and the header is shown only when a non-blank display name
 * was given.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Mvvm.Overlay
{
    public class SingleLineFormItem : FormItem<IEnumerable<FormItem>>, IEnumerable<FormItem>
    {
        readonly IReadOnlyDictionary<string, FormItem> _formItems;
        private string _groupHeader;
        private bool _showGroupHeader;

        public SingleLineFormItem(string key, string groupDisplayName, IDictionary<string, FormItem> formItems) : base(key)
        {
            GroupHeader = groupDisplayName;
            // ReadOnlyDictionary wraps the passed dictionary rather than copying it.
            _formItems = new ReadOnlyDictionary<string, FormItem>(formItems);
            Value = formItems.Values;

            if (!string.IsNullOrWhiteSpace(groupDisplayName))
                ShowGroupHeader = true;
        }

        public SingleLineFormItem(string key, IDictionary<string, FormItem> formItems) : this(key, string.Empty, formItems) { }

        public SingleLineFormItem(IDictionary<string,FormItem> formItems) : this(System.Guid.NewGuid().ToString(), string.Empty, formItems){}

        public string GroupHeader
        {
            get { return _groupHeader; }
            set
            {
                _groupHeader = value; 
                RaisePropertyChanged(() => GroupHeader);
            }
        }
        public IReadOnlyDictionary<string,FormItem> Items
        {
            get { return _formItems; }
        }

        public bool ShowGroupHeader
        {
            get { return _showGroupHeader; }
            set
            {
                _showGroupHeader = value; 
                RaisePropertyChanged(()=>ShowGroupHeader);
            }
        }

        protected override bool ValidateValue()
        {
            // IsRequired is not consulted here; an empty group is valid because All returns true
            // for no items.
            return Value.All(item => item.IsValidValue);
        }

        public IEnumerator<FormItem> GetEnumerator()
        {
            return Value.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
