/*
 * Text field whose validity combines the required check with an optional caller-supplied
 * predicate. Display settings raise change notifications so a bound view updates, and MaxLength
 * defaults to int.MaxValue.
 */
using System;

namespace Mvvm.Overlay
{
    public class StringFormItem : FormItem<string>
    {
        private string _displayName;
        private int _maxLength = int.MaxValue;
        private bool _readOnly;
        private bool _showHeader = true;
        readonly Func<string, bool> _validator;

        public StringFormItem(string key) : this(key, null, null) { }

        public StringFormItem(string key, string displayName) : this(key, displayName, null) { }

        public StringFormItem(string key, string displayName, Func<string, bool> validator)
            : base(key)
        {
            DisplayName = displayName;
            _validator = validator;
            // ShowHeader already defaults to true, so this only re-raises the notification when a
            // display name is given.
            if (!string.IsNullOrEmpty(displayName)) ShowHeader = true;
        }

        public string DisplayName
        {
            get { return _displayName; }
            set { _displayName = value; RaisePropertyChanged(()=>DisplayName);}
        }
        public int MaxLength
        {
            get { return _maxLength; }
            set { _maxLength = value; RaisePropertyChanged(()=>MaxLength); }
        }
        public bool ReadOnly
        {
            get { return _readOnly; }
            set { _readOnly = value; RaisePropertyChanged(()=>ReadOnly); }
        }
        public bool ShowHeader
        {
            get { return _showHeader; }
            set { _showHeader = value; RaisePropertyChanged(()=>ShowHeader);}
        }

        protected override bool ValidateValue()
        {
            // Example: with IsRequired true, null or "" is invalid before the validator runs. With
            // IsRequired false, an empty value is passed to the validator, or accepted if there is
            // none.
            if (IsRequired && string.IsNullOrEmpty(Value)) return false;
            return _validator == null || _validator(Value);
        }
    }

}
